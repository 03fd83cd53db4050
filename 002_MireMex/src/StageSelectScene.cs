/*
 * Shows the stages of one area as a horizontal strip of thumbnails, lets the player step through
 * them with buttons or touch, and starts the chosen stage or goes back to area selection.
 * LoadContent renders each stage map over the area background into its own render target, then
 * binds UI callbacks to parts by name. Each frame Update lowers amount, and OnDrawStage uses it to
 * ease the strip from its previous position to the new one. Selection changes pass through
 * OnStageChanged, which refreshes the arrows and the record values that the draw callbacks read.
 * Play and back both store nextScene and fade out, and OnFadeOutFinished switches to that scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Platinum;

namespace MireMex
{
	/// <summary>
	/// ステージ選択シーンを表します。
	/// </summary>
	public class StageSelectScene : SceneBase
	{
		/// <summary>
		/// サムネイルの配置間隔の倍率です。
		/// </summary>
		const float marginScale = 1.25f;

		/// <summary>
		/// １セクションに含まれるステージ数です。
		/// </summary>
		const int areaStageNumber = 10;

		UIManager uiManager;
		List<RenderTarget2D> thumbnailList;
		/// <summary>
		/// 1-based area number, used to derive stage indices and the background path.
		/// </summary>
		int areaNumber;
		/// <summary>
		/// Global index of the area's first stage, for example 20 for area 3.
		/// </summary>
		int stageStartNumber;
		/// <summary>
		/// Index within the area, 0 to 9, and the slot of the thumbnail in thumbnailList.
		/// </summary>
		int currentIndex;
		/// <summary>
		/// Set at the start of HandleInput; OnStageChanged compares against it, so a press clamped
		/// at either end does nothing.
		/// </summary>
		int beforeIndex;
		/// <summary>
		/// SmoothStep weight: 1 places the strip at thumbPosition2 (old), and 0 places it at
		/// thumbPosition1 (target).
		/// </summary>
		float amount;
		Vector2 thumbPosition1;
		Vector2 thumbPosition2;

		Int32 stageMagicTotal;
		Int32 stageMissTotal;

		/// <summary>
		/// Set by play or back before FadeOut, and used once the fade ends.
		/// </summary>
		SceneBase nextScene;

		/// <summary>
		/// <see cref="StageSelectScene"/> クラスのインスタンスを初期化します。
		/// </summary>
		public StageSelectScene(SceneManager owner, int areaNumber)
			: base(owner)
		{
			this.areaNumber = areaNumber;
		}

		/// <summary>
		/// シーンを初期化します。
		/// </summary>
		public override void Initialize(GameTime gameTime)
		{
			FadeIn();
			base.Initialize(gameTime);
		}

		/// <summary>
		/// シーンのコンテンツを読み込みます。
		/// </summary>
		public override void LoadContent()
		{
			// Registered before InitializeThumbnail because OnDrawClearThumbnail fetches this
			// texture while the thumbnails render.
			AddTexture(GetBgAssetPath());
			InitializeThumbnail();

			// UI
			uiManager = UIManager.InitializeUI("StageSelect", Content, GraphicsDevice);
			uiManager.AddUpdateEvent("Left", OnUpdateArrow);
			uiManager.AddUpdateEvent("Right", OnUpdateArrow);

			uiManager.AddTouchEvent("Left", OnTouchLeft);
			uiManager.AddTouchEvent("Right", OnTouchRight);
			uiManager.AddTouchEvent("StageFrame", OnTouchPlay);

			uiManager.AddDrawEvent("BG", OnDrawBG);
			uiManager.AddDrawEvent("Stage", OnDrawStage);
			uiManager.AddDrawEvent("WindowHeader", OnDrawWindowHeader, OnDrawStar);
			uiManager.AddDrawEvent("MagicResult", OnDrawMagicResult);
			uiManager.AddDrawEvent("MissResult", OnDrawMissResult);
			uiManager.AddDrawEvent("Player", OnDrawPlayer);
			// Needs uiManager, so it runs after InitializeUI; sets the arrows and record for index
			// 0.
			RefreshArrows();
			RefreshRecord();

			// The shared player object serves only as an animated figure drawn at the "Player"
			// part.
			GlobalResource.Player.InitializeGame(Vector2.Zero);
			GlobalResource.Player.ChangeAnimationStatus(PlayerObject.AnimeStatus.Move, true);


			// BGM
			SoundManager.Instance.PlayBGM(BgmName.Title);
		}

		void InitializeThumbnail()
		{
			SpriteBatch spriteBatch = new SpriteBatch(GraphicsDevice);

			// もとになるタイルマップ読み込み
			int areaIndex = areaNumber - 1;
			var mapChipTextureDic = new Dictionary<string, Texture2D>();
			string mapChipPath = Path.GetFileNameWithoutExtension(AppData.Instance.MapChipTable[areaIndex].Source) + ".png";
			string path = Path.Combine("Content/Map", mapChipPath);
			Texture2D tex = Helper.LoadTexture2D(GraphicsDevice, path);
			// The dictionary key is the tile sheet's base name with ".bmp", although the loaded
			// file is the ".png" of that name.
			string key = Path.GetFileNameWithoutExtension(path) + ".bmp";
			mapChipTextureDic.Add(key, tex);

			// サムネイル作成
			thumbnailList = new List<RenderTarget2D>();
			stageStartNumber = (areaNumber - 1) * areaStageNumber;
			// Example: area 3 with 25 stage assets gives the range 20 to 24, so five thumbnails.
			int stageEndNumber = Math.Min(stageStartNumber + areaStageNumber, AppData.Instance.StageAssets.Count);
			for (int i = stageStartNumber; i < stageEndNumber; i++)
			{
				// ステージデータ読み込み
				string stageAsset = Helper.GetAppContent(AppData.Instance.StageAssets[i]);
				Map map = Helper.LoadMap(stageAsset, areaIndex);

				// OnDrawClearThumbnail paints the area background beneath each map.
				RenderTarget2D thumbnail = MapManager.CreateThumbnail(spriteBatch, map, mapChipTextureDic, OnDrawClearThumbnail);
				thumbnailList.Add(thumbnail);
			}

			// The tile sheet and SpriteBatch are needed only while the thumbnails render, and the
			// render targets stay in thumbnailList.
			spriteBatch.Dispose();
			spriteBatch = null;

			// 後片付け
			foreach (var item in mapChipTextureDic)
			{
				item.Value.Dispose();
			}

			GC.Collect();

			// サムネイル位置
			thumbPosition1 = new Vector2(AppData.Instance.ScreenSize.X, AppData.Instance.ScreenSize.Y) * 0.5f;
			thumbPosition1 += AppData.Instance.ThumbMargin.ToVector2();
			thumbPosition2 = thumbPosition1;

			amount = 1;
		}

		/// <summary>
		/// シーンのコンテンツをアンロードします。
		/// </summary>
		public override void UnloadContent()
		{
			// 後片付け
			for (int i = 0; i < thumbnailList.Count; i++)
			{
				// The scene owns the thumbnails and releases them here.
				thumbnailList[i].Dispose();
				thumbnailList[i] = null;
			}
			uiManager.Dispose();
			base.UnloadContent();
		}

		/// <summary>
		/// シーンを前進させます。
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			// Steps 0.1 per frame, so a move settles in about ten frames.
			amount = MathHelper.Clamp(amount - 0.1f, 0, 1);

			GlobalResource.Player.animeFrame += 1;

			// Input and UI callbacks are ignored while a fade is running.
			if (IsFadeEnabled == false)
			{
				uiManager.Update(gameTime, Owner.GraphicsDeviceManager.GraphicsDevice);
				HandleInput();
			}

		}

		/// <summary>
		/// 入力状態を処理します。
		/// </summary>
		void HandleInput()
		{
			beforeIndex = currentIndex;

			if (InputManager.GetRepeatStatus(VirtualButtons.Left))
			{
				OnTouchLeft();
			}
			if (InputManager.GetRepeatStatus(VirtualButtons.Right))
			{
				OnTouchRight();
			}
			// B or Start confirms, and A cancels.
			if ((InputManager.GetStatus(VirtualButtons.B) == InputState.Press) || (InputManager.GetStatus(VirtualButtons.Start) == InputState.Push))
			{
				OnTouchPlay();
			}
			if (InputManager.GetStatus(VirtualButtons.A) == InputState.Press)
			{
				OnTouchBack();
			}
		}

		void OnUpdateArrow(UIPartObject sender, GameTime gameTime)
		{
			// Arrow highlight decays here; OnTouchLeft and OnTouchRight reset it to 1.
			sender.Amount = Math.Max(sender.Amount - 0.1f, 0f);
		}

		void OnTouchLeft(UIPartObject sender, TouchPoint touch)
		{
			// Holding a touch repeats the step.
			if (touch.State == InputState.Push || touch.Repeat)
			{
				OnTouchLeft();
			}
		}

		void OnTouchLeft()
		{
			currentIndex = Math.Max(currentIndex - 1, 0);
			uiManager.OnUpdate("Left", uiPart => { uiPart.Amount = 1f; });
			OnStageChanged();
		}

		void OnTouchRight(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push || touch.Repeat)
			{
				OnTouchRight();
			}
		}

		void OnTouchRight()
		{
			// Capped by the last slot and by the highest selectable global stage; with
			// SelectStageMax 23 in area 3 (start 20), the index stops at 3.
			currentIndex = Math.Min(currentIndex + 1, areaStageNumber-1);
			currentIndex = Math.Min(currentIndex, SaveData.Instance.SelectStageMax - stageStartNumber);
			uiManager.OnUpdate("Right", uiPart => { uiPart.Amount = 1f; });
			OnStageChanged();
		}

		void OnStageChanged()
		{
			if (currentIndex != beforeIndex)
			{
				// The first thumbnail's width is the spacing unit, matching the offsets in
				// OnDrawStage.
				Vector2 centerPosition = new Vector2(AppData.Instance.ScreenSize.X, AppData.Instance.ScreenSize.Y) * 0.5f;
				RenderTarget2D thumbnail = thumbnailList[0];
				// The old target becomes the start of the slide.
				thumbPosition2 = thumbPosition1;
				// Shifts the strip left so the selected slot is centred; with width 200 and index
				// 2, the shift is -500.
				thumbPosition1 = centerPosition + new Vector2(-(currentIndex * thumbnail.Width) * marginScale, 0);
				thumbPosition1 += AppData.Instance.ThumbMargin.ToVector2();
				amount = 1;
				RefreshArrows();
				RefreshRecord();
				SoundManager.Instance.PlaySE_StageSelect();
			}
		}

		void OnTouchPlay(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				OnTouchPlay();
			}
		}

		void OnTouchPlay()
		{
			SoundManager.Instance.PlaySE_Enter();

			// Converts the slot to a global stage index, for example 22 for slot 2 in area 3.
			int stageNumber = currentIndex + stageStartNumber;
			nextScene = SceneHelper.GetStageScene(Owner, stageNumber);
			FadeOut();
		}

		void OnTouchBack(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				OnTouchBack();
			}
		}

		void OnTouchBack()
		{
			SoundManager.Instance.PlaySE_Cancel();

			int nextAreaNumber = areaNumber - 1;
			// AreaSelectScene receives this area's number minus one.
			nextScene = new AreaSelectScene(Owner, nextAreaNumber);
			FadeOut();
		}

		void RefreshArrows()
		{
			uiManager.OnUpdate("Left", uiPart =>
				{
					uiPart.IsVisible = currentIndex > 0;
				});

			uiManager.OnUpdate("Right", uiPart =>
				{
					// The right arrow shows only below slot 9 and while a later global stage is
					// selectable.
					uiPart.IsVisible = currentIndex < areaStageNumber && (currentIndex + stageStartNumber) < SaveData.Instance.SelectStageMax && currentIndex < 9;
				});
		}

		void RefreshRecord()
		{
			// Same global index as stageStartNumber + currentIndex.
			int stageNumber = (areaNumber - 1) * areaStageNumber + currentIndex;
			stageMagicTotal = SaveData.Instance.GetStageMagicTotal(stageNumber);
			stageMissTotal = SaveData.Instance.GetStageMissTotal(stageNumber);
		}

		/// <summary>
		/// 描画を行います。
		/// </summary>
		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			// Uses NonPremultiplied blending for the UI parts.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			uiManager.Draw(gameTime, spriteBatch);
			spriteBatch.End();
		}

		/// <summary>
		/// Serves both as the thumbnail background callback and as the live screen background.
		/// </summary>
		void OnDrawClearThumbnail(SpriteBatch spriteBatch)
		{
			Texture2D bgTex = GetTexture(GetBgAssetPath());
			spriteBatch.DrawBG(bgTex, Color.White);
		}

		void OnDrawBG(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			OnDrawClearThumbnail(spriteBatch);
		}

		void OnDrawStage(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			for (int i = 0; i < thumbnailList.Count; i++)
			{
				RenderTarget2D thumbnail = thumbnailList[i];
				Vector2 origin = new Vector2(thumbnail.Width, thumbnail.Height) * 0.5f;
				Vector2 offset = new Vector2(i * thumbnail.Width * marginScale, 0);
				// All thumbnails share one eased base position, and offset spreads them apart.
				Vector2 position = Vector2.SmoothStep(thumbPosition1, thumbPosition2, amount);

				// 選択可能なステージは白、それ以外は灰色で表示する
				Color color = (i <= SaveData.Instance.SelectStageMax - stageStartNumber) ? Color.White : Color.Gray;

				// The origin is the centre, so position + offset marks each thumbnail's midpoint.
				spriteBatch.Draw(thumbnail, position + offset, null, color, 0f, origin, 1f, SpriteEffects.None, 0f);
			}
		}

		void OnDrawWindowHeader(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			// Shown as a 1-based global number; area 2, slot 4 gives "Stage 15 Best".
			string text = string.Format("Stage {0:00} Best", currentIndex + 1 + ((areaNumber - 1) * areaStageNumber));
			BMFont font = GlobalResource.MPlus28;
			DrawCenterString(spriteBatch, font, text, sender, Color.White);
		}

		void OnDrawMagicResult(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			// "00" pads to two digits, so 7 becomes "Magic : 07".
			string text = string.Format("Magic : {0:00}", stageMagicTotal);
			BMFont font = GlobalResource.MPlus28;
			DrawCenterString(spriteBatch, font, text, sender, Color.White);
		}

		void OnDrawMissResult(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			string text = string.Format("Miss : {0:00}", stageMissTotal);
			BMFont font = GlobalResource.MPlus28;
			DrawCenterString(spriteBatch, font, text, sender, Color.White);
		}

		void DrawCenterString(SpriteBatch spriteBatch, BMFont font, string text, UIPartObject sender, Color color)
		{
			Rectangle rect = sender.GetRectangle();
			// Centres the measured text within the part's rectangle.
			Vector2 centerPosition = new Vector2(rect.X, rect.Y) + new Vector2(rect.Width, rect.Height) * 0.5f;
			Vector2 strSize = font.MeasureString(text);
			Vector2 strPosition = centerPosition - strSize * 0.5f;

			spriteBatch.DrawString(font, text, strPosition, color);
		}

		void OnDrawStar(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			// The star appears only when the stage's miss total is zero or less.
			if (stageMissTotal > 0) { return; }

			TextureAtlas atlas = uiManager.TextureAtlas;
			Rectangle source = atlas.GetSubTexture("star.png").ToRectangle();

			Rectangle rect = sender.GetRectangle();
			Vector2 position = new Vector2(rect.X, rect.Y);
			Texture2D tex = atlas.Texture;
			// Draws the star's atlas region at the part's top-left corner.
			spriteBatch.Draw(tex, position, source, Color.White);
		}

		void OnDrawPlayer(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			Rectangle rect = sender.GetRectangle();
			Vector2 position =new Vector2(rect.X, rect.Y);
			// The player is moved to the part's top-left corner on every draw.
			GlobalResource.Player.Position = position;
			GlobalResource.Player.Draw(spriteBatch);
		}

		public override void OnFadeOutFinished()
		{
			Owner.ChangeScene(nextScene);
		}

		string GetBgAssetPath()
		{
			// Example: area 3 gives "Content/Graphic/UI/area_03_bg.dds".
			return string.Format("Content/Graphic/UI/area_{0:00}_bg.dds", this.areaNumber);
		}
	}
}
