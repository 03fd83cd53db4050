/*
 * Shows the result screen after a stage: best and current Magic/Miss counts, a "new record"
 * banner, and a three-item menu (next, retry, return to stage select). Touch handlers and the
 * Up/Down/B/Start handling in HandleInput both go through the same TurnOff/TurnOn handlers. A
 * TurnOff handler only moves the focus, while a TurnOn handler stores a scene in nextScene and
 * starts a fade-out. OnFadeOutFinished then hands that scene to the owner, so nextScene must be
 * set before FadeOut is called. On the ending stage or the final stage with its comic unviewed,
 * the menu is hidden and B/Start after a short delay plays that comic instead.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sce.PlayStation.Core;

namespace MireMex
{
    public class ResultScene : SceneBase
    {
        /// <summary>
        /// Seconds after the scene starts before the demo-jump screen accepts B/Start and begins
        /// blinking "Press_Any".
        /// </summary>
        private const double inputDisableTime = 2;
        public int StageNumber { get; private set; }

        /// <summary>
        /// Created in LoadContent and disposed in UnloadContent; Update and Draw use it, so
        /// LoadContent must run before them.
        /// </summary>
        private UIManager uiManager;

        // メニュー選択 初期値は次へ
        private int menuIndex;

        /// <summary>
        /// Passed on unchanged to the retry MainScene and to StageSelectScene, so returning lands
        /// on the same area.
        /// </summary>
        private int areaNumber;
        /// <summary>
        /// Accumulated in Update. It drives the input delay, the "Press_Any" blink and the frame of
        /// the clear animation.
        /// </summary>
        private TimeSpan sceneUpdateTime;

        // リザルト表示用 （ベストの記録）
        private int displayBestMagic;
        /// <summary>
        /// Each display value is taken from the record or falls back to
        /// AppData.DisplayResultMaxNumber, then capped at that maximum.
        /// </summary>
        private int displayBestMiss;

        // リザルト表示用 （現在の記録）
        private int displayCurrentMagic;
        private int displayCurrentMiss;


        // 次のシーン
        SceneBase nextScene;

        /// <summary>
        /// リザルトシーン
        /// </summary>
        /// <param name="owner">シーンマネージャー</param>
        /// <param name="stagenumber">ステージ番号</param>
        /// <param name="displayCurrentRecord">表示用の記録（省略した場合は99）</param>
        /// <param name="displayBestRecord">表示用の記録（省略した場合は99）</param>
        public ResultScene(SceneManager owner, int stagenumber, int areaNumber,
                           SaveData.StageResultData displayCurrentRecord = null,
                           SaveData.StageResultData displayBestRecord = null)
            : base(owner)
        {
            this.StageNumber = stagenumber;
            this.areaNumber = areaNumber;

            // A missing record shows the cap. IsNewRecord compares these fields, so a missing
            // current record can never count as a new record.
            displayBestMagic = displayBestRecord != null ? displayBestRecord.Magic : AppData.DisplayResultMaxNumber;
            displayBestMiss = displayBestRecord != null ? displayBestRecord.Miss : AppData.DisplayResultMaxNumber;

            displayCurrentMagic = displayCurrentRecord != null ? displayCurrentRecord.Magic : AppData.DisplayResultMaxNumber;
            displayCurrentMiss = displayCurrentRecord != null ? displayCurrentRecord.Miss : AppData.DisplayResultMaxNumber;

            // 99以上の場合は９９で丸める
            displayBestMagic = Math.Min(displayBestMagic, AppData.DisplayResultMaxNumber);
            displayBestMiss = Math.Min(displayBestMiss, AppData.DisplayResultMaxNumber);

            displayCurrentMagic = Math.Min(displayCurrentMagic, AppData.DisplayResultMaxNumber);
            displayCurrentMiss = Math.Min(displayCurrentMiss, AppData.DisplayResultMaxNumber);
        }

        /// <summary>
        /// Starting the fade here also blocks input, because Update skips HandleInput while
        /// IsFadeEnabled is true.
        /// </summary>
        public override void Initialize(GameTime gameTime)
        {
            FadeIn();
            base.Initialize(gameTime);
        }

        public override void LoadContent()
        {
            // Registers the background under the same path OnDrawBG later looks up, so both must
            // use GetBgAssetPath.
            AddTexture(GetBgAssetPath());

            // Builds the parts defined for the "StageClear" group; every part name used below must
            // exist in that definition.
            uiManager = UIManager.InitializeUI(GetUIGroup(), Content, GraphicsDevice);

            uiManager.AddDrawEvent("BG", OnDrawBG);
            uiManager.AddDrawEvent("Clear", OnDrawClear);

            uiManager.AddDrawEvent("BestRecordHeader", OnDrawBestRecordHeader);
            uiManager.AddDrawEvent("BestRecordMagic", OnDrawBestRecordMagic);
            uiManager.AddDrawEvent("BestRecordMiss", OnDrawBestRecordMiss);

            uiManager.AddDrawEvent("ResultHeader", OnDrawResultHeader);
            uiManager.AddDrawEvent("ResultMagic", OnDrawResultMagic);
            uiManager.AddDrawEvent("ResultMiss", OnDrawResultMiss);

            // エンディングへのジャンプ（最終ステージクリア済みだが、エンディング未視聴の状態でのリザルト画面）
            if (IsNextDemoJump())
            {
                // In the demo-jump case all three menu buttons are hidden and the method returns
                // before any touch or update events are registered. HandleInput's B/Start branch
                // is then the only way forward.
                uiManager.GetUIPartObject("Next_TurnOff").IsVisible = false;
                uiManager.GetUIPartObject("Retry_TurnOff").IsVisible = false;
                uiManager.GetUIPartObject("Return_TurnOff").IsVisible = false;
                return;
            }
            // When Next is hidden its events are never registered, so tapping where it would be
            // does nothing.
            if (IsNextHidden())
            {
                // 「次へ」ボタンは非表示
                uiManager.GetUIPartObject("Next_TurnOff").IsVisible = false;
            }
            else
            {
                uiManager.AddUpdateEvent("Next_TurnOn", OnUpdateFocusItem);
                uiManager.AddTouchEvent("Next_TurnOff", OnTouchNext_TurnOff);
                uiManager.AddTouchEvent("Next_TurnOn", OnTouchNext_TurnOn);
            }

            uiManager.AddUpdateEvent("Retry_TurnOn", OnUpdateFocusItem);
            uiManager.AddTouchEvent("Retry_TurnOff", OnTouchRetry_TurnOff);
            uiManager.AddTouchEvent("Retry_TurnOn", OnTouchRetry_TurnOn);

            uiManager.AddUpdateEvent("Return_TurnOn", OnUpdateFocusItem);
            uiManager.AddTouchEvent("Return_TurnOff", OnTouchReturn_TurnOff);
            uiManager.AddTouchEvent("Return_TurnOn", OnTouchReturn_TurnOn);

            // Sets the initial focus on Next, or on Return (index 2) when Next is hidden, and
            // shows the matching On/Off parts.
            menuIndex = IsNextHidden() ? 2 : 0; // 次へボタンが非表示の場合はセレクトへ戻るで選択中状態のビジュアルにする
            UpdateMenuSelect(menuIndex);
        }

        /// <summary>
        /// アンロード
        /// </summary>
        public override void UnloadContent()
        {
            // UI破棄
            uiManager.Dispose();

            base.UnloadContent();
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // This keeps accumulating during fades too, so the input delay can partly pass while
            // fading in.
            sceneUpdateTime += gameTime.ElapsedGameTime;

            if (IsNextDemoJump() && sceneUpdateTime.TotalSeconds >= inputDisableTime)
            {
                // Seconds is the whole-second component, so the prompt shows on even seconds and
                // hides on odd ones (2.5 s shown, 3.1 s hidden).
                uiManager.GetUIPartObject("Press_Any").IsVisible = ((sceneUpdateTime.Seconds % 2) == 0);
            }

            // フェード中は操作できない
            if (!IsFadeEnabled)
            {
                // HandleInput runs before uiManager.Update, so a keyboard/pad confirm in this
                // frame starts FadeOut before touch processing happens.
                HandleInput();
                uiManager.Update(gameTime, GraphicsDevice);
            }

            // Runs even during fades, so save-error handling is never paused by a transition.
            SaveErrorManager.Update();
        }

        private void HandleInput()
        {
            // クリア後デモに来た場合はB/STARTで決定にする
            if (IsNextDemoJump())
            {
                // B or Start acts like pressing Next. ChangeNextScene then picks the ending scene
                // because a demo jump is pending.
                if (sceneUpdateTime.TotalSeconds >= inputDisableTime &&
                    ((InputManager.GetStatus(VirtualButtons.B) == InputState.Push) ||
                    (InputManager.GetStatus(VirtualButtons.Start) == InputState.Push)))
                {
                    OnTouchNext_TurnOn(null, TouchPoint.Push);
                }
                return;
            }

            // The order matches menuIndex (0 Next, 1 Retry, 2 Return). Calling an entry with a
            // Push touch sets menuIndex, refreshes the visuals and plays the select sound.
            var touchTable = new Action<UIPartObject, TouchPoint>[]
            {
                OnTouchNext_TurnOff, OnTouchRetry_TurnOff, OnTouchReturn_TurnOff
            };

            int menuCount = touchTable.Length;

            // 次へボタンが非表示の場合は「次へ」を選択できないようにする
            int startIndex = IsNextHidden() ? 1 : 0;

            // Up and Down are checked separately, so both pressed in one frame apply both moves in
            // turn.
            if (InputManager.GetStatus(VirtualButtons.Up) == InputState.Push)
            {
                // With Next hidden the first selectable item is Retry, so Up from Retry (1) wraps
                // to Return (2) rather than landing on the hidden Next.
                if (IsNextHidden() && menuIndex <= startIndex)
                {
                    // 先頭の選択可能な項目から上に行くと最後の項目へ
                    menuIndex = menuCount - 1;
                }
                else
                {
                    // Adding menuCount-1 and taking the modulo moves up by one with wraparound:
                    // 0→2, 2→1, 1→0. A negative index is treated as 0, and Max keeps the result at
                    // or above startIndex.
                    menuIndex = ((menuIndex < 0) ? 0 : menuIndex + (menuCount - 1)) % menuCount;
                    menuIndex = Math.Max(menuIndex, startIndex);
                }
                // The TurnOff handler assigns the same index again and redraws the focus; the null
                // sender is never read by these handlers.
                touchTable[menuIndex](null, new TouchPoint { State = InputState.Push });
            }

            // 最後の項目から下に行くと最初の選択可能な項目にいくように
            if (InputManager.GetStatus(VirtualButtons.Down) == InputState.Push)
            {
                // Moves down with wraparound: 0→1, 1→2, 2→0. With Next hidden, 2→0 is raised to 1
                // by the Max below, so the list cycles between Retry and Return.
                menuIndex = ((menuIndex < 0) ? 1 : menuIndex + 1) % menuCount;
                menuIndex = Math.Max(menuIndex, startIndex);
                touchTable[menuIndex](null, new TouchPoint { State = InputState.Push });
            }

            if ((InputManager.GetStatus(VirtualButtons.B) == InputState.Push) ||
                (InputManager.GetStatus(VirtualButtons.Start) == InputState.Push))
            {
                // Confirm dispatches to the TurnOn handler for the current focus, which sets
                // nextScene and fades out.
                var touchTableOn = new Action<UIPartObject, TouchPoint>[]
                {
                    OnTouchNext_TurnOn, OnTouchRetry_TurnOn, OnTouchReturn_TurnOn
                };
                touchTableOn[menuIndex](null, new TouchPoint { State = InputState.Push });
            }
        }

        /// <summary>
        /// メニュー選択UI表示更新
        /// </summary>
        /// <param name="focusIndex">0=次へ　1=もう一度　2=セレクトへ</param>
        private void UpdateMenuSelect(int focusIndex)
        {
            // The Next parts are left alone when Next is hidden, so the visibility set in
            // LoadContent stays in force.
            if (!IsNextHidden())
            {
                // Each pair shows exactly one part: the Off part when not focused, the On part
                // when focused.
                uiManager.OnUpdate("Next_TurnOff",
                    (uiPart) =>
                    {
                        uiPart.IsVisible = !(focusIndex == 0);
                    });

                uiManager.OnUpdate("Next_TurnOn",
                    (uiPart) =>
                    {
                        uiPart.IsVisible = (focusIndex == 0);
                    });
            }

            uiManager.OnUpdate("Retry_TurnOff",
                (uiPart) =>
                {
                    uiPart.IsVisible = !(focusIndex == 1);
                });

            uiManager.OnUpdate("Retry_TurnOn",
                (uiPart) =>
                {
                    uiPart.IsVisible = (focusIndex == 1);
                });

            uiManager.OnUpdate("Return_TurnOff",
                (uiPart) =>
                {
                    uiPart.IsVisible = !(focusIndex == 2);
                });

            uiManager.OnUpdate("Return_TurnOn",
                (uiPart) =>
                {
                    uiPart.IsVisible = (focusIndex == 2);
                });
        }

        /// <summary>
        /// 選択アイテムの見た目の更新
        /// </summary>
        private void OnUpdateFocusItem(UIPartObject sender, GameTime gameTime)
        {
            // Maps the sine from -1..1 into 0..1, so Amount pulses about every 1.57 seconds (2π/4)
            // on whichever On part is visible.
            sender.Amount = ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4.0) + 1f) * 0.5f;
        }

        /// <summary>
        /// 次へ
        /// </summary>
        private void OnTouchNext_TurnOff(UIPartObject sender, TouchPoint touch)
        {
            if (touch.State == InputState.Push)
            {
                // A tap on an unfocused button only moves the focus; the now-visible On part needs
                // a second tap to confirm.
                menuIndex = 0;
                UpdateMenuSelect(menuIndex);

                SoundManager.Instance.PlaySE_Select();
            }
        }

        private void OnTouchNext_TurnOn(UIPartObject sender, TouchPoint touch)
        {
            if (touch.State == InputState.Push)
            {
                // ChangeNextScene has to run before FadeOut so that nextScene is set by the time
                // OnFadeOutFinished fires.
                SoundManager.Instance.PlaySE_Enter();
                ChangeNextScene();
                FadeOut();
            }
        }

        /// <summary>
        /// もう一度
        /// </summary>
        private void OnTouchRetry_TurnOff(UIPartObject sender, TouchPoint touch)
        {
            if (touch.State == InputState.Push)
            {
                menuIndex = 1;
                UpdateMenuSelect(menuIndex);

                SoundManager.Instance.PlaySE_Select();
            }
        }
        private void OnTouchRetry_TurnOn(UIPartObject sender, TouchPoint touch)
        {
            if (touch.State == InputState.Push)
            {
                SoundManager.Instance.PlaySE_Enter();
  
                // Without a drop path, the current record is reset with argument 0 and the stage
                // restarts with no path; otherwise the same path is handed to MainScene again.
                if (Game1.WindowsDropPath == null)
                {
                    SaveData.Instance.InitializeCurrentRecord(0);
                    nextScene = new MainScene(Owner, StageNumber, areaNumber, null);
                }
                else {
                    nextScene = new MainScene(Owner, StageNumber, areaNumber, Game1.WindowsDropPath);
                }

                FadeOut();
            }
        }

        /// <summary>
        /// セレクトへ戻る
        /// </summary>
        private void OnTouchReturn_TurnOff(UIPartObject sender, TouchPoint touch)
        {
            if (touch.State == InputState.Push)
            {
                menuIndex = 2;
                UpdateMenuSelect(menuIndex);

                SoundManager.Instance.PlaySE_Select();
            }
        }
        private void OnTouchReturn_TurnOn(UIPartObject sender, TouchPoint touch)
        {
            if (touch.State == InputState.Push)
            {
                SoundManager.Instance.PlaySE_Enter();
                // Goes back to stage selection for the same area this stage was played in.
                nextScene = new StageSelectScene(Owner, areaNumber);
                FadeOut();
            }
        }

        /// <summary>
        /// シーン変更（次へ）
        /// </summary>
        private void ChangeNextScene()
        {
            // The demo-jump case is checked first. It needs the ending or final stage, so it would
            // otherwise fall into the IsNextHidden branch.
            if (IsEndingJump () || IsFinalComicJump())
            {
                // ノーマルエンディングを流す
                var nextStageNumber = StageNumber + 1;
                nextScene = SceneHelper.GetEndingScene(Owner, nextStageNumber);
            }
            else if (IsNextHidden()) // エンディング再生中、または最終ステージ最終面の場合はこっち
            {
                // 次へ遷移できないので、ステージ選択へ
                nextScene = new StageSelectScene(Owner,areaNumber);
            }
            else
            {
                // StageNumber is zero-based, as the "+1" in the header shows. From StageNumber 18
                // the next stage is 19 and always allowed; from 19 the next is 20 and needs
                // IsPurchased.
                int nextStageNumber = StageNumber + 1;

                // 20面以前なら無条件、20面以降は未購入なら購入誘導
                if ((nextStageNumber < 20) || (SaveData.Instance.IsPurchased))
                {
                    // リザルト画面に来たので、このタイミングで次のステージ用に記録のクリアを行う
                    SaveData.Instance.CurrentResult = new SaveData.StageResultData();
                    // CurrentResult is cleared just before building the next stage, so that stage
                    // starts with an empty record.
                    nextScene = SceneHelper.GetStageScene(Owner, nextStageNumber);
                }
                else
                {
                    // 未購入の場合は購入誘導へ
                    nextScene = new BuyNowScene(Owner, new TitleScene(Owner, false));
                }
            }
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // NonPremultiplied blending matches straight-alpha textures; every UI part is drawn
            // inside this one batch.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            uiManager.Draw(gameTime, spriteBatch);

            spriteBatch.End();

            // Drawn after End, outside this batch, so the save-error display appears above the UI.
            SaveErrorManager.Draw(gameTime, spriteBatch);
        }

        private void OnDrawBG(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
        {
            // 背景を一枚絵で表示
            spriteBatch.DrawBG(GetTexture(GetBgAssetPath()), Color.White);
        }

        private void OnDrawClear(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
        {
            var texture = uiManager.TextureAtlas.Texture;
            // Cycles through three frames, one per whole second, e.g. 4 seconds in → "clear1.png".
            var textureArrayName = $"clear{(sceneUpdateTime.Seconds % 3)}.png";
            var subTexture = uiManager.TextureAtlas.GetSubTexture(textureArrayName);
            var sourceRectangle = subTexture.ToRectangle();

            spriteBatch.Draw(texture, sender.GetRectangle(), sourceRectangle, sender.DrawColor);
        }

        private void OnDrawBestRecordHeader(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Shows the one-based stage number padded to two digits, e.g. StageNumber 0 → "Stage
            // 01 Best".
            string text = $"Stage {(StageNumber + 1):00} Best";
            spriteBatch.DrawString(GlobalResource.MPlus28, text, sender, Color.White);
        }

        private void OnDrawBestRecordMagic(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The "00" format pads to two digits; the cap from the constructor keeps the number
            // within the cap's width.
            var text = $"Magic : {displayBestMagic:00}";
            spriteBatch.DrawString(GlobalResource.MPlus28, text, sender, Color.White);
        }

        private void OnDrawBestRecordMiss(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
        {
            var text = $"Miss : {displayBestMiss:00}";
            spriteBatch.DrawString(GlobalResource.MPlus28, text, sender, Color.White);
        }

        private void OnDrawResultHeader(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Either the new-record sprite or plain "Result" text is drawn in this slot, never
            // both.
            if (IsNewRecord())
            {
                // new recordの描画
                var texture = uiManager.TextureAtlas.Texture;
                var subTexture = uiManager.TextureAtlas.GetSubTexture("new_record.png");
                var sourceRectangle = subTexture.ToRectangle();
                var destRectangle = sender.GetRectangle();
                // Centers the sprite in the part rectangle. A 200x40 rect at (100,50) with a
                // 120x30 sprite gives (100+100-60, 50+20-15) = (140,55).
                var position = new Vector2(destRectangle.X, destRectangle.Y) +
                               new Vector2(destRectangle.Width, destRectangle.Height) * 0.5f -
                               new Vector2(sourceRectangle.Width, sourceRectangle.Height) * 0.5f;

                spriteBatch.Draw(texture, position, sourceRectangle, sender.DrawColor);
            }
            else
            {
                spriteBatch.DrawString(GlobalResource.MPlus28, "Result", sender, Color.White);
            }
        }

        private void OnDrawResultMagic(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
        {
            var text = $"Magic : {displayCurrentMagic:00}";
            spriteBatch.DrawString(GlobalResource.MPlus28, text, sender, Color.White);
        }

        private void OnDrawResultMiss(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
        {
            var text = $"Miss : {displayCurrentMiss:00}";
            spriteBatch.DrawString(GlobalResource.MPlus28, text, sender, Color.White);
        }

        /// <summary>
        /// フェードアウト完了時に次のシーンへ
        /// </summary>
        public override void OnFadeOutFinished()
        {
            // nextScene is assigned by the TurnOn handlers just before each FadeOut call.
            Owner.ChangeScene(nextScene);
        }

        // 現在表示しているステージがエンディングを読んでいる場合はTrue
        private bool IsEndingStage()
        {
            // Only stage index 49 counts as the ending stage.
            return StageNumber == 49;
        }
        
        // 現在表示しているステージが最終ステージの場合はTrue
        private bool IsFinalStage()
        {
            // True for the last index of StageAssets or any index past it.
            return StageNumber >= AppData.Instance.StageAssets.Count - 1;
        }

        // エンディング未読の状態で最終面にいるとき
        private bool IsEndingJump()
        {
            // True only while the ending comic is still unviewed, so replaying the ending stage
            // later gives the normal menu.
            return (IsEndingStage() && (SaveData.Instance.GetComicViewList(ComicDataObject.ComicEndingName) == false));
        }

        // 最終コミック未読の状態で最終ステージにいるとき
        private bool IsFinalComicJump()
        {
            // Like IsEndingJump, but for the final stage and the final-area comic.
            return (IsFinalStage() && (SaveData.Instance.GetComicViewList(ComicDataObject.ComicFinalAreaName) == false));
        }
        
        // 「次へ」ボタンを非表示にするべきかどうか
        // エンディング、最終話で使用
        private bool IsNextHidden()
        {
            // This depends only on the stage, not on viewed comics, so Next stays hidden on these
            // stages even after the comics are seen.
            return (IsEndingStage() || IsFinalStage());
        }

        // 「次へ」デモへのジャンプをするか
        private bool IsNextDemoJump()
        {
            // Each jump condition needs the ending or final stage, so a demo jump also means
            // IsNextHidden is true.
            return (IsEndingJump() || IsFinalComicJump());
        }

        /// <summary>
        /// UIの定義を指定する識別子を取得
        /// </summary>
        private string GetUIGroup()
        {
            return "StageClear";
        }

        /// <summary>
        /// 背景資源のパスを取得
        /// </summary>
        private string GetBgAssetPath()
        {
            return "Content/Graphic/UI/result_bg.dds";
        }

        /// <summary>
        /// 現在の記録がベストを超えているかどうか
        /// </summary>
        private bool IsNewRecord()
        {
            // Lower counts are better, and either one improving is enough. With best Magic 10 and
            // current Magic 8, the banner shows even if Miss got worse.
            return (displayCurrentMagic < displayBestMagic) || (displayCurrentMiss < displayBestMiss);
        }
    }
}
