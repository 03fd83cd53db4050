/*
 * Plays the game's menus, stages and save handling end to end: each test starts a GameRun, waits
 * for a scene type, sends key presses, clicks or held keys, and reads private scene fields through
 * GameRun.Field. Tests that need some progress first write a save with GameRun.WriteSave and then
 * start the run with true. Most tests pass the auto-save notice through BootToTitle. After a run
 * has written the save, several tests call SaveData.Initialize on the file to check what reached
 * disk. All of them share the "Game" collection, so they run one at a time.
 */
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
        /// <summary>
        /// The auto-save notice has to be dismissed with B before the title appears. The title
        /// scene is returned so that tests can read its fields.
        /// </summary>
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
                // The shipped content has eleven dialog messages, and every stage asset has one
                // best-record entry.
                Assert.Equal(11, GlobalResource.DialogMessages.Count);
                Assert.NotNull(GlobalResource.MPlus28);
                Assert.NotNull(GlobalResource.CommonAtlas.GetSubTexture("dialog.png"));
                Assert.Equal(AppData.Instance.StageAssets.Count, SaveData.Instance.StageBestData.Count);
                run.Press("Return");
                run.WaitFor<TitleScene>();
                // The music player is a private field, so it is read by reflection; the title
                // should leave it looping and playing.
                var music = (Sce.PlayStation.Core.Audio.BgmPlayer)typeof(SoundManager).GetField("bgmPlayer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(SoundManager.Instance);
                Assert.Equal((true, Sce.PlayStation.Core.Audio.BgmStatus.Playing), (music.Loop, music.Status));
            }
        }

        [Fact]
        public void BadSaveCanBeReplacedWithAFreshOneOrLeftAlone()
        {
            GameRun.UseOutputFolder();
            // The text cannot be read as a save, so the boot should end up with autoLoadFailed
            // set.
            File.WriteAllText(SaveData.FileName, "not a save");
            using (var run = new GameRun(true))
            {
                var boot = run.WaitFor<BootScene>(s => GameRun.Field<bool>(s, "autoLoadFailed"));
                // A (z) declines a fresh save: the cancel flag is set and the failure flag is
                // cleared.
                run.Press("z");
                Assert.True(GameRun.Field<bool>(boot, "saveInitializeCancel"));
                Assert.False(GameRun.Field<bool>(boot, "autoLoadFailed"));
            }
            using (var run = new GameRun(true))
            {
                run.WaitFor<BootScene>(s => GameRun.Field<bool>(s, "autoLoadFailed"));
                // B (x) accepts a fresh save this time.
                run.Press("x");
                run.WaitFor<BootScene>(s => GameRun.Field<bool>(s, "saveInitializeComplete") && GameRun.Field<short>(s, "initializeCount") > 120);
                // The fresh save is read back from disk before the boot is allowed to go on to the
                // notice.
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
                // Up from the first entry wraps to index 3; the two Downs that follow go through 0
                // to 1.
                Assert.Equal(3, GameRun.Field<int>(title, "menuIndex"));
                run.Press("Down");
                run.Press("Down");
                Assert.Equal(1, GameRun.Field<int>(title, "menuIndex"));
                var about = GameRun.Field<UIManager>(title, "uiManager").GetUIPartObject("About_TurnOff").GetRectangle();
                // A click on the About_TurnOff part only moves the selection, to 2. The scene is
                // entered later by Up to index 1 and a B press.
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
                // With nothing bought, index 3 opens the purchase dialog. The gallery test reaches
                // the gallery from the same index once the save is marked as bought.
                Assert.True(GameRun.Field<bool>(title, "isPurchaseDialogEnter"));
                run.Press("x");
                // While IsPurchaseAcceptedForTest is false, the store answers the purchase with
                // Error, which shows the error. The next push clears it, and nothing is recorded
                // as bought.
                run.WaitFor<TitleScene>(s => GameRun.Field<bool>(s, "isPurchaseError"));
                run.Press("x");
                Assert.False(GameRun.Field<bool>(title, "isPurchaseError"));
                Assert.False(SaveData.Instance.IsPurchased);

                InAppPurchaseDialog.IsPurchaseAcceptedForTest = true;
                try
                {
                    run.Press("x");
                    run.Press("x");
                    // After a purchase a new TitleScene with changeVersion replaces the old one,
                    // so the wait skips the old instance.
                    run.WaitFor<TitleScene>(s => s != title && GameRun.Field<bool>(s, "changeVersion"));
                }
                finally
                {
                    // The flag is static, so it is reset even if the wait fails; otherwise later
                    // tests would see purchases succeed.
                    InAppPurchaseDialog.IsPurchaseAcceptedForTest = false;
                }
                SaveData.Initialize(SaveData.FileName);
                Assert.True(SaveData.Instance.IsPurchased);
            }
        }

        [Fact]
        public void AreaSelectOffersTwoAreasUnboughtAndOpensTheStageSelect()
        {
            // Without a purchase, three Rights still stop at area index 1, and entering it opens
            // stage-select area 2.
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

            // Five areas without a miss open the sixth, which a touch on its panel enters.
            GameRun.WriteSave(save => { save.IsPurchased = true; save.SelectStageMax = 59; save.StageBestData.Take(50).ToList().ForEach(s => s.Miss = 0); });
            using (var run = new GameRun(true))
            {
                BootToTitle(run);
                run.Press("x");
                var area = run.WaitFor<AreaSelectScene>();
                for (int i = 0; i < 5; i++)
                {
                    // Five Rights from the first area reach the sixth; the touch on its panel then
                    // enters it as area 6.
                    run.Press("Right");
                }
                var sixth = GameRun.Field<UIManager>(area, "uiManager").GetUIPartObject("AreaSelect6").GetRectangle();
                run.Click(sixth.Center.X, sixth.Center.Y);
                Assert.Equal(6, GameRun.Field<int>(run.WaitFor<StageSelectScene>(), "areaNumber"));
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
                // An area always has ten thumbnails, but four Rights stop at index 2, the stage
                // that SelectStageMax has reached.
                Assert.Equal(10, GameRun.Field<System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.RenderTarget2D>>(stages, "thumbnailList").Count);
                for (int i = 0; i < 4; i++)
                {
                    run.Press("Right");
                }
                Assert.Equal(2, GameRun.Field<int>(stages, "currentIndex"));
                run.Press("x");
                var comic = run.WaitFor<ComicPlayScene>();
                // The comic is marked as viewed as soon as it loads, before it has played out. The
                // 30-second wait lets it run through its panels.
                Assert.True(SaveData.Instance.GetComicViewList("Area1Opening"));
                var main = run.WaitFor<MainScene>(seconds: 30);
                Assert.Equal(2, main.StageNumber);
                // Start, Down and B leave the stage for the stage select. Entering again goes
                // straight to MainScene because the opening comic is already marked as viewed.
                run.Press("Return");
                run.Press("Down");
                run.Press("x");
                run.WaitFor<StageSelectScene>();
                run.Press("x");
                run.WaitFor<MainScene>();
            }
        }
    
        [Fact]
        public void AStageIsPlayedToItsDoorOrToAMissAndTheBestRecordIsSaved()
        {
            // With the opening comic already viewed, entering the area's first stage skips it.
            GameRun.WriteSave(save => save.ComicViewList.Add("Area1Opening"));
            using (var run = new GameRun(true))
            {
                BootToTitle(run);
                run.Press("x");
                run.WaitFor<AreaSelectScene>();
                run.Press("x");
                run.WaitFor<StageSelectScene>();
                run.Press("x");
                run.WaitFor<MainScene>(s => s.StageNumber == 0);
                // The key is held down with xdotool for as long as the stage takes to end, then
                // released so that later input is not affected.
                GameRun.Xdotool("keydown Right");
                var result = run.WaitFor<ResultScene>();
                GameRun.Xdotool("keyup Right");
                Assert.Equal(0, result.StageNumber);
                Assert.True((bool)typeof(ResultScene).GetMethod("IsNewRecord", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(result, null));
                SaveData.Initialize(SaveData.FileName);
                // Clearing stage 0 raises SelectStageMax to 1 and stores a best record of 0 magic
                // and 0 misses.
                Assert.Equal(1, SaveData.Instance.SelectStageMax);
                Assert.Equal((0, 0), (SaveData.Instance.GetStageBestResult(0).Magic, SaveData.Instance.GetStageBestResult(0).Miss));

                run.Press("x");
                run.WaitFor<MainScene>(s => s.StageNumber == 1);
                // Stage 2 is shown directly, and holding Right in it must count one miss.
                run.Show(manager => SceneHelper.GetStageScene(manager, 2));
                GameRun.Xdotool("keydown Right");
                run.WaitFor<MainScene>(s => s.StageNumber == 2 && SaveData.Instance.CurrentResult.Miss == 1);
                GameRun.Xdotool("keyup Right");
            }
        }

        [Fact]
        public void ClearingStageTwentyUnboughtLeadsToTheBuyNowScreenAndTheTitle()
        {
            GameRun.WriteSave(save => save.SelectStageMax = 19);
            using (var run = new GameRun(true))
            {
                BootToTitle(run);
                // Index 19 is stage twenty. Without a purchase, clearing it leads to BuyNowScene,
                // and the press is sent only after that scene has run 2.5 seconds.
                run.Show(manager => new ResultScene(manager, 19, 2));
                run.WaitFor<ResultScene>();
                run.Press("x");
                run.WaitFor<BuyNowScene>(s => GameRun.Field<System.TimeSpan>(s, "sceneUpdateTime").TotalSeconds > 2.5);
                run.Press("x");
                run.WaitFor<TitleScene>();
            }
        }

        [Fact]
        public void ClearingStageFiftyPlaysTheEndingThenTheTitleAnnouncesTheGallery()
        {
            GameRun.WriteSave(save => { save.IsPurchased = true; save.SelectStageMax = 49; });
            using (var run = new GameRun(true))
            {
                BootToTitle(run);
                // Index 49 is stage fifty. The ending plays, and the title then comes back within
                // 60 seconds with the gallery notice flagged and the ending recorded as viewed.
                run.Show(manager => new ResultScene(manager, 49, 5));
                run.WaitFor<ResultScene>(s => GameRun.Field<System.TimeSpan>(s, "sceneUpdateTime").TotalSeconds > 2.5);
                run.Press("x");
                run.WaitFor<EndingScene>();
                run.WaitFor<TitleScene>(seconds: 60);
                Assert.True(SaveData.Instance.IsGalleryDialog);
                Assert.True(SaveData.Instance.GetComicViewList(ComicDataObject.ComicEndingName));
            }
        }

        [Fact]
        public void HowToShowsATopicsPagesAndGoesBack()
        {
            using (var run = new GameRun())
            {
                BootToTitle(run);
                run.Press("Down");
                run.Press("x");
                var howTo = run.WaitFor<HowToScene>();
                run.Press("Down");
                run.Press("x");
                System.Threading.Thread.Sleep(500);
                // Down then B opens topic 1. The 500 ms pause comes before its text and frame
                // textures are checked.
                Assert.Equal(1, GameRun.Field<int>(howTo, "howToIndex"));
                Assert.NotEmpty(GameRun.Field<string>(howTo, "currentText"));
                Assert.NotEmpty(GameRun.Field<System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Texture2D>>(howTo, "frameTextures"));
                run.Press("x");
                run.Press("x");
                // After two B presses the topic shows its second page.
                Assert.Equal(1, GameRun.Field<int>(howTo, "pageIndex"));
                run.Press("z");
                // The first A press starts a change of phase; the second is sent only once
                // phaseAmount is back to 0, and it returns to the title.
                run.WaitFor<HowToScene>(s => GameRun.Field<float>(s, "phaseAmount") == 0);
                run.Press("z");
                run.WaitFor<TitleScene>();
            }
        }

        [Fact]
        public void CreditsTypeOutTheirPagesAndReturnToTheTitle()
        {
            using (var run = new GameRun())
            {
                BootToTitle(run);
                run.Press("Down");
                run.Press("Down");
                run.Press("x");
                // The wait lasts until more than two characters of the first line have been typed
                // out.
                var credit = run.WaitFor<CreditScene>(s => GameRun.Field<string[]>(s, "currentMessages")[0].Length > 2);
                run.Press("z");
                run.WaitFor<TitleScene>();
            }
        }

        [Fact]
        public void GalleryPlaysAViewedComicAndComesBackButNotAnUnviewedOne()
        {
            // Only Area1Opening is marked as viewed, so the next row down stays locked.
            GameRun.WriteSave(save => { save.IsPurchased = true; save.SelectStageMax = 50; save.ComicViewList.Add("Area1Opening"); });
            using (var run = new GameRun(true))
            {
                BootToTitle(run);
                run.Press("Up");
                run.Press("x");
                var gallery = run.WaitFor<GalleryModeScene>();
                run.Press("Down");
                run.Press("x");
                // On the locked row the gallery stays current and starts no fade. Back on the
                // viewed row, the comic plays and hands over to a new gallery instance.
                Assert.Same(gallery, run.Scene);
                Assert.False(gallery.IsFadeEnabled);
                run.Press("Up");
                run.Press("x");
                run.WaitFor<ComicPlayScene>();
                run.WaitFor<GalleryModeScene>(s => s != gallery);
            }
        }

        [Fact]
        public void AFailedSaveShowsItsMessageAndBMakesAFreshSave()
        {
            GameRun.WriteSave(save => { save.IsGalleryDialog = true; save.SelectStageMax = 12; });
            using (var run = new GameRun(true))
            {
                BootToTitle(run);
                File.Delete(SaveData.FileName);
                // A directory with the save's name makes the next write of the save fail.
                Directory.CreateDirectory(SaveData.FileName);
                try
                {
                    // The push that closes the notice leaves the progress alone until message 5 is answered.
                    run.Press("x");
                    // The save fails, but the loaded progress is still 12 after the notice closes.
                    Assert.Equal((true, 12), (SaveErrorManager.SaveFailed, SaveData.Instance.SelectStageMax));
                    // A fresh save that can't be written either is message 4, not message 3.
                    run.Press("x");
                    Assert.Equal((true, false), (SaveErrorManager.SaveInitializeFailed, SaveErrorManager.SaveInitializeComplete));
                }
                finally
                {
                    // The directory is removed even if an assert fails, so later tests can write
                    // the save.
                    Directory.Delete(SaveData.FileName);
                }
            }
            GameRun.WriteSave(save => save.IsGalleryDialog = true);
            using (var run = new GameRun(true))
            {
                BootToTitle(run);
                File.Delete(SaveData.FileName);
                Directory.CreateDirectory(SaveData.FileName);
                try
                {
                    // This time the directory is removed before the second push, so the fresh save
                    // can be written.
                    run.Press("x");
                    Assert.True(SaveErrorManager.SaveFailed);
                }
                finally
                {
                    Directory.Delete(SaveData.FileName);
                }
                run.Press("x");
                Assert.Equal((false, true), (SaveErrorManager.SaveFailed, SaveErrorManager.SaveInitializeComplete));
                SaveData.Initialize(SaveData.FileName);
                // Read back from disk, the fresh save has none of the old progress, so
                // IsGalleryDialog is false.
                Assert.False(SaveData.Instance.IsGalleryDialog);
            }
        }
    }
}
