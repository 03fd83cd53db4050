/*
 * Lists the comics of ComicSetting.xml and then the ending over an area background. Those the
 * player has viewed show their names and can be played again; the others show as locked. A comic
 * plays through ComicPlayScene and the ending through EndingScene, each handing on a new gallery.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
	public class GalleryModeScene : SceneBase
	{
		private const string BGAssetPath = "Content/Graphic/UI/area_01_bg.dds";
		private const string LockedName = "? ? ?";

		private List<string> comicNames;
		private int selectIndex;
		/// <summary>
		/// Set just before FadeOut, by OnEnter or by the A branch, and read once the fade-out ends,
		/// when OnFadeOutFinished hands it to the owner.
		/// </summary>
		private SceneBase nextScene;

		public GalleryModeScene(SceneManager owner)
			: base(owner)
		{
		}

		public override void Initialize(GameTime gameTime)
		{
			FadeIn();
			base.Initialize(gameTime);
		}

		public override void LoadContent()
		{
			AddTexture(BGAssetPath);

			this.comicNames = ComicDataObject.Template.Select(x => x.Name).ToList();
			// The ending is appended after the comics, so it is always the last row and the Up and
			// Down wrap includes it.
			this.comicNames.Add(ComicDataObject.ComicEndingName);
			this.selectIndex = 0;

			SoundManager.Instance.PlayBGM(BgmName.Title);
		}

		public override void Update(GameTime gameTime)
		{
			// Input waits while IsFadeEnabled holds, so presses during a fade change neither the
			// selection nor nextScene.
			if (this.IsFadeEnabled)
			{
				return;
			}

			if (InputManager.GetStatus(VirtualButtons.Up) == InputState.Push)
			{
				// Adding Count - 1 instead of subtracting 1 keeps the operand non-negative: with 5
				// rows, index 0 becomes (0 + 4) % 5 = 4, the last row.
				this.selectIndex = (this.selectIndex + this.comicNames.Count - 1) % this.comicNames.Count;
				SoundManager.Instance.PlaySE_Select();
			}
			else if (InputManager.GetStatus(VirtualButtons.Down) == InputState.Push)
			{
				// From the last row, adding 1 and taking the remainder wraps back to row 0.
				this.selectIndex = (this.selectIndex + 1) % this.comicNames.Count;
				SoundManager.Instance.PlaySE_Select();
			}
			else if (InputManager.GetStatus(VirtualButtons.B) == InputState.Push ||
				InputManager.GetStatus(VirtualButtons.Start) == InputState.Push)
			{
				OnEnter();
			}
			else if (InputManager.GetStatus(VirtualButtons.A) == InputState.Push)
			{
				SoundManager.Instance.PlaySE_Cancel();
				this.nextScene = new TitleScene(this.Owner, false);
				FadeOut();
			}
		}

		private void OnEnter()
		{
			var name = this.comicNames[this.selectIndex];
			// A row not yet viewed does nothing: no sound, no fade, and the gallery stays on
			// screen.
			if (!SaveData.Instance.GetComicViewList(name))
			{
				return;
			}

			SoundManager.Instance.PlaySE_Enter();
			if (name == ComicDataObject.ComicEndingName)
			{
				// Both branches hand on a new gallery rather than this one, so the player returns
				// to a freshly built scene.
				this.nextScene = new EndingScene(this.Owner, new GalleryModeScene(this.Owner));
			}
			else
			{
				this.nextScene = new ComicPlayScene(this.Owner, name, new GalleryModeScene(this.Owner));
			}
			FadeOut();
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			spriteBatch.DrawBG(GetTexture(BGAssetPath), Color.White);

			// Rows start at (320, 60) and step 48 pixels down, so the third row (i = 2) is drawn
			// at y 156.
			var position = new Vector2(320, 60);
			for (int i = 0; i < this.comicNames.Count; i++)
			{
				var viewed = SaveData.Instance.GetComicViewList(this.comicNames[i]);
				var text = viewed ? this.comicNames[i] : LockedName;
				var color = (i == this.selectIndex) ? Color.White : Color.Gray;
				spriteBatch.DrawString(GlobalResource.MPlus28, text, position, color);
				position.Y += 48;
			}
			spriteBatch.End();
		}

		public override void OnFadeOutFinished()
		{
			this.Owner.ChangeScene(this.nextScene);
		}
	}
}
