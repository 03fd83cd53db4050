using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace MireMex.Tests
{
    /// <summary>
    /// The rules of play on the shipped stage maps: MapManager and PlayerObject called frame by frame in
    /// MainScene's order (Update, then UpdatePlayer), with buttons set where InputManager keeps them.
    /// The rules need no GraphicsDevice: only drawing does. They run between two frames of the game
    /// that GameRun keeps running, whose InputManager and singletons they share.
    /// </summary>
    public class MapRuleTests
    {
        static readonly int[] ButtonStatus = (int[])typeof(InputManager).GetField("buttonStatus", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        MapManager map;
        PlayerObject player;
        MainScene scene;
        MainScene.StageStatus status;
        Platinum.Map stageMap;
        int frame;

        /// <summary>MainScene.Initialize and InitialStageData for the StageAssets entry of this map file.</summary>
        void Load(string mapFile)
        {
            GameRun.UseOutputFolder();
            AppData.Initialize(AppData.FileName);
            SoundManager.Instance.Initialize();
            SoundManager.Instance.InitializeSE(SeName.AllNames);
            SaveData.CreateInitialSaveData();
            int stage = AppData.Instance.StageAssets.IndexOf("Content/Map/" + mapFile);
            SaveData.Instance.SelectStage(stage);
            Array.Clear(ButtonStatus);
            frame = 0;
            map = new MapManager(0);
            player = new PlayerObject(null, Color.White, Vector2.Zero);
            player.InitializeGame(AppData.Instance.PlayerStartPosition);
            player.MagicAction += (direction, magicType) => map.MagicAction(player.Position, direction, magicType);
            stageMap = Helper.LoadMap(Helper.GetAppContent(AppData.Instance.StageAssets[stage]), stage / 10);
            map.LoadMapData(stageMap, Time());
            player.Position = map.GetUserPosition(player.Position);
            status = MainScene.StageStatus.Playing;
            // Only for GetPlayerDeadStatus, the fall rule MainScene keeps for itself.
            scene = new MainScene(null, stage, stage / 10 + 1);
            typeof(MainScene).GetField("playerObject", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scene, player);
        }

        GameTime Time() { return new GameTime(TimeSpan.FromSeconds(frame / 60.0), TimeSpan.FromSeconds(1 / 60.0)); }

        /// <summary>One frame with these buttons held: InputManager.UpdateStatus, MainScene.Update and UpdatePlayer.</summary>
        void Step(params VirtualButtons[] held)
        {
            frame++;
            for (int i = 0; i < ButtonStatus.Length; i++)
                ButtonStatus[i] = ((ButtonStatus[i] << 1) | (held.Contains((VirtualButtons)i) ? 1 : 0)) & 3;
            if (status == MainScene.StageStatus.Playing)
            {
                map.Update(Time(), false);
                map.SwitchHitUpdate(player);
                if (InputManager.GetStatus(VirtualButtons.Down) == InputState.Push)
                    map.WarpHitUpdate(player);
                map.WarpEffectUpdate(player);
                if (map.GetGoalHitStatus(player))
                {
                    player.ChangeAnimationStatus(PlayerObject.AnimeStatus.Goal, false);
                    status = MainScene.StageStatus.Goal;
                }
                else if (scene.GetPlayerDeadStatus() || map.GetNeedleHitStatus(player) || map.GetMirrorNeedleHitStatus(player) || map.GetActionNeedleHitStatus(player))
                {
                    player.ChangeAnimationStatus(PlayerObject.AnimeStatus.Miss, false);
                    status = MainScene.StageStatus.Miss;
                }
            }
            player.IsGround = map.GetBottomHitStatus(player);
            map.LifeBlockUpdate(player);
            player.IsLeftHit = map.GetLeftHitStatus(player);
            player.IsRightHit = map.GetRightHitStatus(player);
            player.IsInputEnabled = status == MainScene.StageStatus.Playing;
            player.Update();
            map.JumpBlockLifeStatus(player);
        }

        /// <summary>Steps with the buttons held until the condition holds or the stage ends, at most 600 frames.</summary>
        void Until(Func<bool> done, params VirtualButtons[] held)
        {
            for (int i = 0; i < 600 && !done() && status == MainScene.StageStatus.Playing; i++)
                Step(held);
        }

        float CentreX { get { return player.GetCenterPosition().X; } }

        int Column { get { return (int)(CentreX / 40); } }

        [Fact]
        public void PlainStageLandsOnTheGroundAndEndsAtTheDoor()
        {
            GameRun.OnUIThread(() =>
            {
                Load("plain.fmf");
                Until(() => player.IsGround);
                Assert.True(player.IsGround, "never landed");
                Assert.Equal(11 * 40 - AppData.Instance.PlayerSize.Y, player.Position.Y);

                Until(() => false, VirtualButtons.Right);
                Assert.Equal((MainScene.StageStatus.Goal, PlayerObject.AnimeStatus.Goal, 21), (status, player.animeStatus, Column));
            });
        }

        [Fact]
        public void ANeedleAndAFallAreMisses()
        {
            GameRun.OnUIThread(() =>
            {
                Load("needles.fmf");
                Until(() => false, VirtualButtons.Right);
                // The first needle, at column 6, long before the pit.
                Assert.Equal((MainScene.StageStatus.Miss, PlayerObject.AnimeStatus.Miss, 6), (status, player.animeStatus, Column));

                Load("mirror_side.fmf");
                Until(() => false, VirtualButtons.Right);
                // Into the pit of the uncast map, which holds no needle: only the fall can end it.
                Assert.Equal(MainScene.StageStatus.Miss, status);
                Assert.InRange(Column, 10, 13);
            });
        }

        [Fact]
        public void ACastAWarpAndASwitchChangeTheMap()
        {
            GameRun.OnUIThread(() =>
            {
                // Facing left at column 7, a side cast mirrors the blocks at columns 3 and 4 over the pit.
                Load("mirror_side.fmf");
                Until(() => CentreX >= 300, VirtualButtons.Right);
                Step(VirtualButtons.Left);
                Until(() => player.IsGround && player.animeStatus == PlayerObject.AnimeStatus.Stand);
                Step(VirtualButtons.X);
                Until(() => player.animeStatus == PlayerObject.AnimeStatus.Stand);
                var mirrors = map.GetGroundEnumerator().Where(c => c.Type == BlockType.MirrorBlock).Select(c => (c.PositionIndex.X, c.PositionIndex.Y, c.Damage));
                Assert.Equal(new[] { (10, 11, 1), (11, 11, 1) }, mirrors.OrderBy(c => c.X));

                // Down in the first warp door at column 7 moves the player to the top of the second, at
                // (640, 120), from where the warp's hop lifts it a little in the same frame.
                Load("warp.fmf");
                Until(() => CentreX >= 300, VirtualButtons.Right);
                Until(() => player.IsGround && player.animeStatus == PlayerObject.AnimeStatus.Stand);
                Step(VirtualButtons.Down);
                Assert.Equal(640, player.Position.X);
                Assert.InRange(player.Position.Y, 110, 120);

                // The Switch layer is hidden until the player passes the switch at column 5; then it
                // shows, and the player walks on its blocks over the pit (columns 9 to 16).
                Load("switch.fmf");
                var switchLayer = map.GetGroundEnumerator().Where(c => stageMap.Layer[c.LayerID].Name == "Switch").ToList();
                Assert.Equal(8, switchLayer.Count);
                Until(() => Column == 4, VirtualButtons.Right);
                Assert.DoesNotContain(switchLayer, c => c.IsVisible);
                Until(() => Column == 6, VirtualButtons.Right);
                Assert.All(switchLayer, c => Assert.True(c.IsVisible));
                Until(() => Column == 12, VirtualButtons.Right);
                Assert.Equal((MainScene.StageStatus.Playing, true, 12), (status, player.IsGround, Column));
            });
        }
    }
}
