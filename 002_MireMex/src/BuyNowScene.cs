/*
 * Shows a full-screen background and UI layout, waits for a confirm press, then fades out into the
 * scene the caller supplied. LoadContent registers the background texture and a draw callback with
 * the UI manager. Update holds back input for a fixed delay. The fade-out completion handler
 * performs the scene switch.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
	public class BuyNowScene : SceneBase
	{
		private UIManager uiManager;
		private SceneBase nextScene;
		private TimeSpan sceneUpdateTime;

		/// <summary>
		/// Seconds before input is accepted. The timer grows from the first Update, even while a
		/// fade is running, so the fade-in time counts toward this delay.
		/// </summary>
		private const double inputDisableTime = 2.0;


		public BuyNowScene(SceneManager owner, SceneBase nextScene)
			: base(owner)
		{
			this.nextScene = nextScene;
		}

		public override void  Initialize(GameTime gameTime)
		{
 			FadeIn();

			base.Initialize(gameTime);
		}
	
		public override void LoadContent()
		{
			// 背景
			AddTexture(GetBgAssetPath());

			// UIの初期化
			uiManager = UIManager.InitializeUI("BuyNow", base.Content, GraphicsDevice);

			// Background
			uiManager.AddDrawEvent("BG", OnDrawBG);
		}

		public override void UnloadContent()
		{
			uiManager.Dispose();

			base.UnloadContent();
		}
	
		public override void Update(GameTime gameTime)
		{
			// フレーム時間加算
			sceneUpdateTime += gameTime.ElapsedGameTime;

			// フェードを使わないか？
			if (IsFadeEnabled == false)
			{
				if (sceneUpdateTime.TotalSeconds >= inputDisableTime)
				{
					// Seconds % 2 == 0 shows the prompt during even whole seconds: visible from
					// 2.0 to 2.99 s, hidden from 3.0 to 3.99 s, so it blinks once per second.
					HandleInput();

					// 入力待機メッセージの点滅を制御
					uiManager.GetUIPartObject("Press_Any").IsVisible = sceneUpdateTime.Seconds % 2 == 0;
				}

				// UIを更新
				uiManager.Update(gameTime, GraphicsDevice);
			}			
		}

		private void HandleInput()
		{
			if (InputManager.GetStatus(VirtualButtons.B) == InputState.Push ||
				InputManager.GetStatus(VirtualButtons.Start) == InputState.Push)
			{
				// 決定音を鳴らす
				SoundManager.Instance.PlaySE(SeName.touch_choice);

				// 次のシーンへ
				FadeOut();
			}
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			// 背景なのでSamplerState不要
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

			// UI描画
			uiManager.Draw(gameTime, spriteBatch);

			spriteBatch.End();			
		}

		private void OnDrawBG(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			spriteBatch.DrawBG(GetTexture(GetBgAssetPath()), Color.White);
		}

		public override void OnFadeOutFinished()
		{
			// Reached after the FadeOut started by HandleInput completes, and replaces this scene
			// with the one given to the constructor.
			Owner.ChangeScene(nextScene);
		}

		private string GetBgAssetPath()
		{
			return "Content/Graphic/UI/buynow_bg.dds";
		}
	}
}
