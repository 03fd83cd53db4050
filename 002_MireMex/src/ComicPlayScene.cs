/*
 * Plays one comic of ComicSetting.xml: the panels in order over the screen, each for its
 * DisplaySecond or until B, Start or a touch moves on, with the sound of its effect as it appears
 * and the comic's BGM under them. The comic is recorded as viewed, and after the last panel the
 * scene it was handed takes over.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
	public class ComicPlayScene : SceneBase
	{
		private string comicName;
		private SceneBase nextScene;
		private ComicDataGroup comicData;
		private int panelIndex;
		private float panelSecond;

		public ComicPlayScene(SceneManager owner, string comicName, SceneBase nextScene)
			: base(owner)
		{
			this.comicName = comicName;
			this.nextScene = nextScene;
		}

		public override void Initialize(GameTime gameTime)
		{
			FadeIn();
			base.Initialize(gameTime);
		}

		public override void LoadContent()
		{
			this.comicData = ComicDataObject.Template.First(x => x.Name == this.comicName);
			foreach (var panelName in this.comicData.Parts.Select(x => x.PanelName).Distinct())
			{
				AddTexture(panelName);
			}

			SaveData.Instance.AddComicViewList(this.comicName);
			SoundManager.Instance.PlayBGM(this.comicData.BGM);

			this.panelIndex = 0;
			this.panelSecond = 0;
			PlayPanelEffect();
		}

		public override void Update(GameTime gameTime)
		{
			if (this.IsFadeEnabled)
			{
				return;
			}

			this.panelSecond += (float)gameTime.ElapsedGameTime.TotalSeconds;

			if (this.panelSecond >= this.comicData.Parts[this.panelIndex].DisplaySecond ||
				InputManager.GetStatus(VirtualButtons.B) == InputState.Push ||
				InputManager.GetStatus(VirtualButtons.Start) == InputState.Push ||
				InputManager.GetTouches().Any(x => x.State == InputState.Push))
			{
				NextPanel();
			}
		}

		private void NextPanel()
		{
			if (this.panelIndex < this.comicData.Parts.Count - 1)
			{
				this.panelIndex++;
				this.panelSecond = 0;
				PlayPanelEffect();
			}
			else
			{
				FadeOut();
			}
		}

		private void PlayPanelEffect()
		{
			switch (this.comicData.Parts[this.panelIndex].EffectName)
			{
				case ComicEffectType.Mirror:
					SoundManager.Instance.PlaySE(SeName.magic01);
					break;
				case ComicEffectType.WarpIn:
				case ComicEffectType.WarpOut:
					SoundManager.Instance.PlaySE(SeName.warp);
					break;
				case ComicEffectType.Switch:
					SoundManager.Instance.PlaySE(SeName.switch_push);
					break;
				case ComicEffectType.LifePanel:
					SoundManager.Instance.PlaySE(SeName.glass_hibi);
					break;
			}
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			var texture = GetTexture(this.comicData.Parts[this.panelIndex].PanelName);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			spriteBatch.Draw(texture, this.GraphicsDevice.Viewport.Bounds, Color.White);
			spriteBatch.End();
		}

		public override void OnFadeOutFinished()
		{
			this.Owner.ChangeScene(this.nextScene);
		}
	}
}
