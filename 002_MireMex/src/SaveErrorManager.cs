/*
 * Keeps four static flags for save-error dialogs; any caller can set them, and they persist across
 * frames and scenes. Update handles input for the flags, and Draw shows a dialog for each set
 * flag. With the save-failed dialog up, B clears it and resets the save data, then sets the
 * complete or failed flag from the result, while A sets the cancel flag. B also clears the
 * complete flag.
 */
using Platinum;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MireMex
{
    public class SaveErrorManager
    {
        public static bool SaveFailed { get; set; }

        public static bool SaveInitializeComplete { get; set; }

        public static bool SaveInitializeCancel { get; set; }

        public static bool SaveInitializeFailed { get; set; }

        public static void Update()
        {
            // The complete check runs first. So the B press that resets data and sets
            // SaveInitializeComplete in OnUpdateSaveFailed can't also close that dialog; a later
            // press is needed.
            OnUpdateSaveInitializeComplete();
            OnUpdateSaveFailed();
        }

        public static void OnUpdateSaveFailed()
        {
            // 決定ボタンが押されたかどうかを確認
            if (SaveFailed && InputManager.GetStatus(VirtualButtons.B) == InputState.Push)
            {
                SoundManager.Instance.PlaySE_Enter();
                // Cleared before the A check below, so one frame can't both reset and cancel.
                SaveFailed = false;

                // セーブデータを初期化
                bool checkResult = SaveData.DataInitialize(SaveData.FileName);

                if (checkResult)
                {
                    // 処理成功なら
                    SaveInitializeComplete = true;
                }
                else
                {
                    // 処理失敗なら
                    SaveInitializeFailed = true;
                }
            }

            // キャンセルボタンが押されたかどうかを確認
            if (SaveFailed && InputManager.GetStatus(VirtualButtons.A) == InputState.Push)
            {
                // A leaves SaveFailed set, so its dialog is still drawn together with the cancel
                // dialog.
                SoundManager.Instance.PlaySE_Cancel();
                SaveInitializeCancel = true;
            }
        }

        public static void OnUpdateSaveInitializeComplete()
        {
            // 決定ボタンが押されたかどうかを確認
            if (SaveInitializeComplete && InputManager.GetStatus(VirtualButtons.B) == InputState.Push)
            {
                SoundManager.Instance.PlaySE_Enter();
                SaveInitializeComplete = false;
            }
        }

        public static void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Later calls draw over earlier ones, so when several flags are set, the
            // failed-initialize dialog ends up on top.
            OnDrawSaveFailedDialog(gameTime, spriteBatch);
            OnDrawSaveInitializeCompleteDialog(gameTime, spriteBatch);
            OnDrawSaveInitializeCancelDialog(gameTime, spriteBatch);
            OnDrawSaveInitializeFailedDialog(gameTime, spriteBatch);
        }

        /// <summary>
        /// セーブ失敗したら表示
        /// </summary>
        public static void OnDrawSaveFailedDialog(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!SaveFailed)
            {
                return;
            }
            SceneHelper.OnDrawSaveFailedDialog(gameTime, spriteBatch);
        }

        public static void OnDrawSaveInitializeCompleteDialog(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!SaveInitializeComplete)
            {
                return;
            }
            SceneHelper.OnDrawSaveInitializeCompleteDialog(gameTime, spriteBatch);
        }

        public static void OnDrawSaveInitializeCancelDialog(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!SaveInitializeCancel)
            {
                return;
            }
            SceneHelper.OnDrawSaveInitializeCancelDialog(gameTime, spriteBatch);
        }

        public static void OnDrawSaveInitializeFailedDialog(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (!SaveInitializeFailed)
            {
                return;
            }
            SceneHelper.OnDrawSaveInitializeFailedDialog(gameTime, spriteBatch);
        }
    }
}
