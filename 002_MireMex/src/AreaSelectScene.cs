/*
 * Runs the area selection screen: LoadContent registers draw, update and touch callbacks with a
 * UIManager by part name, records each info-window part's offset from the window frame, and works
 * out per-area no-miss flags from save data. Pad input in Update and the touch callbacks both go
 * through OnChangeArea, which shows the page holding the selected area, moves the info window over
 * that panel and refreshes the magic and miss totals. Confirm or cancel stores the next scene and
 * starts a fade out, and OnFadeOutFinished switches to it. While the hidden-area dialog flag is
 * set, only the dialog's confirm is handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
	public class AreaSelectScene : SceneBase
	{
		UIManager uiManager;

		/// <summary>
		/// Area panels grouped by page: page 0 holds panels 1 to 5 and page 1 holds panel 6;
		/// UpdatePage indexes it by selectAreaNumber / 5.
		/// </summary>
		UIPartObject[][] pageUIParts;

		UIPartObject[] windowUIParts;

		/// <summary>
		/// Each window part's position relative to the AreaInfoWindow frame, keyed by part name and
		/// captured once at load, so the whole window can be moved as a group.
		/// </summary>
		Dictionary<string, Vector2> windowUIPartsOffset;

		TextureAtlas areaImages;

		BMFont font;

		Texture2D dot;

		/// <summary>
		/// Zero-based index of the selected area; area n covers stage indices n*10 through n*10+9.
		/// </summary>
		int selectAreaNumber;

		int areaMagicValue;

		int areaMissValue;

		/// <summary>
		/// Frames left during which input is ignored after the hidden-area dialog is dismissed; it
		/// is set to 30 there and counted down once per Update.
		/// </summary>
		short hiddenInputCheck;

		/// <summary>
		/// True at index i when the summed miss count of area i's ten stages is zero.
		/// </summary>
		bool[] areaNoMissStatus;

		/// <summary>
		/// Set when at least five of the six areas have no misses; it lifts the five-area cap in
		/// GetAreaIndexMax.
		/// </summary>
		bool areaSpecial;

		SceneBase nextScene;

		public AreaSelectScene(SceneManager owner, int selectAreaNumber = 0)
			: base(owner)
		{
			this.selectAreaNumber = selectAreaNumber;
			this.hiddenInputCheck = 0;

		}

		public override void Initialize(GameTime gameTime)
		{
			FadeIn();
			base.Initialize(gameTime);
		}

		public override void LoadContent()
		{
			// BackGroud
			for (int i = 0; i < 6; ++i)
			{
				// Backgrounds for all six areas are preloaded; OnDrawBG later looks one up by the
				// same name pattern, e.g. index 0 gives area_01_bg.dds.
				string BGFilename = string.Format("Content/Graphic/UI/area_{0:00}_bg.dds", i + 1);
				this.AddTexture(BGFilename);
			}

			this.areaImages = TextureAtlas.Load("Content/Graphic/UI/area_images.xml", this.GraphicsDevice);

			this.dot = new Texture2D(this.GraphicsDevice, 1, 1);
			this.dot.SetData(new Color[] { Color.White });
			this.font = GlobalResource.MPlus28;

			this.uiManager = UIManager.InitializeUI("AreaSelect", this.Content, this.Owner.GraphicsDeviceManager.GraphicsDevice);
			this.uiManager.AddDrawEvent("BG", this.OnDrawBG);

			// AreaPanel
			for (int i = 0; i < 6; ++i)
			{
				string drawKey = string.Format("AreaSelect{0}", i + 1);
				this.uiManager.AddDrawEvent(drawKey, this.OnDrawAreaPanel);
			}

			this.uiManager.AddDrawEvent("BG", this.OnDrawBG);

			// Window
			this.uiManager.AddDrawEvent("WindowHeader", this.OnDrawWindowHeader, this.OnDrawAreaStar);
			this.uiManager.AddDrawEvent("MagicHeader", this.OnDrawMagicHeader);
			this.uiManager.AddDrawEvent("MagicSplit", this.OnDrawSplit);
			this.uiManager.AddDrawEvent("MagicValue", this.OnDrawMagicValue);
			this.uiManager.AddDrawEvent("MissHeader", this.OnDrawMissHeader);
			this.uiManager.AddDrawEvent("MissSplit", this.OnDrawSplit);
			this.uiManager.AddDrawEvent("MissValue", this.OnDrawMissValue);

			// Button as Arrow
			this.uiManager.AddUpdateEvent("Left", this.OnUpdateArrow);
			this.uiManager.AddUpdateEvent("Right", this.OnUpdateArrow);
			this.uiManager.AddTouchEvent("Left", this.OnTouchPrevPage);
			this.uiManager.AddTouchEvent("Right", this.OnTouchNextPage);

			this.pageUIParts = new UIPartObject[][]
			{
				new UIPartObject[] 
				{ 
					this.uiManager.GetUIPartObject("AreaSelect1"),
					this.uiManager.GetUIPartObject("AreaSelect2"),
					this.uiManager.GetUIPartObject("AreaSelect3"),
					this.uiManager.GetUIPartObject("AreaSelect4"),
					this.uiManager.GetUIPartObject("AreaSelect5")
				},
				new UIPartObject[]
				{
					this.uiManager.GetUIPartObject("AreaSelect6")
				}
			};

			this.windowUIParts = new UIPartObject[]
			{
				this.uiManager.GetUIPartObject("AreaInfoWindow"),
				this.uiManager.GetUIPartObject("WindowHeader"),
				this.uiManager.GetUIPartObject("MagicHeader"),
				this.uiManager.GetUIPartObject("MagicSplit"),
				this.uiManager.GetUIPartObject("MagicValue"),
				this.uiManager.GetUIPartObject("MissHeader"),
				this.uiManager.GetUIPartObject("MissSplit"),
				this.uiManager.GetUIPartObject("MissValue"),
			};

			// Offsets are measured from the frame's stored Rectangle, so the frame itself gets
			// (0,0); e.g. a part at (420,310) with the frame at (400,300) gets (20,10).
			var baseRect = this.windowUIParts[0].UIPart.Rectangle;
			this.windowUIPartsOffset = new Dictionary<string, Vector2>();
			foreach (var uiPart in this.windowUIParts)
			{
				var rectangle = uiPart.GetRectangle();
				var offset = new Vector2(rectangle.X - baseRect.X, rectangle.Y - baseRect.Y);

				// Dictionary.Add throws if two window parts share a name.
				this.windowUIPartsOffset.Add(uiPart.UIPart.Name, offset);
			}

			this.areaNoMissStatus = new bool[6];
			for (int i = 0; i < 6; ++i)
			{
				// Area i spans ten stages, e.g. i = 2 covers stages 20 through 29.
				int areaStart = i * 10;
				int areaEnd = areaStart + 10 - 1;
				int missTotal = SaveData.Instance.GetAreaMissTotal(areaStart, areaEnd);

				this.areaNoMissStatus[i] = missTotal == 0;
			}
			this.areaSpecial = this.areaNoMissStatus.Count(x => x) >= 5;

			// AreaPanel
			for (int i = 0; i < this.GetAreaIndexMax(); ++i)
			{
				// Only panels below GetAreaIndexMax get a touch handler, and GetAreaIndexMax reads
				// areaSpecial, so that flag must be set before this loop.
				string touchKey = string.Format("AreaSelect{0}", i + 1);
				this.uiManager.AddTouchEvent(touchKey, this.OnTouchArea);
			}

			this.uiManager.GetUIPartObject("Trial").IsVisible = !SaveData.Instance.IsPurchased;

			// UpdatePage and UpdateAreaInfoWindow need pageUIParts, windowUIPartsOffset and
			// areaSpecial already built.
			this.UpdatePage();
			this.UpdateAreaInfoWindow();

			SoundManager.Instance.PlayBGM(BgmName.Title);
		}

		public override void UnloadContent()
		{
			this.areaImages.Dispose();
			this.uiManager.Dispose();
			this.dot.Dispose();

			base.UnloadContent();
		}

		public override void Update(GameTime gameTime)
		{
			SpriteManager.Update(gameTime);

			if (!this.IsFadeEnabled)
			{
				// While the hidden-area dialog is up, the UI and normal input are skipped and only
				// the dialog's confirm is polled.
				if (SaveData.Instance.IsHiddenAreaDialog)
				{
					this.OnUpdateHiddenDialog();

					return;
				}

				// After the dialog closes, this countdown keeps the same button from acting on the
				// area screen right away.
				if (this.hiddenInputCheck > 0)
				{
					this.hiddenInputCheck--;

					return;
				}

				this.uiManager.Update(gameTime, this.GraphicsDevice);

				this.HandleInput();
			}
		}

		void HandleInput()
		{
			if (InputManager.GetRepeatStatus(VirtualButtons.Left))
			{
				// Left and right move one area at a time and clamp to 0 and GetAreaIndexMax() - 1
				// instead of wrapping.
				this.OnChangeArea(Math.Max(this.selectAreaNumber - 1, 0));
			}
			if (InputManager.GetRepeatStatus(VirtualButtons.Right))
			{
				this.OnChangeArea(Math.Min(this.selectAreaNumber + 1, GetAreaIndexMax() - 1));
			}

			// B or Start enters the selected area; A goes back to the title.
			if (InputManager.GetStatus(VirtualButtons.B) == InputState.Press ||
				InputManager.GetStatus(VirtualButtons.Start) == InputState.Push)
			{
				this.OnStartEnter();
			}

			if (InputManager.GetStatus(VirtualButtons.A) == InputState.Press)
			{
				this.OnGameTitle();
			}
		}

		void OnTouchArea(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				// The panel's index is parsed from its part name, e.g. AreaSelect3 gives 2;
				// tapping the selected panel enters it, tapping another only selects it.
				int nextIndex = int.Parse(sender.UIPart.Name.Substring("AreaSelect".Length)) - 1;
				if (this.selectAreaNumber != nextIndex)
				{
					this.OnChangeArea(nextIndex);
				}
				else
				{
					this.OnStartEnter();
				}
			}
		}

		void OnTouchPrevPage(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				// The arrow's Amount jumps to 1 and OnUpdateArrow then lowers it by 0.1 per update
				// back to 0.
				this.uiManager.OnUpdate("Left", (uiPart) => uiPart.Amount = 1f);
				// A step of five moves a whole page; from index 5 this gives 0.
				this.OnChangeArea(Math.Max(this.selectAreaNumber - 5, 0));
			}
		}

		void OnTouchNextPage(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				this.uiManager.OnUpdate("Right", (uiPart) => uiPart.Amount = 1f);
				// From index 0, 0 + 5 = 5 is clamped to the last unlocked index.
				this.OnChangeArea(Math.Min(this.selectAreaNumber + 5, GetAreaIndexMax() - 1));
			}
		}

		void OnUpdateArrow(UIPartObject sender, GameTime gameTime)
		{
			sender.Amount = Math.Max(sender.Amount - 0.1f, 0f);
		}

		void OnUpdateHiddenDialog()
		{
			if (InputManager.GetStatus(VirtualButtons.B) == InputState.Push)
			{
				SoundManager.Instance.PlaySE_Enter();
				SaveData.Instance.IsHiddenAreaDialog = false;
				// The cleared flag is written out through SaveXML right away.
				this.hiddenInputCheck = 30;
				SaveData.Instance.SaveXML(SaveData.FileName);
			}
		}

		void OnChangeArea(int areaIndex)
		{
			this.selectAreaNumber = areaIndex;
			this.UpdatePage();
			this.UpdateAreaInfoWindow();
			SoundManager.Instance.PlaySE_Select();
		}

		void OnStartEnter()
		{
			SoundManager.Instance.PlaySE_TitleEnter();
			// The scene is built now but shown only when the fade out ends, in OnFadeOutFinished;
			// it takes a one-based area number.
			this.nextScene = new StageSelectScene(this.Owner, selectAreaNumber + 1);
			this.FadeOut();
		}

		void OnGameTitle()
		{
			SoundManager.Instance.PlaySE_Cancel();
			this.nextScene = new TitleScene(this.Owner, false);
			this.FadeOut();
		}

		void UpdatePage()
		{
			// Five panels per page, so indices 0 to 4 map to page 0 and index 5 to page 1.
			int pageIndex = selectAreaNumber / 5;
			for (int i = 0; i < pageUIParts.Length; ++i)
			{
				for (int j = 0; j < pageUIParts[i].Length; ++j)
				{
					this.pageUIParts[i][j].IsVisible = false;
				}
			}
			for (int j = 0; j < pageUIParts[pageIndex].Length; ++j)
			{
				this.pageUIParts[pageIndex][j].IsVisible = true;
			}

			// Page arrows show only when the sixth area can be reached: Left on page 1, Right on
			// page 0.
			this.uiManager.GetUIPartObject("Left").IsVisible = this.GetSpecialArea() && pageIndex == 1;
			this.uiManager.GetUIPartObject("Right").IsVisible = this.GetSpecialArea() && pageIndex == 0;

			this.UpdateAreaInfoWindow();
		}

		void UpdateAreaInfoWindow()
		{
			// The window's centre is placed at the top-centre of the selected panel; e.g. a panel
			// at (100,200), 160 wide, and a 300x120 window give target (180,200) and base
			// (30,140).
			var baseRect = this.windowUIParts[0].GetRectangle();
			var targetAreaKey = string.Format("AreaSelect{0}", selectAreaNumber + 1);
			var targetAreaRect = this.uiManager.GetUIPartObject(targetAreaKey).GetRectangle();
			var targetAreaPosition = new Vector2(targetAreaRect.X, targetAreaRect.Y) + new Vector2(targetAreaRect.Width, 0) * 0.5f;
			var basePosition = targetAreaPosition - new Vector2(baseRect.Width, baseRect.Height) * 0.5f;

			foreach (var uiPart in this.windowUIParts)
			{
				// Each part keeps its size and moves to the base position plus its stored offset,
				// truncated to whole pixels.
				Rectangle rect = uiPart.UIPart.Rectangle;
				Vector2 offset = this.windowUIPartsOffset[uiPart.UIPart.Name];
				rect.X = (int)(offset + basePosition).X;
				rect.Y = (int)(offset + basePosition).Y;

				uiPart.UIPart.Rectangle = rect;
			}

			this.UpdateTotalCount();
		}

		void UpdateTotalCount()
		{
			int areaStart = this.selectAreaNumber * 10;
			int areaEnd = areaStart + 10 - 1;

			// Totals are cached here when the selection changes, not recomputed on every draw.
			this.areaMagicValue = SaveData.Instance.GetAreaMagicTotal(areaStart, areaEnd);
			this.areaMissValue = SaveData.Instance.GetAreaMissTotal(areaStart, areaEnd);
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

			this.uiManager.Draw(gameTime, spriteBatch);
			SpriteManager.Draw(gameTime, spriteBatch);

			spriteBatch.End();

			// The dialog is drawn after the batch ends, so it sits over the scene.
			this.OnHiddenAreaNotificationDraw(gameTime, spriteBatch);
		}

		void OnDrawBG(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			string bg = string.Format("Content/Graphic/UI/area_{0:00}_bg.dds", selectAreaNumber + 1);
			var texture = this.GetTexture(bg);
			spriteBatch.DrawBG(texture, Color.White);
		}

		void OnDrawAreaPanel(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			int areaIndex = int.Parse(sender.UIPart.Name.Substring("AreaSelect".Length));
			int areaInternalIndex = areaIndex - 1;

			// Panels numbered above GetAreaIndexMax use the hidden image; others use
			// area_select_NN.png.
			string fileName = areaIndex <= this.GetAreaIndexMax() ? string.Format("area_select_{0:00}.png", areaIndex) : "area_select_hidden.png";
			SubTexture subTexture = areaImages.GetSubTexture(fileName);
			Rectangle source = subTexture.ToRectangle();
			Rectangle dest = sender.GetRectangle();

			var texture = this.areaImages.Texture;
			// The sine is mapped from -1..1 to 0..1, so the selected panel's brightness factor
			// runs from 0.75 to 1.25, with Color clamping the top part to full white; other panels
			// are gray.
			var time = (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4) * 0.5f + 0.5f;
			var modifySizeMax = 0.75f;
			var modifySize = modifySizeMax + time * 0.5f;
			Color color = areaInternalIndex == this.selectAreaNumber ? new Color(modifySize, modifySize, modifySize) : Color.Gray;

			spriteBatch.Draw(texture, dest, source, color);
		}

		void OnDrawAreaStar(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			// The star is drawn only when the selected area has no misses.
			if (!this.areaNoMissStatus[this.selectAreaNumber])
			{
				return;
			}

			// The local name hides the areaImages field; the star comes from the UIManager's
			// atlas.
			var areaImages = this.uiManager.TextureAtlas;
			var subTextureStar = areaImages.GetSubTexture("star.png");
			var sourceStar = subTextureStar.ToRectangle();
			var dest = sender.GetRectangle();

			var position = new Vector2(dest.X, dest.Y);

			var texture = areaImages.Texture;
			spriteBatch.Draw(texture, position, sourceStar, Color.White);
		}

		void OnDrawWindowHeader(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			string text = string.Format("Area {0} Total", selectAreaNumber + 1);
			DrawCenterString(spriteBatch, font, text, sender, Color.White);
		}

		void OnDrawMagicHeader(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			DrawCenterString(spriteBatch, font, "Magic", sender, Color.White);
		}

		void OnDrawMagicValue(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			// Totals are zero-padded to three digits, e.g. 7 becomes 007.
			string text = string.Format("{0:000}", areaMagicValue);
			DrawCenterString(spriteBatch, font, text, sender, Color.White);
		}

		void OnDrawMissHeader(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			DrawCenterString(spriteBatch, font, "Miss", sender, Color.White);
		}

		void OnDrawMissValue(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			string text = string.Format("{0:000}", areaMissValue);
			DrawCenterString(spriteBatch, font, text, sender, Color.White);
		}

		void OnDrawSplit(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			DrawCenterString(spriteBatch, font, ":", sender, Color.White);
		}

		void DrawCenterString(SpriteBatch spriteBatch, BMFont font, string text, UIPartObject sender, Color color)
		{
			Rectangle rectangle = sender.GetRectangle();
			// Text is centred by subtracting half its measured size from the rectangle's centre.
			Vector2 center = new Vector2(rectangle.X, rectangle.Y) + new Vector2(rectangle.Width, rectangle.Height) * 0.5f;
			Vector2 size = font.MeasureString(text);
			Vector2 leftTopPosition = center - size * 0.5f;

			spriteBatch.DrawString(font, text, leftTopPosition, color);
		}

		void OnHiddenAreaNotificationDraw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			if (!SaveData.Instance.IsHiddenAreaDialog)
			{
				return;
			}

			SceneHelper.DialogDraw(gameTime, spriteBatch, DialogMessage.HideAreaAppearance);
		}

		public override void OnFadeOutFinished()
		{
			this.Owner.ChangeScene(this.nextScene);
		}

		int GetAreaIndexMax()
		{
			// The highest selectable stage, capped at the last stage asset, sets the count:
			// SelectStageMax 23 gives 23 / 10 + 1 = 3 areas. Without purchase the count is at most
			// 2, and without areaSpecial at most 5.
			int max = AppData.Instance.StageAssets.Count;
			int lastIndex = Math.Min(SaveData.Instance.SelectStageMax, max - 1);
			int areaIndexMax = (lastIndex / 10) + 1;

			if (!SaveData.Instance.IsPurchased)
			{
				areaIndexMax = Math.Min(areaIndexMax, 2);
			}

			if (!this.areaSpecial)
			{
				areaIndexMax = Math.Min(areaIndexMax, 5);
			}

			return areaIndexMax;
		}

		bool GetSpecialArea()
		{
			// Area six can be reached only when areaSpecial is set and six areas are unlocked.
			return this.areaSpecial && this.GetAreaIndexMax() >= 6;
		}
	}
}
