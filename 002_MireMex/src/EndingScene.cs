/*
 * Plays a fixed, time-scripted ending. LoadContent builds a list of Tween entries whose X, Y,
 * Alpha and Scale curves are keyed in seconds. Update advances updateTime, and Draw evaluates
 * every curve at that time to place images, the ending label and sparkle sprites. Entries are
 * drawn in list order, so later ones cover earlier ones, which lets the full-screen fade image
 * hide the cuts beneath it. After 34 seconds a fade-out is requested, and OnFadeOutFinished hands
 * control to the scene given to the constructor; LoadContent must run first, since it creates
 * uiManager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MireMex.Sprites;

namespace MireMex
{
    /// <summary>
    /// エンディング
    /// </summary>
    public class EndingScene : SceneBase
    {
        /// <summary>
        /// One animated element. Entries with a Texture are drawn as images, while entries without
        /// one are matched by Name in Draw: Label draws text and Kira spawns sparkles.
        /// </summary>
        class Tween
        {
            public string Name { get; set; }
            public Texture2D Texture { get; set; }
            public Curve X { get; set; }
            public Curve Y { get; set; }
            public Curve Alpha { get; set; }
            public Curve Scale { get; set; }

            /// <summary>
            /// Every curve starts empty so LoadContent can append keys directly. With XNA's default
            /// Constant pre- and post-loop, a curve holds its first key's value before that key and
            /// its last key's value after it.
            /// </summary>
            public Tween()
            {
                X = new Curve();
                Y = new Curve();
                Alpha = new Curve();
                Scale = new Curve();
            }
        }

        private UIManager uiManager;
        private SceneBase nextScene;
        /// <summary>
        /// Seconds since the scene started, advanced in Update and read by Draw as the single clock
        /// for every curve.
        /// </summary>
        private TimeSpan updateTime = TimeSpan.Zero;
        /// <summary>
        /// Draw order is list order, so the fade entry sits above every image added before it,
        /// while Label and Kira come after it.
        /// </summary>
        private List<Tween> TweenList = new List<Tween>();
        private Random random = new Random();

        /// <summary>
        /// nextScene is the scene switched to once the closing fade-out completes.
        /// </summary>
        public EndingScene(SceneManager owner, SceneBase nextScene)
            : base(owner)
        {
            this.nextScene = nextScene;
        }

        /// <summary>初期化処理</summary>
        public override void Initialize(GameTime gameTime)
        {
            FadeIn();
            base.Initialize(gameTime);
        }

        /// <summary>コンテンツのロード</summary>
        public override void LoadContent()
        {
            AddTexture("Content/Graphic/Ending/end_bg_01.png");
            AddTexture("Content/Graphic/Ending/end_bg_02.png");
            AddTexture("Content/Graphic/Ending/end_bg_03.png");
            AddTexture("Content/Graphic/Ending/end_bg_04.png");
            AddTexture("Content/Graphic/Ending/end_luk_01.png");
            AddTexture("Content/Graphic/Ending/end_luk_02.png");
            AddTexture("Content/Graphic/Ending/fade.png");

            // UIファイルの読み込み
            uiManager = UIManager.InitializeUI("Ending", this.Content, Owner.GraphicsDeviceManager.GraphicsDevice);

            // BGにタッチしたときにイベントが引っかかるようイベント追加
            uiManager.AddTouchEvent("BG", OnTouchBG);

            // miremex
            #region Dalnotor01
            {
                // First background, centred at (480, 272), shrinks from scale 1.2 to 1.0 over the
                // first 5.6 seconds. It vanishes at 5.6 because two Alpha keys share that time,
                // giving 1.0 and then 0.0.
                var obj = new Tween();
                obj.Texture = GetTexture("Content/Graphic/Ending/end_bg_01.png");
                obj.X.Keys.Add(new CurveKey(0.0f, 480.0f));
                obj.X.Keys.Add(new CurveKey(0.0f, 480.0f));
                obj.Y.Keys.Add(new CurveKey(0.0f, 272.0f));
                obj.Y.Keys.Add(new CurveKey(0.0f, 272.0f));
                obj.Alpha.Keys.Add(new CurveKey(0.0f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(0.0f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(5.6f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(5.6f, 0.0f));
                obj.Scale.Keys.Add(new CurveKey(0.0f, 1.2f));
                obj.Scale.Keys.Add(new CurveKey(0.0f, 1.2f));
                obj.Scale.Keys.Add(new CurveKey(5.6f, 1.0f));
                TweenList.Add(obj);
            }
            #endregion

            #region Dalnotor02
            {
                // Fades in from 4.6 to 5.6 s, overlapping the first background's last second. It
                // then slides its centre Y from 240 to 272 until 11.1 s, where it cuts out.
                var obj = new Tween();
                obj.Texture = GetTexture("Content/Graphic/Ending/end_bg_02.png");
                obj.X.Keys.Add(new CurveKey(0.0f, 480.0f));
                obj.Y.Keys.Add(new CurveKey(0.0f, 240.0f));
                obj.Y.Keys.Add(new CurveKey(5.6f, 240.0f));
                obj.Y.Keys.Add(new CurveKey(11.1f, 272.0f));
                obj.Alpha.Keys.Add(new CurveKey(0.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(4.6f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(5.6f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(11.1f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(11.1f, 0.0f));
                obj.Scale.Keys.Add(new CurveKey(0.0f, 1.2f));
                TweenList.Add(obj);
            }
            #endregion

            #region Dalnotor03
            {
                // Fades in over 10.1 to 11.1 s while its Y drops from 336 to 272 by 14.0 s. It
                // stays until the cut at 18.4 s.
                var obj = new Tween();
                obj.Texture = GetTexture("Content/Graphic/Ending/end_bg_03.png");
                obj.X.Keys.Add(new CurveKey(0.0f, 480.0f));
                obj.Y.Keys.Add(new CurveKey(0.0f, 336.0f));
                obj.Y.Keys.Add(new CurveKey(10.1f, 336.0f));
                obj.Y.Keys.Add(new CurveKey(14.0f, 272.0f));
                obj.Alpha.Keys.Add(new CurveKey(0.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(10.1f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(11.1f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(18.4f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(18.4f, 0.0f));
                obj.Scale.Keys.Add(new CurveKey(0.0f, 1.3f));
                TweenList.Add(obj);
            }
            #endregion

            #region Luk01
            {
                // Fades in over 14 to 15 s above the third background and drifts X from 480 to 448
                // until 18.4 s. It disappears at the same instant as the background behind it.
                var obj = new Tween();
                obj.Texture = GetTexture("Content/Graphic/Ending/end_luk_01.png");
                obj.X.Keys.Add(new CurveKey(0.0f, 480.0f));
                obj.X.Keys.Add(new CurveKey(14.0f, 480.0f));
                obj.X.Keys.Add(new CurveKey(18.4f, 448.0f));
                obj.Y.Keys.Add(new CurveKey(0.0f, 272.0f));
                obj.Alpha.Keys.Add(new CurveKey(0.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(14.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(15.0f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(18.4f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(18.4f, 0.0f));
                obj.Scale.Keys.Add(new CurveKey(0.0f, 1.0f));
                TweenList.Add(obj);
            }
            #endregion

            #region Luk02
            {
                // Appears at once at 18.4 s (Alpha 0, then 1 at that time) and pans X from 352 to
                // 608 at scale 1.5 until 24 s. The paired keys at 24 s then jump it to (480, 272)
                // at scale 1.1, easing to 1.0 by 31 s, after which it holds.
                var obj = new Tween();
                obj.Texture = GetTexture("Content/Graphic/Ending/end_bg_04.png");
                obj.X.Keys.Add(new CurveKey(0.0f, 352.0f));
                obj.X.Keys.Add(new CurveKey(18.4f, 352.0f));
                obj.X.Keys.Add(new CurveKey(24.0f, 608.0f));
                obj.X.Keys.Add(new CurveKey(24.0f, 480.0f));
                obj.Y.Keys.Add(new CurveKey(0.0f, 336.0f));
                obj.Y.Keys.Add(new CurveKey(18.4f, 336.0f));
                obj.Y.Keys.Add(new CurveKey(24.0f, 336.0f));
                obj.Y.Keys.Add(new CurveKey(24.0f, 272.0f));
                obj.Alpha.Keys.Add(new CurveKey(0.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(18.4f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(18.4f, 1.0f));
                obj.Scale.Keys.Add(new CurveKey(0.0f, 1.5f));
                obj.Scale.Keys.Add(new CurveKey(24.0f, 1.5f));
                obj.Scale.Keys.Add(new CurveKey(24.0f, 1.1f));
                obj.Scale.Keys.Add(new CurveKey(31.0f, 1.0f));
                TweenList.Add(obj);
            }
            #endregion

            #region Luk03
            {
                // Shares the 18.4 s entrance with the entry above, moving X from 480 to 224 at
                // scale 0.6. At 24 s it jumps to (480, 304) at scale 1.1 and settles to 1.0 by 31
                // s.
                var obj = new Tween();
                obj.Texture = GetTexture("Content/Graphic/Ending/end_luk_02.png");
                obj.X.Keys.Add(new CurveKey(0.0f, 480.0f));
                obj.X.Keys.Add(new CurveKey(18.4f, 480.0f));
                obj.X.Keys.Add(new CurveKey(24.0f, 224.0f));
                obj.X.Keys.Add(new CurveKey(24.0f, 480.0f));
                obj.Y.Keys.Add(new CurveKey(0.0f, 400.0f));
                obj.Y.Keys.Add(new CurveKey(24.0f, 400.0f));
                obj.Y.Keys.Add(new CurveKey(24.0f, 304.0f));
                obj.Alpha.Keys.Add(new CurveKey(0.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(18.4f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(18.4f, 1.0f));
                obj.Scale.Keys.Add(new CurveKey(0.0f, 0.6f));
                obj.Scale.Keys.Add(new CurveKey(24.0f, 0.6f));
                obj.Scale.Keys.Add(new CurveKey(24.0f, 1.1f));
                obj.Scale.Keys.Add(new CurveKey(31.0f, 1.0f));
                TweenList.Add(obj);
            }
            #endregion

            #region Fade
            {
                // Full-screen overlay drawn after every image above. Its Alpha peaks at 1.0 at
                // 18.4, 24 and 31 s, exactly where the image entries switch or jump, so each cut
                // happens under an opaque frame; from 31 s on it stays opaque.
                var obj = new Tween();
                obj.Texture = GetTexture("Content/Graphic/Ending/fade.png");
                obj.X.Keys.Add(new CurveKey(0.0f, 480.0f));
                obj.Y.Keys.Add(new CurveKey(0.0f, 272.0f));
                obj.Alpha.Keys.Add(new CurveKey(0.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(17.4f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(18.4f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(20.4f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(23.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(24.0f, 1.0f));
                obj.Alpha.Keys.Add(new CurveKey(26.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(29.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(31.0f, 1.0f));
                obj.Scale.Keys.Add(new CurveKey(0.0f, 1.0f));
                TweenList.Add(obj);
            }
            #endregion

            #region Label
            {
                // Has no texture, so Draw renders AppData.Instance.EndingLabel at (608, 464)
                // instead. It fades in from 27 to 28 s and, being listed after the fade entry,
                // stays readable once the overlay turns opaque at 31 s.
                var obj = new Tween();
                obj.Name = "Label";
                obj.X.Keys.Add(new CurveKey(0.0f, 608.0f));
                obj.Y.Keys.Add(new CurveKey(0.0f, 464.0f));
                obj.Alpha.Keys.Add(new CurveKey(0.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(27.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(28.0f, 1.0f));
                obj.Scale.Keys.Add(new CurveKey(0.0f, 1.0f));
                TweenList.Add(obj);
            }
            #endregion

            #region Kira
            {
                // Drives sparkle spawning rather than drawing. Between 26 and 27 s its Alpha is
                // 0.9 and its X sweeps from 608 to 960 along Y 480; outside that window alpha is 0
                // and nothing spawns.
                var obj = new Tween();
                obj.Name = "Kira";
                obj.X.Keys.Add(new CurveKey(0.0f, 608.0f));
                obj.X.Keys.Add(new CurveKey(26.0f, 608.0f));
                obj.X.Keys.Add(new CurveKey(27.0f, 960.0f));
                obj.Y.Keys.Add(new CurveKey(0.0f, 480.0f));
                obj.Alpha.Keys.Add(new CurveKey(0.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(26.0f, 0.0f));
                obj.Alpha.Keys.Add(new CurveKey(26.0f, 0.9f));
                obj.Alpha.Keys.Add(new CurveKey(27.0f, 0.9f));
                obj.Alpha.Keys.Add(new CurveKey(27.0f, 0.0f));
                obj.Scale.Keys.Add(new CurveKey(0.0f, 1.0f));
                TweenList.Add(obj);
            }
            #endregion

            SoundManager.Instance.PlayBGM(BgmName.Ending);
        }

        /// <summary>コンテンツのアンロード</summary>
        public override void UnloadContent()
        {
            // uiManager is created in LoadContent, so this relies on LoadContent having run.
            uiManager.Dispose();
            base.UnloadContent();
        }

        /// <summary>更新</summary>
        public override void Update(GameTime gameTime)
        {
            //----------------------------------------------
            // タッチ、スプライト更新
            //----------------------------------------------
            uiManager.Update(gameTime, this.GraphicsDevice);
            // Advances the sparkle sprites that Draw adds; Draw only adds them and renders them.
            SpriteManager.Update(gameTime);

            // The clock advances only here, so a Draw without a preceding Update evaluates every
            // curve at the same time again.
            updateTime += gameTime.ElapsedGameTime;

            if (!IsFadeEnabled)
            {
                // 34 s holds the final frame for a few seconds after the last curve keys at 31 s.
                // The IsFadeEnabled check limits the FadeOut request to frames where that flag is
                // false.
                if (updateTime.TotalSeconds > 34.0)
                {
                    FadeOut();
                }
            }
        }

        /// <summary>
        /// 入力のハンドラ
        /// </summary>
        private void HandleInput()
        {
            if (InputManager.GetStatus(VirtualButtons.B) == InputState.Push ||
                InputManager.GetStatus(VirtualButtons.A) == InputState.Push)
            {

            }
        }

        /// <summary>
        /// Spawns one sparkle at the given point; Draw calls it for the Kira entry on every frame.
        /// </summary>
        private void CreateKiraSprite(Vector2 position, float alpha)
        {
            // Alpha at or below zero means the Kira curve is outside its 26 to 27 s window, so no
            // sprite is made.
            if (alpha <= 0.0f)
            {
                return;
            }

            // random.Next(21) yields 0 to 20, so keys run from kira_e_00.png to kira_e_20.png; for
            // example, 7 formats as kira_e_07.png.
            string key = string.Format("kira_e_{0:00}.png", random.Next(21));

            // Scale is 1.0 plus NextDouble, so it falls in [1.0, 2.0). Alpha carries the curve
            // value, which is 0.9 inside the window.
            var sprite = new KiraSprite
            {
                Atlas = GlobalResource.CommonAtlas,
                AtlasName = key,
                Position = position,
                Gravity = new Vector2(random.NextFloat(), random.NextFloat()) * 0.5f,
                Alpha = alpha,
                Scale = 1.0f + (float)random.NextDouble(),
            };

            SpriteManager.Add(sprite);
        }

        /// <summary>
        /// 画面のタッチ
        /// </summary>
        /// <param name="sender">タッチした画像</param>
        /// <param name="touch">タッチしたタッチポイント</param>
        private void OnTouchBG(UIPartObject sender, TouchPoint touch)
        {
        }

        /// <summary>描画</summary>
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // One time value is used for every entry, keeping all curves in step within this
            // frame.
            float time = (float)updateTime.TotalSeconds;

            foreach (var tween in TweenList)
            {
                if (tween.Texture != null)
                {
                    // An origin at the texture centre makes X and Y the image's centre point, so
                    // Scale grows or shrinks it about the middle.
                    var origin = new Vector2(tween.Texture.Width, tween.Texture.Height) * 0.5f;
                    var position = new Vector2(tween.X.Evaluate(time), tween.Y.Evaluate(time));
                    var scale = tween.Scale.Evaluate(time);
                    var alpha = tween.Alpha.Evaluate(time);
                    var color = new Color(new Vector4(1.0f, 1.0f, 1.0f, alpha));

                    // Fully transparent entries are skipped, so hidden images open no batch.
                    if (alpha > 0.0f)
                    {
                        // Each image gets its own Begin/End with NonPremultiplied blending,
                        // matching the straight alpha in the colour built above.
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                        spriteBatch.Draw(tween.Texture, position, null, color, 0.0f, origin, scale, SpriteEffects.None, 0.0f);
                        spriteBatch.End();
                    }
                }
                else if (tween.Name == "Label")
                {
                    var position = new Vector2(tween.X.Evaluate(time), tween.Y.Evaluate(time));
                    var alpha = tween.Alpha.Evaluate(time);
                    var color = new Color(new Vector4(1.0f, 1.0f, 1.0f, alpha));

                    if (alpha > 0.0f)
                    {
                        BMFont font = GlobalResource.Setofont24;
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                        spriteBatch.DrawString(font, AppData.Instance.EndingLabel, position, color);
                        spriteBatch.End();
                    }
                }
                else if (tween.Name == "Kira")
                {
                    var position = new Vector2(tween.X.Evaluate(time), tween.Y.Evaluate(time));
                    var alpha = tween.Alpha.Evaluate(time);

                    // Spawning happens here in Draw, so the number of sparkles in the 26 to 27 s
                    // window is one per Draw call, not a fixed rate per second.
                    CreateKiraSprite(position, alpha);
                }
            }

            // Sparkles are drawn last, on top of every tween, using AlphaBlend instead of the
            // NonPremultiplied state used above.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            SpriteManager.Draw(gameTime, spriteBatch);
            spriteBatch.End();
        }

        /// <summary>フェードアウトの終了通知を受け取る</summary>
        public override void OnFadeOutFinished()
        {
            // The scene passed to the constructor takes over once the fade-out requested in Update
            // has finished.
            Owner.ChangeScene(nextScene);
        }
    }
}
