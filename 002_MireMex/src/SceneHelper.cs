/*
 * Static helpers that decide which scene follows a stage start or a clear, and that draw the
 * shared modal dialogs. GetStageScene and GetEndingScene record the stage selection and viewed
 * comics in SaveData before returning a scene. When a comic applies, they put it in front of the
 * main or title scene. DialogDraw draws the frame, the message, buttons chosen from the message
 * code and a four-dot animation timed by a static clock that all dialog calls share.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MireMex.Sprites;

namespace MireMex
{
    public static class SceneHelper
    {
        /// <summary>
        /// Accumulated dialog drawing time shared by all dialog calls. Nothing in this class resets
        /// it, so the dot animation continues from wherever the previous dialog left it.
        /// </summary>
        private static TimeSpan sceneUpdateTime;

        /// <summary>
        /// ステージ開始時のシーンを取得する
        /// </summary>
        public static SceneBase GetStageScene(SceneManager owner, int stageIndex)
        {
            // Ten stages per area: stageIndex 0 to 9 maps to area 1, and 23 maps to area 3, giving
            // the comic name Area3Opening.
            int cycle = 10;
            short area = (short)(stageIndex / cycle + 1);
            var comicName = string.Format("Area{0}Opening", area);

            // Built before the comic check so it can either be returned directly or be passed to
            // the comic scene as the scene that follows.
            var mainScene = new MainScene(owner, stageIndex, area, null);

            // A negative result means no comic template carries that name, so the area has no
            // opening comic.
            int findIndex = ComicDataObject.Template.FindIndex(x => x.Name == comicName);

            // 開始時のストーリーデータをみて、ステージを開始する
            SaveData.Instance.SelectStage(stageIndex);

            // エリア開始のマンガが存在すれば、
            // かつまだ見ていなければマンガを再生する
            if (findIndex >= 0 && !SaveData.Instance.GetComicViewList(comicName))
            {
                // mainScene is passed as the scene to follow the comic.
                return new ComicPlayScene(owner, comicName, mainScene);
            }

            return mainScene;

        }

        /// <summary>
        /// エンディングシーンを取得する
        /// </summary>
        public static SceneBase GetEndingScene(SceneManager owner, int stageIndex)
        {
            // Stage 50 is the only index that leads to EndingScene; every other index goes through
            // the final-area comic.
            if (stageIndex == 50)
            {
                var comicName = ComicDataObject.ComicEndingName;
                // The gallery flag and the viewed mark are both written as soon as this scene is
                // requested, before the ending plays.
                SaveData.Instance.IsGalleryDialog = true;
                SaveData.Instance.AddComicViewList(comicName);
                // EndingScene switches to this TitleScene when its closing fade-out finishes.
                return new EndingScene(owner, new TitleScene(owner, false));
            }
            else
            {
                var comicName = ComicDataObject.ComicFinalAreaName;
                // Marked as viewed when the scene is built, before the comic is shown.
                SaveData.Instance.AddComicViewList(comicName);
                return new ComicPlayScene(owner, comicName, new TitleScene(owner, false));
            }
        }

        /// <summary>
        /// ダイアログの描画
        /// </summary>
        public static void DialogDraw(GameTime gameTime, SpriteBatch spriteBatch, int messageCode)
        {
            // Advanced on every call, so the animation follows elapsed game time regardless of
            // which dialog is shown.
            sceneUpdateTime += gameTime.ElapsedGameTime;

            // A single Begin/End pair wraps the frame, text, buttons and animation, so OptionDraw
            // and its helpers draw inside this batch and must not call Begin themselves.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            //----------------------------------------------
            // 対象ダイアログ背景
            //----------------------------------------------
            SubTexture texture = GlobalResource.CommonAtlas.GetSubTexture("dialog.png");
            // The sub-texture rectangle selects the dialog region from the shared atlas texture.
            // The frame's top-left sits at (180, 150), and the text is inset 20 pixels at (200,
            // 170).
            var spriteRect = texture.ToRectangle();
            var spritePos = new Vector2(180, 150);
            spriteBatch.Draw(
                GlobalResource.CommonAtlas.Texture,
                spritePos,
                spriteRect,
                Color.White);

            //----------------------------------------------
            // 各メッセージ文字列
            //----------------------------------------------
            spriteBatch.DrawString(GlobalResource.Setofont24, GlobalResource.DialogMessages[messageCode], new Vector2(200, 170), Color.White);

            OptionDraw(spriteBatch, messageCode);

            spriteBatch.End();
        }

        /// <summary>
        ///  セーブデータ読み込み失敗（空データ）
        /// </summary>
        public static void OnDrawSaveDataLoadFailedDialog(GameTime gameTime, SpriteBatch spriteBatch)
        {
            DialogDraw(gameTime, spriteBatch, DialogMessage.AutoLoadFailed);
        }

        /// <summary>
        ///  セーブデータ初期化完了
        /// </summary>
        public static void OnDrawSaveInitializeCompleteDialog(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // SaveInitializedComplete is one of the two codes that get only the next button.
            DialogDraw(gameTime, spriteBatch, DialogMessage.SaveInitializedComplete);
        }

        /// <summary>
        ///  初期化キャンセル
        /// </summary>
        public static void OnDrawSaveInitializeCancelDialog(GameTime gameTime, SpriteBatch spriteBatch)
        {
            DialogDraw(gameTime, spriteBatch, DialogMessage.SaveInitializeCancel);
        }

        /// <summary>
        ///  セーブデータ初期化失敗
        /// </summary>
        public static void OnDrawSaveInitializeFailedDialog(GameTime gameTime, SpriteBatch spriteBatch)
        {
            DialogDraw(gameTime, spriteBatch, DialogMessage.SaveInitializeFailed);
        }

        /// <summary>
        ///  セーブデータ書込み失敗
        /// </summary>
        public static void OnDrawSaveFailedDialog(GameTime gameTime, SpriteBatch spriteBatch)
        {
            DialogDraw(gameTime, spriteBatch, DialogMessage.SaveFailed);
        }

        /// <summary>
        /// The button layout is picked by message code: the next-only check runs first, then
        /// enter-only, and every other code gets the enter and cancel pair. The animation is drawn
        /// in all three cases.
        /// </summary>
        private static void OptionDraw(SpriteBatch spriteBatch, int messageCode)
        {
            // 次へボタンのみ
            if (IsNextButtonOnly(messageCode))
            {
                NextButtonOnlyDraw(spriteBatch);
            }
            // 決定ボタンのみ
            else if (IsEnterButtonOnly(messageCode))
            {
                EnterButtonOnlyDraw(spriteBatch);
            }
            // 決定・キャンセル
            else
            {
                EnterCancelButtonDraw(spriteBatch);
            }

            OnDisplayAnimateDraw(spriteBatch);
        }

        /// <summary>
        /// The next button and the single enter button share position (680, 250), so a dialog shows
        /// one or the other there.
        /// </summary>
        private static void NextButtonOnlyDraw(SpriteBatch spriteBatch)
        {
            //----------------------------------------------
            // ボタン描画
            //----------------------------------------------
            SubTexture texture = GlobalResource.CommonAtlas.GetSubTexture("circle_next.png");
            var spriteRect = texture.ToRectangle();
            var spritePos = new Vector2(680, 250);
            spriteBatch.Draw(
                GlobalResource.CommonAtlas.Texture,
                spritePos,
                spriteRect,
                Color.White);
        }

        private static void EnterButtonOnlyDraw(SpriteBatch spriteBatch)
        {
            //----------------------------------------------
            // ボタン描画
            //----------------------------------------------
            SubTexture texture = GlobalResource.CommonAtlas.GetSubTexture("circle.png");
            var spriteRect = texture.ToRectangle();
            var spritePos = new Vector2(680, 250);
            spriteBatch.Draw(
                GlobalResource.CommonAtlas.Texture,
                spritePos,
                spriteRect,
                Color.White);
        }

        private static void EnterCancelButtonDraw(SpriteBatch spriteBatch)
        {
            //----------------------------------------------
            // ボタン描画
            //----------------------------------------------
            // 決定
            SubTexture texture = GlobalResource.CommonAtlas.GetSubTexture("circle.png");
            var spriteRect = texture.ToRectangle();
            // With two buttons, the enter button moves left to x 590 and cancel sits at x 660,
            // both on y 250.
            var spritePos = new Vector2(590, 250);
            spriteBatch.Draw(
                GlobalResource.CommonAtlas.Texture,
                spritePos,
                spriteRect,
                Color.White);

            // キャンセル
            SubTexture texture2 = GlobalResource.CommonAtlas.GetSubTexture("cross.png");
            var spriteRect2 = texture2.ToRectangle();
            var spritePos2 = new Vector2(660, 250);
            spriteBatch.Draw(
                GlobalResource.CommonAtlas.Texture,
                spritePos2,
                spriteRect2,
                Color.White);
        }

        private static void OnDisplayAnimateDraw(SpriteBatch spriteBatch)
        {
            //----------------------------------------------
            // 画面描画アニメーション
            //----------------------------------------------
            SubTexture texture = GlobalResource.CommonAtlas.GetSubTexture("amitate1.png");
            var animeRect = texture.ToRectangle();

            SubTexture texture2 = GlobalResource.CommonAtlas.GetSubTexture("anumate2.png");
            var animeRect2 = texture2.ToRectangle();

            // TimeSpan.Seconds is the 0 to 59 seconds component, and 60 is a multiple of 4, so the
            // index cycles 0, 1, 2, 3 without a hiccup at minute boundaries. For example, 6.5 s
            // gives Seconds 6 and index 2.
            int animeIndex = sceneUpdateTime.Seconds % 4;
            // Four dots sit 20 pixels apart at x 435, 455, 475 and 495. The dot matching
            // animeIndex uses the first sub-texture and the rest use the second, so index 2
            // highlights the dot at x 475.
            for (int i = 0; i < 4; ++i)
            {
                if (animeIndex == i)
                {
                    spriteBatch.Draw(
                       GlobalResource.CommonAtlas.Texture,
                       new Vector2(435 + (i * 20), 260),
                       animeRect,
                       Color.White);
                }
                else
                {
                    spriteBatch.Draw(
                       GlobalResource.CommonAtlas.Texture,
                       new Vector2(435 + (i * 20), 260),
                       animeRect2,
                       Color.White);
                }
            }
        }

        private static bool IsNextButtonOnly(int messageCode)
        {
            // AutoSaveWarning and SaveInitializedComplete get only the next button.
            if (messageCode == DialogMessage.AutoSaveWarning || messageCode == DialogMessage.SaveInitializedComplete)
            {
                return true;
            }

            return false;
        }

        private static bool IsEnterButtonOnly(int messageCode)
        {
            // These four purchase and notice codes get a single enter button; a code in neither
            // list shows enter and cancel.
            if (messageCode == DialogMessage.BuyFailed || messageCode == DialogMessage.BuyComplete || 
                messageCode == DialogMessage.GalleryNotice || messageCode == DialogMessage.HideAreaAppearance)
            {
                return true;
            }

            return false;
        }
    }
}
