/*
 * DialogMessage gives each dialog message a fixed integer id, from AutoSaveWarning at 0 to
 * HideAreaAppearance at 10, and AutoSaveWarningScene shows the id 0 dialog as a whole screen. The
 * scene fades in on Initialize, checks input on every Update and draws only that dialog. A push of
 * B or Start plays the enter sound, stores a new TitleScene and starts a fade-out. When the
 * fade-out finishes, the stored scene is handed to the owner's ChangeScene.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
    // ダイアログに出すメッセージは
    // index順で設定すること
	public class DialogMessage
	{
        public const int AutoSaveWarning                = 0;

        public const int AutoLoadFailed                 = 1;

        public const int SaveInitializeCancel           = 2;

        public const int SaveInitializedComplete        = 3;

        public const int SaveInitializeFailed           = 4;

        public const int SaveFailed                     = 5;

        public const int ProductBuyCheck                = 6;

        public const int BuyFailed                      = 7;

        public const int BuyComplete                    = 8;

        public const int GalleryNotice                  = 9;

        public const int HideAreaAppearance             = 10;

        public DialogMessage()
		{
		}
	}

    public class AutoSaveWarningScene : SceneBase
    {
        int updateCount;
        /// <summary>
        /// Null until a confirm push. OnFadeOutFinished passes it on, so the fade-out must start
        /// only after it is set, as OnNextSceneCheck does.
        /// </summary>
        SceneBase nextScene;

        public AutoSaveWarningScene(SceneManager owner): base(owner){}

        public override void Initialize(GameTime gameTime)
        {
            FadeIn();

			base.Initialize(gameTime);
        }
        public override void LoadContent()
        {
			base.LoadContent();
        }

        public override void UnloadContent()
        {
			base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            OnNextSceneCheck();
        }

        /// <summary>
        /// 次のシーンに行けるかどうか判定
        /// </summary>
        private void OnNextSceneCheck()
        {
            // 決定ボタンが押されたかどうかを確認
            if (InputManager.GetStatus(VirtualButtons.B) == InputState.Push ||
                InputManager.GetStatus(VirtualButtons.Start) == InputState.Push)
            {
                SoundManager.Instance.PlaySE_Enter();
                nextScene = new TitleScene(Owner, false);
                FadeOut();
            }
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Only the dialog is drawn; this scene loads and draws no background of its own.
            SceneHelper.DialogDraw(gameTime, spriteBatch, DialogMessage.AutoSaveWarning);
        }

        public override void OnFadeOutFinished()
        {
			Owner.ChangeScene(nextScene);
        }
    
    }
}
