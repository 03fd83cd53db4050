/*
 * Runs start-up. After the fade-in ends, Update initializes app data, UI layout, comic data,
 * sound, shared resources and save data in turn, then picks AutoSaveWarningScene and fades out. If
 * any step throws, the scene enters an error state held in four flags, at most one of which is set
 * at a time. From then on, Update only routes input, and Draw adds the matching dialog over the
 * background. From the load-failed dialog, B resets the save data and shows success or failure,
 * and A cancels. After a success, a later B press moves on to AutoSaveWarningScene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
    /// <summary>
    /// ブートシーンクラス
    /// </summary>
    public class BootScene : SceneBase
    {
        SceneBase nextScene;
        private bool autoLoadFailed;

        private bool saveInitializeCancel;
        private bool saveInitializeComplete;
        private bool saveInitializeFailed;

        /// <summary>
        /// Frames the reset-success dialog has been shown, counted up to 121; a B press is accepted
        /// only once the count exceeds 120.
        /// </summary>
        short initializeCount;

        /// <summary>
        /// 新しいインスタンスを生成します
        /// </summary>
        /// <param name="owner">Bootシーンの管理クラス</param>
        public BootScene(SceneManager owner)
            : base(owner)
        {
            this.autoLoadFailed = false;

            this.saveInitializeCancel = false;
            this.saveInitializeComplete = false;
            this.saveInitializeFailed = false;

            initializeCount = 0;
        }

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
            // Only the background is loaded here; all other start-up data is read in Update.
            AddTexture(GetBgAssetPath());
        }

        /// <summary>
        /// シーンコンテンツを解放します
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// シーンの内容を更新します
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        public override void Update(GameTime gameTime)
        {
            if (IsFadeEnabled)
            {
                // フェードが有効なら
                return;
            }
            else if (this.autoLoadFailed || this.saveInitializeCancel || this.saveInitializeComplete || this.saveInitializeFailed)
            {
                // エラー処理中は処理を飛ばす
                HandleInput();
                return;
            }

            // 初期化処理開始
            try
            {
                // These steps run in this order inside one try. An exception from any of them
                // skips the rest, the scene choice and the fade-out, and sets autoLoadFailed so
                // that later Updates only handle input.
                AppData.Initialize(AppData.FileName);
                UIManager.Initialize(UIManager.FileName);
                ComicDataObject.Initialize(ComicDataObject.FileName);


                SoundManager.Instance.Initialize();
                SoundManager.Instance.InitializeSE(SeName.AllNames);

                // ゲームで扱う各リソースの初期化
                GlobalResource.Initialize(GraphicsDevice);

                // セーブデータを初期化
                SaveData.Initialize(SaveData.FileName);

                // オートセーブ警告シーンへ
                nextScene = new AutoSaveWarningScene(Owner);

                // Once this fade-out finishes, OnFadeOutFinished hands nextScene to
                // Owner.ChangeScene.
                FadeOut();
            }
            catch (Exception)
            {
                // オートロード失敗
                this.autoLoadFailed = true;
            }
        }

        /// <summary>
        /// キー入力
        /// </summary>
        private void HandleInput()
        {
            // Load-failed input runs first, so a successful reset sets the completion flag and
            // starts the completion count in the same frame.
            AutoLoadFailedInput();
            SaveInitializeCompleteInput();
        }

        // オートロード失敗
        private void AutoLoadFailedInput()
        {
            // 決定ボタンが押されたかどうかを確認
            if (this.autoLoadFailed && InputManager.GetStatus(VirtualButtons.B) == InputState.Push)
            {
                SoundManager.Instance.PlaySE_Enter();
                // Clearing the flag before the A check below makes that check fail this frame, so
                // one frame can't both reset and cancel.
                this.autoLoadFailed = false;

                // The returned bool decides which dialog replaces the load-failed one. Either way
                // a flag stays set, so Update keeps skipping initialization.
                bool checkResult = SaveData.DataInitialize(SaveData.FileName);

                if (checkResult)
                {
                    // 成功なら初期化完了処理へ シーンを飛ばさない
                    this.saveInitializeComplete = true;
                }
                else
                {
                    // 失敗なら初期化失敗処理へ
                    this.saveInitializeFailed = true;
                }
            }

            // キャンセルボタンが押されたかどうかを確認
            if (this.autoLoadFailed && InputManager.GetStatus(VirtualButtons.A) == InputState.Push)
            {
                // キャンセルなら初期化キャンセル処理へ シーンを飛ばさない
                SoundManager.Instance.PlaySE_Cancel();
                this.autoLoadFailed = false;
                this.saveInitializeCancel = true;
            }
        }

        // セーブデータ初期化完了処理
        private void SaveInitializeCompleteInput()
        {
            // 決定ボタンが押されたかどうかを確認
            if (this.saveInitializeComplete && initializeCount > 120 && InputManager.GetStatus(VirtualButtons.B) == InputState.Push)
            {
                SoundManager.Instance.PlaySE_Enter();
                this.saveInitializeComplete = false;
                nextScene = new AutoSaveWarningScene(Owner);
                FadeOut();
            }

            // The B check runs before this increment, so the reset frame is call 1 and takes the
            // count from 0 to 1. Call 121 takes it from 120 to 121, and it then stops. B is first
            // accepted on call 122, which is 121 frames after the reset.
            if (this.saveInitializeComplete && this.initializeCount <= 120)
            {
                // メッセージの押し間違いを防ぐ為、最低2秒間猶予を与える。
                this.initializeCount++;
            }
        }

        /// <summary>
        /// シーンの背景を描画します
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        /// <param name="spriteBatch">描画用バッチ</param>
        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // 背景描画
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.DrawBG(GetTexture(GetBgAssetPath()), Color.White);
            spriteBatch.End();

            // Dialogs are drawn after the background. Since at most one flag is set, at most one
            // of these calls draws anything.
            OnDrawAutoLoadFailed(gameTime, spriteBatch);
            OnDrawSaveInitializeCancel(gameTime, spriteBatch);
            OnDrawSaveInitializeComplete(gameTime, spriteBatch);
            OnDrawSaveInitializeFailed(gameTime, spriteBatch);
        }

        public void OnDrawAutoLoadFailed(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!this.autoLoadFailed)
            {
                return;
            }
            SceneHelper.OnDrawSaveDataLoadFailedDialog(gameTime, spriteBatch);
        }

        public void OnDrawSaveInitializeCancel(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!this.saveInitializeCancel)
            {
                return;
            }
            SceneHelper.OnDrawSaveInitializeCancelDialog(gameTime, spriteBatch);
        }

        public void OnDrawSaveInitializeComplete(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!this.saveInitializeComplete)
            {
                return;
            }
            SceneHelper.OnDrawSaveInitializeCompleteDialog(gameTime, spriteBatch);
        }

        public void OnDrawSaveInitializeFailed(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!this.saveInitializeFailed)
            {
                return;
            }
            SceneHelper.OnDrawSaveInitializeFailedDialog(gameTime, spriteBatch);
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
            // LoadContent and Draw both use this path, so the texture added there is the one
            // fetched here.
            return "Content/Graphic/UI/boot_bg.dds";
        }
    }
}
