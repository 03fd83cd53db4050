using System.IO;
using System.Linq;
using Sce.PlayStation.Core.Services;
using Xunit;

namespace MireMex.Tests
{
    /// <summary>
    /// The jobs of the game's menus, run in the real Game1 on the shipped content and driven with
    /// the player's keys (x = B, z = A, Return = Start).
    /// </summary>
    [Collection("Game")]
    public class GameJobTests
    {
        static TitleScene BootToTitle(GameRun run)
        {
            run.WaitFor<AutoSaveWarningScene>();
            run.Press("x");
            return run.WaitFor<TitleScene>();
        }

        [Fact]
        public void StartLoadsEverythingShowsTheWarningAndGoesOnToTheTitle()
        {
            using (var run = new GameRun())
            {
                run.WaitFor<AutoSaveWarningScene>();
                Assert.Equal(11, GlobalResource.DialogMessages.Count);
                Assert.NotNull(GlobalResource.MPlus28);
                Assert.NotNull(GlobalResource.CommonAtlas.GetSubTexture("dialog.png"));
                Assert.Equal(AppData.Instance.StageAssets.Count, SaveData.Instance.StageBestData.Count);
                run.Press("Return");
                run.WaitFor<TitleScene>();
            }
        }

        [Fact]
        public void BadSaveCanBeReplacedWithAFreshOneOrLeftAlone()
        {
            GameRun.UseOutputFolder();
            File.WriteAllText(SaveData.FileName, "not a save");
            using (var run = new GameRun(true))
            {
                var boot = run.WaitFor<BootScene>(s => GameRun.Field<bool>(s, "autoLoadFailed"));
                run.Press("z");
                Assert.True(GameRun.Field<bool>(boot, "saveInitializeCancel"));
                Assert.False(GameRun.Field<bool>(boot, "autoLoadFailed"));
            }
            using (var run = new GameRun(true))
            {
                var boot = run.WaitFor<BootScene>(s => GameRun.Field<bool>(s, "autoLoadFailed"));
                run.Press("x");
                run.WaitFor<BootScene>(s => GameRun.Field<bool>(s, "saveInitializeComplete") && GameRun.Field<short>(s, "initializeCount") > 120);
                SaveData.Initialize(SaveData.FileName);
                run.Press("x");
                run.WaitFor<AutoSaveWarningScene>();
            }
        }

        [Fact]
        public void TitleMenuMovesWithKeysAndTouchAndEntersTheChosenScreen()
        {
            using (var run = new GameRun())
            {
                var title = BootToTitle(run);
                run.Press("Up");
                Assert.Equal(3, GameRun.Field<int>(title, "menuIndex"));
                run.Press("Down");
                run.Press("Down");
                Assert.Equal(1, GameRun.Field<int>(title, "menuIndex"));
                var about = GameRun.Field<UIManager>(title, "uiManager").GetUIPartObject("About_TurnOff").GetRectangle();
                run.Click(about.Center.X, about.Center.Y);
                Assert.Equal(2, GameRun.Field<int>(title, "menuIndex"));
                run.Press("Up");
                run.Press("x");
                run.WaitFor<HowToScene>();
            }
        }

        [Fact]
        public void PurchaseIsRefusedByTheStoreAndRecordedWhenATestPays()
        {
            using (var run = new GameRun())
            {
                var title = BootToTitle(run);
                run.Press("Up");
                run.Press("x");
                Assert.True(GameRun.Field<bool>(title, "isPurchaseDialogEnter"));
                run.Press("x");
                run.WaitFor<TitleScene>(s => GameRun.Field<bool>(s, "isPurchaseError"));
                run.Press("x");
                Assert.False(GameRun.Field<bool>(title, "isPurchaseError"));
                Assert.False(SaveData.Instance.IsPurchased);

                InAppPurchaseDialog.IsPurchaseAcceptedForTest = true;
                try
                {
                    run.Press("x");
                    run.Press("x");
                    run.WaitFor<TitleScene>(s => s != title && GameRun.Field<bool>(s, "changeVersion"));
                }
                finally
                {
                    InAppPurchaseDialog.IsPurchaseAcceptedForTest = false;
                }
                SaveData.Initialize(SaveData.FileName);
                Assert.True(SaveData.Instance.IsPurchased);
            }
        }

        [Fact]
        public void AreaSelectOffersTwoAreasUnboughtAndOpensTheStageSelect()
        {
            GameRun.WriteSave(save => save.SelectStageMax = 35);
            using (var run = new GameRun(true))
            {
                BootToTitle(run);
                run.Press("x");
                var area = run.WaitFor<AreaSelectScene>();
                run.Press("Right");
                run.Press("Right");
                run.Press("Right");
                Assert.Equal(1, GameRun.Field<int>(area, "selectAreaNumber"));
                run.Press("x");
                var stages = run.WaitFor<StageSelectScene>();
                Assert.Equal(2, GameRun.Field<int>(stages, "areaNumber"));
            }
        }

        [Fact]
        public void StageSelectShowsTheAreasStagesUpToTheReachedOneAndPlaysTheOpeningComicOnce()
        {
            GameRun.WriteSave(save => save.SelectStageMax = 2);
            using (var run = new GameRun(true))
            {
                BootToTitle(run);
                run.Press("x");
                run.WaitFor<AreaSelectScene>();
                run.Press("x");
                var stages = run.WaitFor<StageSelectScene>();
                Assert.Equal(10, GameRun.Field<System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.RenderTarget2D>>(stages, "thumbnailList").Count);
                for (int i = 0; i < 4; i++)
                {
                    run.Press("Right");
                }
                Assert.Equal(2, GameRun.Field<int>(stages, "currentIndex"));
                run.Press("x");
                var comic = run.WaitFor<ComicPlayScene>();
                Assert.True(SaveData.Instance.GetComicViewList("Area1Opening"));
                var main = run.WaitFor<MainScene>(seconds: 30);
                Assert.Equal(2, main.StageNumber);
                run.Press("Return");
                run.Press("Down");
                run.Press("x");
                run.WaitFor<StageSelectScene>();
                run.Press("x");
                run.WaitFor<MainScene>();
            }
        }
    }
}
