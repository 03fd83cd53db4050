/*
 * Plays the credits: a map strip scrolls left behind the player's move animation, while text pages
 * from Content/Credit.xml appear one character at a time in up to three labels. LoadContent builds
 * the Credit UI layout, binds the background and label draw callbacks, and loads one map chip
 * texture, the credit map, the player and the pages. Each Update scrolls the map and advances the
 * player's animation. Outside fades, it then checks A for an early return to the title and steps
 * the text reveal. The last page stops the scroll and plays the goal animation; after that page
 * finishes, the scene fades out to TitleScene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Collections.Generic;

namespace MireMex
{
    /// <summary>
    /// クレジット画面シーンクラス
    /// </summary>
    public class CreditScene : SceneBase
    {
        /// <summary>
        /// Pixels subtracted from mapOffset.X per Update, not per second. The three waits are in
        /// seconds, since messageWait falls by elapsed time.
        /// </summary>
        private const float ScrollSpeed = 2f;
        private const float NextCharWait = 0.1f;
        private const float NextBlockWait = 1f;
        private const float NextPageWait = 5f;

        private UIManager uiManager;

        private Platinum.Map map;
        private Dictionary<string, Texture2D> mapchip;
        /// <summary>
        /// X stays between -960 and 0. It starts at 0 and drops 2 per Update, reaching -960 on the
        /// 480th. On the 481st it goes to -962 and wraps to -2.
        /// </summary>
        private Vector2 mapOffset;

        private int messageIndex;
        private float messageWait;

        /// <summary>
        /// One entry per page. String i of a page goes to label i+1, so a page may hold at most
        /// three strings, the length of currentMessages.
        /// </summary>
        private string[][] Messages;
        /// <summary>
        /// The revealed prefix of each label's string on the current page. It is only ever emptied
        /// or set by Substring from index 0, which lets CompareMessages compare lengths alone.
        /// </summary>
        private string[] currentMessages;


        private float scrollSpeed;
        SceneBase nextScene;
        /// <summary>
        /// 新しいインスタンスを生成します
        /// </summary>
        /// <param name="owner">Bootシーンの管理クラス</param>
        public CreditScene(SceneManager owner): base(owner)
        {}

        /// <summary>
        /// シーンを初期化します
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        public override void Initialize(GameTime gameTime)
        {
            FadeIn();

            base.Initialize(gameTime);
        }

        /// <summary>
        /// シーンコンテンツを読み込みます
        /// </summary>
        public override void LoadContent()
        {
            AddTexture(GetBgAssetPath());

            //UI管理クラスの生成
            uiManager = UIManager.InitializeUI("Credit", Content, GraphicsDevice);
            uiManager.AddDrawEvent("BG", OnDrawBG);
            uiManager.AddDrawEvent("Label1", OnDrawLabel);
            uiManager.AddDrawEvent("Label2", OnDrawLabel);
            uiManager.AddDrawEvent("Label3", OnDrawLabel);

            int index = 0;
            mapchip = new Dictionary<string, Texture2D>();
            // Only the first MapChipTable entry is used. Its base name is loaded as a .png from
            // Content/Map but stored under the same base name with .bmp, and that is the key
            // handed to DrawMap.
            string assetName = Path.GetFileNameWithoutExtension(AppData.Instance.MapChipTable[index].Source) + ".png";
            string path = Path.Combine("Content/Map", assetName);
            Texture2D chip = Helper.LoadTexture2D(GraphicsDevice, path);
            string key = Path.GetFileNameWithoutExtension(path) + ".bmp";
            mapchip.Add(key, chip);

            string text = Helper.GetAppContent("Content/Map/credit.fmf");
            map = Helper.LoadMap(text, index);

            scrollSpeed = ScrollSpeed;

            GlobalResource.Player.InitializeGame(AppData.Instance.PlayerStartPosition + new Vector2(256, 0));
            GlobalResource.Player.ChangeAnimationStatus(PlayerObject.AnimeStatus.Move, true);

            // クレジット文字列読み込み
            Messages = Serializer.Load<string[][]>(Helper.GetAppContent("Content/Credit.xml"), false);
            messageIndex = 0;
            currentMessages = new string[] { String.Empty, String.Empty, String.Empty };

            SoundManager.Instance.PlayBGM(BgmName.GetArea(1));
        }

        /// <summary>
        /// シーンコンテンツを解放します
        /// </summary>
        public override void UnloadContent()
        {
            uiManager.Dispose();
            base.UnloadContent();
        }

        /// <summary>
        /// シーンの内容を更新します
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        public override void Update(GameTime gameTime)
        {
            // The scroll and the player animation both run before the fade check, so they keep
            // running during fade-in and fade-out.
            mapOffset.X -= scrollSpeed;
            if (mapOffset.X < -960)
            {
                mapOffset.X += 960;
            }
            uiManager.Update(gameTime, GraphicsDevice);

            GlobalResource.Player.animeFrame++;

            if (IsFadeEnabled)
            {
                return;
            }
            // 入力チェック
            HandleInput();

            if (messageWait > 0)
            {
                messageWait -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                if (CompareMessages())
                {
                    // 再生して表示中の文字列が表示できる文字列と等しければ次のページへ
                    ++messageIndex;
                    // Reached when moving onto the final page, e.g. index 3 of four pages. That
                    // page still reveals and waits 5 s before the index reaches Length and the
                    // scene ends.
                    if (messageIndex == Messages.Length - 1)
                    {
                        GlobalResource.Player.ChangeAnimationStatus(PlayerObject.AnimeStatus.Goal, true);
                        scrollSpeed = 0;
                    }

                    if (messageIndex < Messages.Length)
                    {
                        for (int i = 0; i < currentMessages.Length; ++i)
                        {
                            currentMessages[i] = String.Empty;
                        }
                    }
                    else
                    {
                        nextScene = new TitleScene(Owner, false);
                        FadeOut();
                        return;
                    }
                }
                else
                {
                    UpdateMessages(gameTime);
                }
            }
        }
        private void UpdateMessages(GameTime gameTime)
        {
            // Reveals one character in the first unfinished label only, then breaks, so labels
            // fill in order and empty strings are skipped. For the page {"AB", "C"}: call 1 shows
            // A and waits 0.1 s, and call 2 shows AB and waits 1 s. Call 3 shows C, and the
            // completed page sets a 5 s wait instead.
            string[] messages = Messages[messageIndex];
            for (int i = 0; i < messages.Length; i++)
            {
                if (currentMessages[i].Length < messages[i].Length)
                {
                    currentMessages[i] = messages[i].Substring(0, currentMessages[i].Length + 1);
                    if (currentMessages[i].Length == messages[i].Length)
                    {
                        // 1ブロック終わったら間を開ける
                        messageWait = NextBlockWait;
                        break;
                    }
                    else if (!String.IsNullOrEmpty(currentMessages[i]) && currentMessages[i][currentMessages[i].Length - 1] == '\n')
                    {
                        // 改行があったら間を開ける
                        messageWait = NextBlockWait;
                        break;
                    }
                    else
                    {
                        messageWait = NextCharWait;
                        break;
                    }
                }
            }
            if (CompareMessages())
            {
                messageWait = NextPageWait;
            }
        }
        /// <summary>
        /// Update returns while IsFadeEnabled is true before reaching this method, so A is ignored
        /// during fades.
        /// </summary>
        private void HandleInput()
        {
            // Aボタンが押されていればタイトルへ戻る
            if (InputManager.GetStatus(VirtualButtons.A) == InputState.Press)
            {
                SoundManager.Instance.PlaySE_Cancel();
                nextScene = new TitleScene(Owner, false);
                FadeOut();
            }
        }

        /// <summary>
        /// シーンの背景を描画します
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        /// <param name="spriteBatch">描画用バッチ</param>
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            uiManager.Draw(gameTime, spriteBatch);
            spriteBatch.End();
        }

        private void OnDrawBG(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
        {
            spriteBatch.DrawBG(GetTexture(GetBgAssetPath()), Color.White);
            MapManager.DrawMap(spriteBatch, map, mapchip, mapOffset);
            MapManager.DrawMap(spriteBatch, map, mapchip, mapOffset + new Vector2(960, 0));

            GlobalResource.Player.Draw(spriteBatch);
        }
        private void OnDrawLabel(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
        {
            // ラベル番号を取得
            int index = int.Parse(sender.UIPart.Name.Substring("Label".Length));

            int fontIndex = index - 1;

            BMFont[] fonts = new BMFont[]{
                GlobalResource.MPlus28,
                GlobalResource.MPlus28,
                GlobalResource.Setofont24,
            };

            // Label1 uses the overload that takes the part itself with its draw color. The others
            // are drawn in white at the top-left corner of the part's rectangle.
            if (fontIndex == 0)
            {
                spriteBatch.DrawString(fonts[fontIndex], currentMessages[fontIndex], sender, sender.DrawColor);
            }
            else
            {
                Rectangle rect = sender.GetRectangle();
                Vector2 vec = new Vector2(rect.X, rect.Y);
                spriteBatch.DrawString(fonts[fontIndex], currentMessages[fontIndex], vec, Color.White);
            }
        }
        
        /// <summary>
        /// フェードアウトが完了した時に発生
        /// </summary>
        public override void OnFadeOutFinished()
        {
			Owner.ChangeScene(nextScene);
        }
		
		private string GetBgAssetPath()
		{
			// {0:00} pads the area number to two digits, giving area_01_bg.dds for area 1, the
			// same area whose BGM LoadContent plays.
			return string.Format("Content/Graphic/UI/area_{0:00}_bg.dds", 1);
		}
        /// <summary>
        /// Compares the messages.
        /// </summary>
        /// <returns><c>true</c>, if messages was compared, <c>false</c> otherwise.</returns>
        private bool CompareMessages()
        {
            // Equal lengths mean equal text because currentMessages entries are prefixes. Slots
            // past the page's length are ignored.
            string[] messages = Messages[messageIndex];
            for (int i = 0; i < messages.Length; i++)
            {
                if (currentMessages[i].Length != messages[i].Length)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
