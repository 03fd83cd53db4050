/*
 * Drives the game's store, save and sound classes directly and checks what they report. The store
 * test needs no game thread. The save and sound tests run through GameRun.OnUIThread, since they
 * share the running game's singletons, and each one first moves to the build output so that the
 * relative Content and Documents paths resolve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Services;
using Xunit;

namespace MireMex.Tests
{
    /// <summary>The PlayStation Mobile stand-in through the game's own classes: the store, the save, the sound.</summary>
    public class StandInTests
    {
        /// <summary>The game's relative paths resolve in the test output, which holds Application/Content and Documents.</summary>
        static void UseOutputFolder()
        {
            // The save is kept here; the save test deletes it itself inside its own try.
            GameRun.UseOutputFolder(true);
            AppData.Initialize(AppData.FileName);
        }

        static List<string> RunPurchase()
        {
            // Events are recorded in the order the handlers fire, and the whole list is compared,
            // so any extra event fails the test.
            var events = new List<string>();
            var manager = new InAppPurchaseManager();
            manager.OnError += (phase, result) => events.Add("error " + phase + " " + result);
            manager.OnPurchased += product => events.Add("bought " + product.Label + " " + product.IsTicketValid);
            manager.ShowDialog("full_version");
            // At most ten updates for the dialog to close; the assertion after the loop fails if
            // it is still open.
            for (int i = 0; i < 10 && manager.IsDialogActive; i++)
            {
                manager.Update();
            }
            Assert.False(manager.IsDialogActive);
            return events;
        }

        [Fact]
        public void StoreAnswersUnpaidUnlessATestAcceptsThePurchase()
        {
            // With the flag unset the store answers with an abort error; set, it reports the
            // product bought with a valid ticket. The finally resets the static flag so later
            // tests see the default.
            Assert.Equal(new[] { "error PurchaseAbort Error" }, RunPurchase());
            InAppPurchaseDialog.IsPurchaseAcceptedForTest = true;
            try
            {
                Assert.Equal(new[] { "bought full_version True" }, RunPurchase());
            }
            finally { InAppPurchaseDialog.IsPurchaseAcceptedForTest = false; }
        }

        [Fact]
        public void SaveReadsBackAndAForeignSaveFailsToLoad()
        {
            // Between two frames of the running game, which uses the same singletons.
            GameRun.OnUIThread(() =>
            {
                UseOutputFolder();
                try
                {
                    // Deleting the file first makes Initialize build a fresh save, with one best
                    // entry per stage asset and a magic of 100 in the first.
                    File.Delete(SaveData.FileName);
                    SaveData.Initialize(SaveData.FileName);
                    Assert.Equal(AppData.Instance.StageAssets.Count, SaveData.Instance.StageBestData.Count);
                    Assert.Equal(100, SaveData.Instance.StageBestData[0].Magic);

                    // Each setter is expected to write the file at once: SaveFailed stays false,
                    // and the file's first byte isn't '<', so it isn't plain XML.
                    SaveErrorManager.SaveFailed = false;
                    SaveData.Instance.IsPurchased = true;
                    SaveData.Instance.SelectStageMax = 7;
                    SaveData.Instance.StageBestData[1].Magic = 3;
                    SaveData.Instance.AddComicViewList("Area1Opening");
                    Assert.False(SaveErrorManager.SaveFailed);
                    Assert.NotEqual((byte)'<', File.ReadAllBytes(SaveData.FileName)[0]);

                    // Replacing the instance in memory means that the values checked next can only
                    // have come from the file.
                    SaveData.CreateInitialSaveData();
                    SaveData.Initialize(SaveData.FileName);
                    var loaded = SaveData.Instance;
                    Assert.True(loaded.IsPurchased);
                    Assert.Equal(7, loaded.SelectStageMax);
                    // Entry 1 keeps stage number 1, the magic of 3 set above, and its untouched
                    // miss count of 100.
                    Assert.Equal((1, 3, 100), (loaded.StageBestData[1].StageNumber, loaded.StageBestData[1].Magic, loaded.StageBestData[1].Miss));
                    Assert.Equal(new[] { "Area1Opening" }, loaded.ComicViewList);

                    // Plain XML, as another key's save decrypts, and a damaged file: BootScene's "load failed" path.
                    File.WriteAllText(SaveData.FileName, "<?xml version=\"1.0\"?><SaveData><SelectStageMax>1</SelectStageMax></SaveData>");
                    // Both a plain XML file and 32 arbitrary bytes must make Initialize throw
                    // rather than load.
                    Assert.ThrowsAny<Exception>(() => SaveData.Initialize(SaveData.FileName));
                    File.WriteAllBytes(SaveData.FileName, Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef"));
                    Assert.ThrowsAny<Exception>(() => SaveData.Initialize(SaveData.FileName));
                }
                finally
                {
                    // Removes the file and resets the singleton, so that the running game and
                    // later tests don't see this test's values.
                    File.Delete(SaveData.FileName);
                    SaveData.CreateInitialSaveData();
                }
            });
        }

        [Fact]
        public void SoundManagerPreloadsEffectsAndLoopsMusicThatDipsForClear()
        {
            // Between two frames of the running game, which uses the same singletons.
            GameRun.OnUIThread(() =>
            {
                UseOutputFolder();
                var sound = SoundManager.Instance;
                sound.Initialize();
                // Before InitializeSE nothing is loaded, so playing clear finds no key; a missing
                // .wav fails to load with FileNotFoundException.
                Assert.Throws<KeyNotFoundException>(() => sound.PlaySE(SeName.clear));
                Assert.Throws<FileNotFoundException>(() => sound.InitializeSE("Content/Sound/SE/none.wav"));
                sound.InitializeSE(SeName.AllNames);

                // The current music player is a private field, read by reflection to see which
                // player plays.
                var bgmField = typeof(SoundManager).GetField("bgmPlayer", BindingFlags.NonPublic | BindingFlags.Instance);
                sound.PlayBGM(BgmName.Title);
                var title = (BgmPlayer)bgmField.GetValue(sound);
                Assert.True(title.Loop);
                Assert.Equal(BgmStatus.Playing, title.Status);
                Assert.Equal(AppData.Instance.BGMVolume, title.Volume);
                // Asking again for the music already playing keeps the same player object.
                sound.PlayBGM(BgmName.Title);
                Assert.Same(title, bgmField.GetValue(sound));

                // clear.wav dips the music for its length; afterwards it fades back in.
                sound.PlaySE(SeName.clear);
                // A short update after clear drops the music to BGMMinVolume, compared to three
                // decimals.
                sound.Update(0.01f);
                Assert.Equal(AppData.Instance.BGMMinVolume, title.Volume, 3);
                // Each update passes 10 seconds, BGMFadeInFrame + 1 times, long past clear's
                // length, so the fade back to BGMVolume must be complete.
                for (int i = 0; i <= AppData.Instance.BGMFadeInFrame; i++)
                {
                    sound.Update(10f);
                }
                Assert.Equal(AppData.Instance.BGMVolume, title.Volume, 3);

                // Changing the music stops the old player and starts a new looping one.
                sound.PlayBGM(BgmName.GetArea(1));
                var area = (BgmPlayer)bgmField.GetValue(sound);
                Assert.Equal(BgmStatus.Stopped, title.Status);
                Assert.Equal((true, BgmStatus.Playing), (area.Loop, area.Status));
            });
        }
    }
}
