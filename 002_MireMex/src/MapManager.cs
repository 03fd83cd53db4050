/*
 * Builds per-layer chip lists from a loaded Map and runs the stage's block logic on them:
 * disappearing blocks on a timer, a four-phase moving-needle cycle, switches, warp doors, magic
 * that mirrors blocks across the player, and damage to breakable blocks. LoadMapData fills the
 * layer dictionary and resets the switch, warp-fade and timer state, so it has to run before
 * Update, Draw or any hit test. Each frame, Update advances the timers, animation frames and
 * short-lived effects. The hit-test methods read the player and sometimes move it, and Draw paints
 * layers, warp effects, damaged blocks and then effects, in that order. The static DrawMap and
 * CreateThumbnail paint a Map straight from its tile data without building chips.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Platinum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MireMex
{
	/// <summary>
	/// マップ管理用クラス
	/// </summary>
	public class MapManager
	{
		/// <summary>
		/// Set while the player overlaps either first warp door chip; together with a positive
		/// firstWarpAlphaCount it makes Draw paint the first warp effect.
		/// </summary>
		private bool firstWarpFlag;
		/// <summary>
		/// Second-door counterpart of firstWarpFlag.
		/// </summary>
		private bool secondWarpFlag;

		/// <summary>
		/// エフェクトリスト
		/// </summary>
		private Dictionary<int, EffectObject> effectList;

		/// <summary>
		/// マップデータ※表示はレイヤー通し
		/// </summary>
		private Dictionary<string, List<ChipObject>> chipObjectList;

		/// <summary>
		/// ステージマップ
		/// </summary>
		private Map stageMap;

		/// <summary>
		/// Player animation status recorded by GetLeftHitStatus; LifeBlockUpdate compares it with
		/// the current status to catch the frame the player lands or starts a jump, so the
		/// comparison only sees a change if GetLeftHitStatus ran before the status was updated that
		/// frame.
		/// </summary>
		private PlayerObject.AnimeStatus beforeStatus;
		/// <summary>
		/// Foot position stored at the end of the previous LifeBlockUpdate call; LifeBlockUpdate
		/// and JumpBlockLifeStatus read it as the position one call back.
		/// </summary>
		private Vector2 beforePosition;
		/// <summary>
		/// Warp sprite frame counters; WarpEffectUpdate wraps them to zero after 60 (first door) or
		/// 75 (second door), and Draw turns them into frame indices.
		/// </summary>
		private short firstWarpEffectCount;
		private short secondWarpEffectCount;
		/// <summary>
		/// Fade counters that WarpEffectUpdate steps up while the player is at a door and down
		/// otherwise; warpEffectAlphaRate turns them into the 0 to 1 alpha held in
		/// firstWarpAlphaRate and secondWarpAlphaRate.
		/// </summary>
		private int firstWarpAlphaCount;
		private int secondWarpAlphaCount;
		private float firstWarpAlphaRate;
		private float secondWarpAlphaRate;
		/// <summary>
		/// Game time in milliseconds when the current show or hide phase of the disappearing blocks
		/// started.
		/// </summary>
		private double changeVisibleBlockTime;
		/// <summary>
		/// True while disappearing blocks are shown; Update copies it into each ChangeVisibleBlock
		/// chip's IsVisible.
		/// </summary>
		private bool changeVisibleBlockFlg;
		/// <summary>
		/// Tint that Update gives each ChangeVisibleBlock chip: white normally, with a pulsing
		/// alpha shortly before the blocks hide.
		/// </summary>
		private Microsoft.Xna.Framework.Color changeVisibleFadeOutColor;
		/// <summary>
		/// Current phase of the moving-needle cycle; only Attack makes GetActionNeedleHitStatus
		/// report a hit.
		/// </summary>
		private NeedleActionType mapNeedleActionType;
		/// <summary>
		/// Game time in milliseconds when the current needle phase began.
		/// </summary>
		private double changeNeedleActionTime;
		/// <summary>
		/// Turns the disappearing-block timer on; LoadMapData sets it when the Game layer holds a
		/// ChangeVisibleBlock, and SwitchHitUpdate sets it when the Switch layer does.
		/// </summary>
		private bool hiddenBlockMapFlg;
		/// <summary>
		/// Turns the needle cycle on, set the same way as hiddenBlockMapFlg but for
		/// ActionNeedleType chips.
		/// </summary>
		private bool changeUpBlockMapflg;
		/// <summary>
		/// Position of a Ground1 tile in the Player layer. It stays null until LoadMapData finds
		/// one; with several, the last in row-major scan order (bottom row, then right-most) wins.
		/// </summary>
		private Vector2? userStartPosition;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="startPosX">開始位置Ｘ座標</param>
		public MapManager(int startPosX = 0)
		{
		}

		/// <summary>
		/// マップデータ読み込み
		/// </summary>
		/// <param name="map">マップ情報読み込みデータ</param>
		/// <param name="time">ゲーム時間</param>
		public void LoadMapData(Map map, Microsoft.Xna.Framework.GameTime time)
		{
			// Both collections are replaced, so chips and effects from a previous map are dropped.
			this.chipObjectList = new Dictionary<string, List<ChipObject>>();
			this.effectList = new Dictionary<int, EffectObject>();

			// Kept so SwitchHitUpdate can look up a chip's layer name by its LayerID.
			this.stageMap = map;

			// Cleared here and set again below only if the new map's Game layer needs them.
			this.hiddenBlockMapFlg = false;
			this.changeUpBlockMapflg = false;

			// レイヤー単位でマップ情報を作成
			// [memo]表示位置がレイヤー順なので、下から順に描かれる
			int layerCount = Math.Min(map.Layer.Count, AppData.Instance.MapLayerMax);
			// Layers past AppData.Instance.MapLayerMax are ignored, so a map with more layers
			// loads only the first ones.
			for (int layerID = 0; layerID < layerCount; layerID++)
			{
				var layer = map.Layer[layerID];

				List<ChipObject> mapDataList = new List<ChipObject>();        // 結果作成用

				// データを参照しブロックリストを取得
				for (int y = 0; y < layer.Data.Count; y++)
				{
					for (int x = 0; x < layer.Data[y].Count; x++)
					{
						// The tile value indexes a chip in the layer's parts image, and outside
						// layer 0 it also serves as the BlockType.
						int mapChip = layer.Data[y][x];

						// Layer 0 keeps every cell, empty ones included, so it covers the whole
						// grid; other layers skip empty (0) cells.
						if (mapChip != 0 || layerID == 0)
						{
							// Layer 0 chips get type 0 whatever tile they show; only higher layers
							// turn the tile value into a block type.
							BlockType blockType = (BlockType)((layerID > 0) ? mapChip : 0);

							// Pixel position of the cell's top-left corner, e.g. cell (3, 2) with
							// 40 px chips is (120, 80).
							Vector2 position = new Vector2(x * map.ChipWidth, y * map.ChipHeight);

							if (layer.Name == "Player" && blockType == BlockType.Ground1)
							{
								this.userStartPosition = position;
							}

							// Chips are created only when the layer's PartsIndex matches a Parts
							// entry; a layer without one is stored as an empty list.
							Parts parts = map.Parts.FirstOrDefault(_ => _ != null && _.Index == layer.PartsIndex);

							if (parts != null)
							{
								// Chips per row in the parts image, e.g. a 400 px wide image with
								// 40 px chips has 10, and tile 23 then maps to column 3, row 2,
								// source rectangle (120, 80, 40, 40). A parts image narrower than
								// one chip gives 0, and the modulo then throws
								// DivideByZeroException.
								int uvOffsetX = parts.Width / map.ChipWidth;

								int tempXNum = mapChip % uvOffsetX;
								int tempYNum = mapChip / uvOffsetX;

								Rectangle uvRect = new Rectangle(tempXNum * map.ChipWidth, tempYNum * map.ChipHeight, map.ChipWidth, map.ChipHeight);

								mapDataList.Add(new ChipObject(blockType, new Point(x, y), layerID, uvRect));
								if (blockType == BlockType.MirrorChangeNeedle)
								{
									// Mirror needles start mirrored, so GetMirrorNeedleHitStatus
									// ignores them until MagicAction toggles IsMirror.
									mapDataList[mapDataList.Count - 1].IsMirror = true;
								}

								// Only the Game layer decides at load whether the timers run;
								// blocks on the Switch layer turn them on later in
								// SwitchHitUpdate.
								if (layer.Name == "Game")
								{
									// ブロックが見えなくなるチップか判定
									if (blockType == BlockType.ChangeVisibleBlock)
									{
										this.hiddenBlockMapFlg = true;
									}

									if (blockType == BlockType.ActionNeedleType)
									{
										this.changeUpBlockMapflg = true;
									}
								}
							}
						}
					}
				}

				// Keyed by layer name, so two layers with the same name make Add throw
				// ArgumentException.
				this.chipObjectList.Add(layer.Name, mapDataList);
			}

			// Switch layer chips start hidden until SwitchHitUpdate reveals them; this needs the
			// dictionary filled first.
			changeSwitchLayerVisible(false);
			this.firstWarpFlag = false;
			this.secondWarpFlag = false;
			this.firstWarpAlphaCount = 0;
			this.secondWarpAlphaCount = 0;
			this.firstWarpAlphaRate = 0.0f;
			this.secondWarpAlphaRate = 0.0f;
			// Disappearing blocks start visible, and both timers count from the load time.
			this.changeVisibleBlockFlg = true;
			this.changeVisibleFadeOutColor = Microsoft.Xna.Framework.Color.White;
			this.changeVisibleBlockTime = time.TotalGameTime.TotalMilliseconds;
			this.changeNeedleActionTime = time.TotalGameTime.TotalMilliseconds;
			this.mapNeedleActionType = NeedleActionType.Attack;
		}

		/// <summary>
		/// サムネイル作成
		/// </summary>
		/// <param name="spriteBatch">画像表示用SpriteBatch</param>
		/// <param name="map">マップ情報</param>
		/// <param name="mapchip">マップチップ</param>
		/// <param name="clearAction">クリア処理アクション</param>
		public static RenderTarget2D CreateThumbnail(SpriteBatch spriteBatch, Map map, Dictionary<string, Texture2D> mapchip, Action<SpriteBatch> clearAction = null)
		{
			var screen = spriteBatch.GraphicsDevice;
			// The full-size pass draws into a target the size of the viewport, so map pixels
			// beyond the viewport are cut off before scaling.
			var rt = new RenderTarget2D(spriteBatch.GraphicsDevice, screen.Viewport.Width, screen.Viewport.Height);

			// Half the map's pixel size, e.g. 40 x 15 chips of 40 px give 1600 x 600 pixels and an
			// 800 x 300 thumbnail.
			var size = new Point((int)(map.Width * map.ChipWidth * 0.5f), (int)(map.Height * map.ChipHeight * 0.5f));
			var dt = new RenderTarget2D(spriteBatch.GraphicsDevice, size.X, size.Y);

			spriteBatch.GraphicsDevice.SetRenderTarget(rt);
			// clearAction draws the backdrop inside its own Begin/End; without one the target is
			// cleared to black.
			if (clearAction != null)
			{
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				clearAction.Invoke(spriteBatch);
				spriteBatch.End();
			}
			else
			{
				spriteBatch.GraphicsDevice.Clear(Color.Black);
			}

			// マップ描画
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			// DrawMap skips the Player and Switch layers, so the thumbnail shows neither start
			// markers nor switch blocks.
			MapManager.DrawMap(spriteBatch, map, mapchip);
			spriteBatch.End();

			spriteBatch.GraphicsDevice.SetRenderTarget(null);

			// The second pass stretches the whole viewport-sized image into the thumbnail target,
			// scaling each axis by thumbnail size over viewport size.
			spriteBatch.GraphicsDevice.SetRenderTarget(dt);
			spriteBatch.GraphicsDevice.Clear(Color.Black);
			spriteBatch.Begin();
			spriteBatch.Draw(rt, new Rectangle(0, 0, dt.Width, dt.Height), Color.White);
			spriteBatch.End();
			spriteBatch.GraphicsDevice.SetRenderTarget(null);

			// The intermediate target is released here; the returned thumbnail is not kept by this
			// class, so the caller owns it and disposes it.
			rt.Dispose();
			rt = null;

			return dt;
		}

		/// <summary>
		/// ユーザーの初期開始位置取得
		/// </summary>
		/// <param name="DefaultPosition">エディタでの開始位置が無い場合のデフォルト位置</param>
		/// <returns>ユーザーが始点となる位置情報</returns>
		public Vector2 GetUserPosition(Vector2 DefaultPosition)
		{
			// Falls back to DefaultPosition when the Player layer had no Ground1 tile.
			return this.userStartPosition ?? DefaultPosition;
		}

		/// <summary>
		/// マップ描画
		/// </summary>
		/// <param name="spriteBatch">スプライト描画クラス</param>
		/// <param name="map">描画マップ情報</param>
		/// <param name="textures">描画マップチップ</param>
		/// <param name="offset">ページ移動用オフセット</param>
		public static void DrawMap(SpriteBatch spriteBatch, Map map, Dictionary<string, Texture2D> textures, Vector2? offset = null)
		{
			// Reads tile data directly and uses no instance state, so it shows the map as stored,
			// without switch, damage or visibility changes.
			for (int layerID = 0; layerID < map.Layer.Count; ++layerID)
			{
				var layer = map.Layer[layerID];
				if (layer.Name == "Player" || layer.Name == "Switch")
				{
					continue;
				}

				var parts = map.Parts.FirstOrDefault(_ => _ != null && _.Index == layer.PartsIndex);
				// Layers with no parts entry, or no loaded texture for its source, are skipped
				// instead of failing.
				if (parts == null || string.IsNullOrEmpty(parts.Source) || !textures.ContainsKey(parts.Source))
				{
					continue;
				}

				var texture = textures[parts.Source];

				for (int y = 0; y < layer.Data.Count; ++y)
				{
					for (int x = 0; x < layer.Data[y].Count; ++x)
					{
						int mapChip = layer.Data[y][x];
						if (mapChip == 0)
						{
							continue;
						}

						// Same source-rectangle mapping as in LoadMapData.
						int uvOffsetX = parts.Width / map.ChipWidth;

						int tempXNum = mapChip % uvOffsetX;
						int tempYNum = mapChip / uvOffsetX;

						// The optional offset shifts the whole map, for paging.
						var position = new Vector2(x * map.ChipWidth, y * map.ChipHeight) + (offset ?? Vector2.Zero);
						var uvRect = new Rectangle(tempXNum * map.ChipWidth, tempYNum * map.ChipHeight, map.ChipWidth, map.ChipHeight);

						spriteBatch.Draw(texture, position, uvRect, Microsoft.Xna.Framework.Color.White);
					}
				}
			}
		}

		/// <summary>
		/// Returns "Map" joined with the parts source's directory and file name without extension,
		/// e.g. source "a.png" gives Map plus "a". First throws InvalidOperationException if no
		/// Parts entry matches the layer.
		/// </summary>
		private static string GetLayerTextureName(Map map, int layerID)
		{
			var layer = map.Layer[layerID];
			var imgName = map.Parts.First(x => x.Index == layer.PartsIndex).Source;

			var path = string.Format("Map/{0}", imgName);
			var root = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileNameWithoutExtension(path));

			return root;
		}

		/// <summary>
		/// ブロックの種類が地面かどうか
		/// </summary>
		/// <param name="type">ブロックの種類</param>
		public bool IsGround (BlockType type)
		{
			bool flg = false;

			// The listed types count as solid for landing and side hits through
			// GetGroundEnumerator, and every other type is passable. ChangeVisibleBlock is solid
			// only while visible, because the hit tests check IsVisible.
			switch (type)
			{
				case BlockType.Ground1:
				case BlockType.Ground2:
				case BlockType.Ground3:
				case BlockType.Block:
				case BlockType.Ground7:
				case BlockType.Ground8:
				case BlockType.Ground9:
				case BlockType.Ground11:
				case BlockType.LifeBlock:
				case BlockType.Ground18:
				case BlockType.MirrorBlock:
				case BlockType.Ground20:
				case BlockType.Ground58:
				case BlockType.Ground59:
				case BlockType.JumpBlock:
				case BlockType.ChangeVisibleBlock:
					flg = true;
					break;
			}

			return flg;
		}

		/// <summary>
		/// ブロックチェック判定用情報
		/// </summary>
		/// <param name="chipObject">判定がとれるブロックの状態かクラス</param>
		public bool IsBlockEnable(ChipObject chipObject)
		{
			// Mirror and life blocks stop being solid once Damage exceeds MagicDamageMax: with a
			// maximum of 3, Damage 3 still counts and Damage 4 does not. Draw's second pass uses
			// the same boundary.
			if ((chipObject.Type == BlockType.MirrorBlock ||
				chipObject.Type == BlockType.LifeBlock) &&
				chipObject.Damage - 1 >= AppData.Instance.MagicDamageMax)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// ブロックが消している時間の取得
		/// </summary>
		/// <param name="time">ゲーム時間</param>
		private void changeVisibleBlockFlgAction(double time)
		{
			// 消えるブロックステージが存在する場合
			if (this.hiddenBlockMapFlg && this.changeVisibleBlockFlg)
			{
				// The shown phase lasts ShowBlockSecond seconds from changeVisibleBlockTime.
				// During its last 30 percent the tint blinks, with an alpha from 0 to 120
				// following the absolute sine. For example, with 5 seconds the blink starts after
				// 3500 ms and the blocks hide after 5000 ms.
				if ((this.changeVisibleBlockTime + (1000f * AppData.Instance.ShowBlockSecond)) < time)
				{
					this.changeVisibleBlockTime = time;

					// ブロックを隠す効果音
					SoundManager.Instance.PlaySE(SeName.hidden_block);

					this.changeVisibleBlockFlg = false;

					// The tint goes back to white so the blocks reappear later without the blink
					// alpha.
					this.changeVisibleFadeOutColor = Microsoft.Xna.Framework.Color.White;
				}
				else if ((this.changeVisibleBlockTime + (700f * AppData.Instance.ShowBlockSecond)) < time)
				{
					// 見えなくなる前にSin波で色を変える
					this.changeVisibleFadeOutColor = new Microsoft.Xna.Framework.Color(255, 255, 255, (int)(120 * (Math.Abs(Math.Sin(time * Math.PI)))) );
				}
			}

			// The phase switch above has just reset the start time, so hidden blocks wait the full
			// HideBlockSecond before showing again.
			if (this.hiddenBlockMapFlg && this.changeVisibleBlockFlg == false)
			{
				if ((this.changeVisibleBlockTime + (1000f * AppData.Instance.HideBlockSecond)) < time)
				{
					this.changeVisibleBlockTime = time;
					this.changeVisibleBlockFlg = true;
				}
			}
		}

		/// <summary>
		/// 針を動かす処理
		/// </summary>
		/// <param name="time">ゲーム時間</param>
		private void changeNeedleAction(double time)
		{
			// Phases run Attack, MoveDown, Stop, MoveUp and back to Attack, each lasting the
			// matching AppData duration in seconds. Each switch resets changeNeedleActionTime to
			// now, so with non-negative durations at most one phase change happens per call, even
			// though all four checks run.
			if (this.changeUpBlockMapflg && this.mapNeedleActionType == NeedleActionType.Attack &&
				((this.changeNeedleActionTime + (1000.0 * AppData.Instance.ActionNeedleAttackSecond)) < time))
			{
				this.changeNeedleActionTime = time;
				this.mapNeedleActionType = NeedleActionType.MoveDown;
			}

			if (this.changeUpBlockMapflg && this.mapNeedleActionType == NeedleActionType.MoveUp &&
				((this.changeNeedleActionTime + (1000.0f * AppData.Instance.ActionNeedleMoveUpSecond)) < time))
			{
				this.changeNeedleActionTime = time;
				this.mapNeedleActionType = NeedleActionType.Attack;
			}

			if (this.changeUpBlockMapflg && this.mapNeedleActionType == NeedleActionType.MoveDown &&
				((this.changeNeedleActionTime + (1000.0f * AppData.Instance.ActionNeedleMoveDownSecond)) < time))
			{
				this.changeNeedleActionTime = time;
				this.mapNeedleActionType = NeedleActionType.Stop;
			}

			if (this.changeUpBlockMapflg && this.mapNeedleActionType == NeedleActionType.Stop &&
				((this.changeNeedleActionTime + (1000.0f * AppData.Instance.ActionNeedleStopSecond)) < time))
			{
				this.changeNeedleActionTime = time;
				// The rising sound plays as the needles start moving up.
				SoundManager.Instance.PlaySE(SeName.toge_up);
				this.mapNeedleActionType = NeedleActionType.MoveUp;
			}
		}

		/// <summary>
		/// 状態更新
		/// </summary>
		/// <param name="gameTime">ゲームの時間</param>
		/// <param name="stopFlg">ストップフラグ</param>
		public void Update(GameTime gameTime, bool stopFlg = false)
		{
			// Expired keys are collected and removed after the loop, because removing from a
			// dictionary while enumerating it throws.
			var removeEffectList = new List<int>();

			double time = gameTime.TotalGameTime.TotalMilliseconds;

			// Timers advance before the chips are updated, so each chip sees this frame's
			// visibility and needle phase.
			changeVisibleBlockFlgAction(time);

			changeNeedleAction(time);

			// エフェクト表示時間更新
			foreach (KeyValuePair<int, EffectObject> effect in this.effectList)
			{
				// Effect lifetimes count Update calls, not milliseconds.
				this.effectList[effect.Key].Time -= 1;

				// 表示時間が０以下の場合削除
				if (this.effectList[effect.Key].Time <= 0)
				{
					removeEffectList.Add(effect.Key);
				}
			}

			for (int i = 0; i < removeEffectList.Count; i++)
			{
				this.effectList.Remove(removeEffectList[i]);
			}

			// すべてのブロック更新
			foreach (KeyValuePair<string, List<ChipObject>> layer in this.chipObjectList)
			{
				foreach (ChipObject chip in layer.Value)
				{
					// アニメーションするブロックの場合切り替え
					if (chip.IsAnimation)
					{
						// Animated chips cycle through source columns 3 to 6, one step per 250 ms.
						// At 1600 ms, 1600 / 250 = 6 and 6 % 4 = 2, giving column 5; the % binds
						// before the +.
						if(chip.Type >= BlockType.GroundAnimation1 && chip.Type <= BlockType.GroundAnimation4)
						{
							chip.SrcRect = new Microsoft.Xna.Framework.Rectangle((3 + (int)(gameTime.TotalGameTime.TotalMilliseconds / 250) % 4) * chip.SrcRect.Width, chip.SrcRect.Y, chip.SrcRect.Width, chip.SrcRect.Height);
						}
						else
						{
							chip.SrcRect = new Microsoft.Xna.Framework.Rectangle((3 + (int)(gameTime.TotalGameTime.TotalMilliseconds / 250) % 4) * chip.SrcRect.Width, chip.SrcRect.Y, chip.SrcRect.Width, chip.SrcRect.Height);
						}
					}

					// The timer's state is pushed onto every disappearing block each frame,
					// overriding whatever was set on them elsewhere.
					if (chip.Type == BlockType.ChangeVisibleBlock)
					{
						chip.IsVisible = this.changeVisibleBlockFlg;

						chip.DrawColor = this.changeVisibleFadeOutColor;
					}
					
					chip.Update();

					// Progress through the current needle phase as elapsed time over its length,
					// e.g. 250 ms into a 0.5-second MoveUp gives 0.5. Only MoveDown uses its own
					// length; Attack and Stop use the MoveUp length. Every chip receives this call
					// regardless of its type.
					double changeCountValue = (time - this.changeNeedleActionTime) / (1000f * AppData.Instance.ActionNeedleMoveUpSecond);
					if (this.mapNeedleActionType == NeedleActionType.MoveDown)
					{
						changeCountValue = (time - this.changeNeedleActionTime) / (1000f * AppData.Instance.ActionNeedleMoveDownSecond);
					}

					chip.NeedleAction(this.mapNeedleActionType, changeCountValue);
				}
			}
		}

		/// <summary>
		/// Switchレイヤブロックたち表示非表示
		/// </summary>
		/// <param name="changeValue">表示か非か</param>
		public void changeSwitchLayerVisible(Boolean changeValue)
		{
			// Only the Switch layer's chips change.
			foreach (KeyValuePair<string, List<ChipObject>> layer in this.chipObjectList)
			{
				if (layer.Key != "Switch")
				{
					continue;
				}

				foreach (ChipObject chip in layer.Value)
				{
					chip.IsVisible = changeValue;
				}
			}
		}

		/// <summary>
		/// 描画
		/// </summary>
		/// <param name="spriteBatch">スプライト描画クラス</param>
		/// <param name="mapchip">マップチップ</param>
		public void Draw(SpriteBatch spriteBatch, Texture2D mapchip, TextureAtlas textureAtlas)
		{
			// マップ描画
			foreach (KeyValuePair<string, List<ChipObject>> layer in this.chipObjectList)
			{
				// Playerレイヤ以外描画
				if (layer.Key == "Player")
				{
					// The Player layer holds only start markers and is not drawn.
					continue;
				}

				foreach (ChipObject chip in layer.Value)
				{
					// The single mapchip texture is used for every layer's chips.
					var texture = mapchip;

					// 魔法でブロック装飾を消すため別処理で書く
					if (chip.Type != BlockType.MirrorBlock && chip.Type != BlockType.LifeBlock)
					{
						// Mirror and life blocks are skipped here and painted in the second pass,
						// where damage decides whether and how they appear.
						chip.DrawRect(texture, spriteBatch, Vector2.Zero);
					}

					// 1レイヤ中の1ブロック単位で画像情報を作成
					if (this.firstWarpFlag || this.firstWarpAlphaCount > 0)
					{
						// The effect is drawn over each first-door bottom chip while the player is
						// at the door or the fade-out is still running.
						if (chip.Type == BlockType.WarpFirstDoorBottom)
						{
							// 描画する瞬間移動用の画像位置を生成
							int index = 0;
							// The frame is count / 4 wrapped at 14. Count 37 gives 9, moving the
							// source rectangle 360 px right; count 56 gives 14 % 14 = 0, frame 0.
							if (this.firstWarpEffectCount > 0 && (this.firstWarpEffectCount / 4) % 14 != 0)
							{
								index = (this.firstWarpEffectCount) / 4 % 14;
							}

							// 描画する瞬間移動エフェクトを生成
							SubTexture subTexture = textureAtlas.GetSubTexture("warp_first_effect.png");
							Rectangle rec = subTexture.ToRectangle();
							// Frames are 40 px wide from the subtexture's left edge and are drawn
							// 60 px above the chip.
							rec.Width = 40;
							rec.X = rec.X + (index * rec.Width);

							spriteBatch.Draw(textureAtlas.Texture, new Vector2(chip.Position.X, chip.Position.Y - 60), rec, Microsoft.Xna.Framework.Color.White * this.firstWarpAlphaRate);
						}
					}

					if (this.secondWarpFlag || this.secondWarpAlphaCount > 0)
					{
						if (chip.Type == BlockType.WarpSecondDoorBottom)
						{
							// 描画する瞬間移動用の画像位置を生成
							int index = 0;
							// The second door's effect has 24 frames; count 75 gives frame 18.
							if (this.secondWarpEffectCount > 0 && (this.secondWarpEffectCount / 4) % 24 != 0)
							{
								index = (this.secondWarpEffectCount) / 4 % 24;
							}

							// 描画する瞬間移動エフェクトを生成
							SubTexture subTexture = textureAtlas.GetSubTexture("warp_second_effect.png");
							Rectangle rec = subTexture.ToRectangle();
							rec.Width = 40;
							rec.X = rec.X + (index * rec.Width);

							spriteBatch.Draw(textureAtlas.Texture, new Vector2(chip.Position.X, chip.Position.Y - 60), rec, Microsoft.Xna.Framework.Color.White * this.secondWarpAlphaRate);
						}
					}
				}
			}

			// 画像の上にさに描画する部分
			foreach (KeyValuePair<string, List<ChipObject>> layer in this.chipObjectList)
			{
				// The second pass covers only the Game and Switch layers.
				if (layer.Key != "Game" && layer.Key != "Switch")
				{
					continue;
				}

				foreach (ChipObject chip in layer.Value)
				{
					// 魔法でブロック装飾を消すため別処理で書く
					if (chip.Type == BlockType.MirrorBlock || chip.Type == BlockType.LifeBlock)
					{
						var texture = mapchip;

						// Blocks whose Damage has passed MagicDamageMax are no longer drawn,
						// matching IsBlockEnable.
						if (chip.Damage <= AppData.Instance.MagicDamageMax)
						{
							chip.DrawRect(texture, spriteBatch, Vector2.Zero);

							// ミラーブロックの場合装飾を描画
							if (chip.Type == BlockType.MirrorBlock)
							{
								chip.DamageDraw(spriteBatch, textureAtlas, "hibi.png", Vector2.Zero);
							}
							else
							{
								chip.DamageDraw(spriteBatch, textureAtlas, "lifedamage.png", Vector2.Zero);
							}
						}
					}
				}
			}

			// エフェクト描画
			foreach (EffectObject effect in this.effectList.Values)
			{
				// Effects are drawn last, on top of all blocks.
				if (effect.AssetName == "bloken")
				{
					// The frame comes from remaining lifetime clamped to 0 to 2: Time 20 to 29
					// shows bloken3, 10 to 19 bloken2, and below 10 bloken1.
					int num = effect.Time / 10;
					if (num > 2)
					{
						num = 2;
					}
					else if (num < 0)
					{
						num = 0;
					}

					string effectStr = string.Format("bloken{0}.png", num + 1);
					SubTexture subTexture = textureAtlas.GetSubTexture(effectStr);
					Rectangle rect = subTexture.ToRectangle();

					Texture2D texture = textureAtlas.Texture;
					spriteBatch.Draw(texture, effect.Pos, rect, Microsoft.Xna.Framework.Color.White);
				}
				else if(effect.AssetName == "kira")
				{
					// The frame is remaining lifetime halved and zero-padded to two digits, e.g.
					// Time 41 gives kira_e_20.png, counting down as the effect ages.
					int num = effect.Time / 2;
					
					string checkString = string.Format("kira_e_{0:00}.png", num);
					SubTexture subTexture = textureAtlas.GetSubTexture(checkString);
					Rectangle rect = subTexture.ToRectangle();

					Texture2D texture = textureAtlas.Texture;
					spriteBatch.Draw(texture, effect.Pos, rect, Microsoft.Xna.Framework.Color.White);
				}
			}
		}

		/// <summary>
		/// プレイヤー下地形当たり判定したか
		/// </summary>
		/// <param name="player">プレイヤー</param>
		/// <returns>地形判定判定</returns>
		public bool GetBottomHitStatus(PlayerObject player)
		{
			// A player in Miss status never lands.
			if(player.animeStatus == PlayerObject.AnimeStatus.Miss)
			{
				return false;
			}

			bool hit = false;

			Vector2 foot = player.GetFootPosition();

			foreach (ChipObject chip in this.GetGroundEnumerator())
			{
				// Only visible solid chips whose top lies below the stored FallPosition count.
				if (chip.IsVisible && chip.Intersects(foot) && chip.Position.Y > player.FallPosition.Y)
				{
					// Snaps the player onto the chip's top edge and sets FallPosition 1 px above
					// the new foot point.
					player.Position.Y = chip.Position.Y - AppData.Instance.PlayerSize.Y;
					player.FallPosition = player.GetFootPosition() + new Vector2(0.0f, -1.0f);
					hit = true;
					// The first matching chip wins.
					break;
				}
			}

			return hit;
		}

		/// <summary>
		///  LifeBreaker生命体ブロック当たり判定と更新
		/// </summary>
		/// <param name="player">プレイヤー</param>
		public void LifeBlockUpdate(PlayerObject player)
		{
			Vector2 foot = player.GetFootPosition();

			foreach (ChipObject chip in this.GetGroundEnumerator())
			{
				// A life block takes one damage when the player lands on it (the status recorded
				// by GetLeftHitStatus was Fall and now is not), or when a jump has just begun and
				// the previous foot point lies inside it. GetGroundEnumerator drops disabled
				// blocks, so damage stops once IsBlockEnable fails.
				if (chip.IsVisible)
				{
					// 通常落下時のブロックに当たった瞬間のダメージ
					if ( (chip.Intersects(foot) && beforeStatus == PlayerObject.AnimeStatus.Fall && player.animeStatus != PlayerObject.AnimeStatus.Fall) ||
						 // ハネて下からブロックを壊した場合ダメージ
						 (beforeStatus != PlayerObject.AnimeStatus.Jump && player.animeStatus == PlayerObject.AnimeStatus.Jump && chip.Intersects(this.beforePosition))
					   )
					{
						if (chip.Type == BlockType.LifeBlock)
						{
							SoundManager.Instance.PlaySE(SeName.glass_hibi);
							chip.Damage += 1;
						}
					}
				}
			}

			// Stored for the next call's jump check and for JumpBlockLifeStatus.
			this.beforePosition = foot;
		}

		/// <summary>
		/// プレイヤー左地形当たり判定したか
		/// </summary>
		/// <param name="player">プレイヤー</param>
		/// <returns>地形判定判定</returns>
		public bool GetLeftHitStatus(PlayerObject player)
		{
			Vector2 left = player.GetLeftBodyPosition();
			// This recorded status is what LifeBlockUpdate later compares against.
			this.beforeStatus = player.animeStatus;

			foreach (ChipObject chip in this.GetGroundEnumerator())
			{
				if (chip.IsVisible && chip.Intersects(left))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// プレイヤー右地形当たり判定したか
		/// </summary>
		/// <param name="player">プレイヤー</param>
		/// <returns>地形判定判定</returns>
		public bool GetRightHitStatus(PlayerObject player)
		{
			Vector2 right = player.GetRightBodyPosition();

			foreach (ChipObject chip in this.GetGroundEnumerator())
			{
				if (chip.IsVisible && chip.Intersects(right))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// 頭上当たり判定
		/// </summary>
		/// <param name="position">判定を取りたいポジション</param>
		/// <returns>判定情報</returns>
		public bool GetTopHitStatus(Vector2 position)
		{
			return false;
		}

		/// <summary>
		/// ゴール地点との当たり判定
		/// </summary>
		/// <param name="player">プレイヤークラス</param>
		/// <returns>判定情報</returns>
		public bool GetGoalHitStatus(PlayerObject player)
		{
			// The goal only counts while the player stands on ground.
			if(!player.IsGround)
			{
				return false;
			}

			Vector2 center = player.GetCenterPosition();
	
			foreach(ChipObject door in this.GetBlockEnumerator(BlockType.Door))
			{
				//下に地形があるかの判定
				if( this.GetGroundEnumerator().Count(x => x.IsVisible && x.PositionIndex.X == door.PositionIndex.X
				&& x.PositionIndex.Y == door.PositionIndex.Y + 1) > 0 )
				{
					//ドアとの判定
					if (door.IsVisible && door.Intersects(center) && GetBottomHitStatus(player))
					{
						// GetBottomHitStatus in the check above also snaps the player onto the
						// ground as a side effect.
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// とげ地形当たり判定
		/// </summary>
		/// <param name="player">プレイヤー</param>
		/// <returns>地形判定判定</returns>
		public bool GetNeedleHitStatus(PlayerObject player)
		{
			Vector2 center = player.GetCenterPosition();

			foreach (ChipObject chip in this.GetBlockEnumerator(BlockType.Needle))
			{
				// Plain needles hurt whenever visible and containing the player's center.
				if (chip.Intersects(center) && chip.IsVisible)
				{
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// ミラーー設置针当たり判定
		/// </summary>
		/// <param name="player">プレイヤー</param>
		/// <returns>地形判定判定</returns>
		public bool GetMirrorNeedleHitStatus(PlayerObject player)
		{
			Vector2 center = player.GetCenterPosition();

			foreach (ChipObject chip in this.GetBlockEnumerator(BlockType.MirrorChangeNeedle))
			{
				// Mirror needles hurt only while IsMirror is false; LoadMapData sets them mirrored
				// and MagicAction toggles the flag.
				if (chip.Intersects(center) && chip.IsVisible && chip.IsMirror == false)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// 動くとげ地形当たり判定
		/// </summary>
		/// <param name="player">プレイヤー</param>
		/// <returns>地形判定判定</returns>
		public bool GetActionNeedleHitStatus(PlayerObject player)
		{
			Vector2 center = player.GetCenterPosition();

			foreach (ChipObject chip in this.GetBlockEnumerator(BlockType.ActionNeedleType))
			{
				// Moving needles hurt only during the Attack phase.
				if (chip.Intersects(center) && chip.IsVisible &&  this.mapNeedleActionType == NeedleActionType.Attack )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// バネブロックの上ダメージ動作
		/// </summary>
		/// <param name="player">プレイヤー</param>
		public void JumpBlockLifeStatus(PlayerObject player)
		{
			// Uses beforePosition from the last LifeBlockUpdate, so the order of these two calls
			// decides which foot point is tested.
			foreach (ChipObject chip in this.GetGroundEnumerator())
			{
				// 通常落下時のブロックに当たった瞬間のダメージ
				if (chip.IsVisible &&
					player.animeStatus == PlayerObject.AnimeStatus.Jump &&
					chip.Intersects(this.beforePosition) && chip.Type == BlockType.JumpBlock)
				{
					SoundManager.Instance.PlaySE(SeName.bane);
					// Subtracting the negated product adds PlayerJumpPower times JumpBlockRate to
					// jumpSpeed, e.g. 10 and 0.5 add 5. This happens on each call while the player
					// is in Jump status, once for each jump block containing the previous foot
					// point.
					player.jumpSpeed -= (AppData.Instance.PlayerJumpPower * (-AppData.Instance.JumpBlockRate));
				}
			}
		}

		/// <summary>
		/// スイッチブロック判定とブロック状態変更
		/// </summary>
		/// <param name="player">プレイヤー</param>
		public void SwitchHitUpdate(PlayerObject player)
		{
			Vector2 center = player.GetCenterPosition();

			foreach (ChipObject chip in this.GetBlockEnumerator(BlockType.Switch))
			{
				// 通常落下時のブロックに当たった瞬間のダメージ
				if (chip.IsVisible && chip.Intersects(center))
				{
					// The pressed switch disappears so it cannot trigger again, and the Switch
					// layer is shown.
					chip.IsVisible = false;
					this.changeSwitchLayerVisible(true);

					SoundManager.Instance.PlaySE(SeName.switch_push);

					// Blocks revealed by the switch may need the disappearing or needle timers;
					// both flags are only raised here, never cleared.
					foreach (ChipObject changeChip in this.GetBlockEnumerator(BlockType.ChangeVisibleBlock))
					{
						if(this.stageMap.Layer[changeChip.LayerID].Name == "Switch")
						{
							this.hiddenBlockMapFlg = true;
							break;
						}
					}

					foreach (ChipObject changeChip in this.GetBlockEnumerator(BlockType.ActionNeedleType))
					{
						if (this.stageMap.Layer[changeChip.LayerID].Name == "Switch")
						{
							this.changeUpBlockMapflg = true;
							break;
						}
					}

					// At most one switch reacts per call.
					break;
				}
			}
		}

		/// <summary>
		/// ワープ判定とワープ状態変更
		/// </summary>
		/// <param name="player">プレイヤー</param>
		public void WarpHitUpdate(PlayerObject player)
		{
			Vector2 center = player.GetCenterPosition();

			// Both bottom chips are required; when several exist, only the first of each is used.
			if (this.GetBlockEnumerator(BlockType.WarpFirstDoorBottom).Count() == 0 || this.GetBlockEnumerator(BlockType.WarpSecondDoorBottom).Count() == 0)
			{
				return;
			}

			ChipObject warpFirstBottomChip = this.GetBlockEnumerator(BlockType.WarpFirstDoorBottom).First();
			ChipObject warpSecondBottomChip = this.GetBlockEnumerator(BlockType.WarpSecondDoorBottom).First();

			if (warpFirstBottomChip.IsVisible && warpFirstBottomChip.Intersects(center))
			{
				// Entering one bottom door moves the player to the other door's top chip. That top
				// chip must exist, since First throws InvalidOperationException on an empty
				// sequence.
				player.Position = this.GetBlockEnumerator(BlockType.WarpSecondDoorTop).First().Position;
			}
			else if (warpSecondBottomChip.IsVisible && warpSecondBottomChip.Intersects(center))
			{
				player.Position = this.GetBlockEnumerator(BlockType.WarpFirstDoorTop).First().Position;
			}

			// A moved center means a warp happened, which plays the sound and sets jumpSpeed to
			// 2.5.
			if (!player.GetCenterPosition().Equals(center))
			{
				SoundManager.Instance.PlaySE(SeName.warp);
				player.jumpSpeed = 2.5f;
			}
		}

		/// <summary>
		/// ワープ判定とワープ状態変更
		/// </summary>
		/// <param name="player">プレイヤー</param>
		public void WarpEffectUpdate(PlayerObject player)
		{
			Vector2 center = player.GetCenterPosition();

			// All four door chips are required before any effect state changes.
			if (this.GetBlockEnumerator(BlockType.WarpFirstDoorTop).Count() == 0 
				|| this.GetBlockEnumerator(BlockType.WarpSecondDoorTop).Count() == 0
				|| this.GetBlockEnumerator(BlockType.WarpFirstDoorBottom).Count() == 0
				|| this.GetBlockEnumerator(BlockType.WarpSecondDoorBottom).Count() == 0 )
			{
				return;
			}

			ChipObject warpFirstTopChip = this.GetBlockEnumerator(BlockType.WarpFirstDoorTop).First();
			ChipObject warpSecondTopChip = this.GetBlockEnumerator(BlockType.WarpSecondDoorTop).First();
			ChipObject warpFirstBottomChip = this.GetBlockEnumerator(BlockType.WarpFirstDoorBottom).First();
			ChipObject warpSecondBottomChip = this.GetBlockEnumerator(BlockType.WarpSecondDoorBottom).First();

			// Points at mid-height on the player's left and right edges, tested along with the
			// center against both chips of each door.
			var playerLeftBottom = new Vector2(player.Position.X, player.Position.Y + AppData.Instance.PlayerSize.Y / 2);
			var playerRightBottom = new Vector2(player.Position.X + AppData.Instance.PlayerSize.X, player.Position.Y + AppData.Instance.PlayerSize.Y / 2);

			if (warpFirstTopChip.IsVisible && (warpFirstTopChip.Intersects(center) || warpFirstTopChip.Intersects(playerLeftBottom) || warpFirstTopChip.Intersects(playerRightBottom))
				|| ( warpFirstBottomChip.IsVisible && (warpFirstBottomChip.Intersects(center) || (warpFirstBottomChip.Intersects(playerLeftBottom) || warpFirstBottomChip.Intersects(playerRightBottom)))))
			{
				this.firstWarpFlag = true;

				// エフェクト画像更新
				if (this.firstWarpEffectCount < 60)
				{
					this.firstWarpEffectCount++;
				}
				else
				{
					this.firstWarpEffectCount = 0;
				}

				// Fades in by one step per call while the player is near: count 15 gives alpha
				// 0.5, and 30 or more gives 1.
				this.firstWarpAlphaCount = this.firstWarpAlphaCount > 30 ? 30 : this.firstWarpAlphaCount + 1;

				// 描画エフェクト更新
				this.firstWarpAlphaRate = this.warpEffectAlphaRate(this.firstWarpAlphaCount);
			}
			else
			{
				if (this.firstWarpEffectCount < 60)
				{
					this.firstWarpEffectCount++;
				}
				else
				{
					this.firstWarpEffectCount = 0;
				}

				// Fades out by one step per call once the player leaves; Draw keeps drawing while
				// the count is positive.
				this.firstWarpAlphaCount = this.firstWarpAlphaCount < 0 ? 0 : this.firstWarpAlphaCount - 1;

				this.firstWarpFlag = false;

				this.firstWarpAlphaRate = this.warpEffectAlphaRate(this.firstWarpAlphaCount);
			}

			if (warpSecondTopChip.IsVisible && (warpSecondTopChip.Intersects(center) || warpSecondTopChip.Intersects(playerLeftBottom) || warpSecondTopChip.Intersects(playerRightBottom)) 
				|| (warpSecondBottomChip.IsVisible && (warpSecondBottomChip.Intersects(center) || warpSecondBottomChip.Intersects(playerLeftBottom) || warpSecondBottomChip.Intersects(playerRightBottom))))
			{
				this.secondWarpFlag = true;

				// エフェクト画像更新
				if (this.secondWarpEffectCount < 75)
				{
					this.secondWarpEffectCount++;
				}
				else
				{
					this.secondWarpEffectCount = 0;
				}

				this.secondWarpAlphaCount = this.secondWarpAlphaCount > 30 ? 30 : this.secondWarpAlphaCount + 1;

				// 描画エフェクト更新
				this.secondWarpAlphaRate = this.warpEffectAlphaRate(this.secondWarpAlphaCount);
			}
			else
			{
				if (this.secondWarpEffectCount < 75)
				{
					this.secondWarpEffectCount++;
				}
				else
				{
					this.secondWarpEffectCount = 0;
				}

				this.secondWarpAlphaCount = this.secondWarpAlphaCount < 0 ? 0 : this.secondWarpAlphaCount - 1;

				this.secondWarpFlag = false;

				this.secondWarpAlphaRate = this.warpEffectAlphaRate(this.secondWarpAlphaCount);
			}
		}

		/// <summary>
		/// 魔法処理
		/// </summary>
		/// <param name="position">プレイヤー座標</param>
		/// <param name="direction">プレイヤーの向き</param>
		/// <param name="magicType">魔法のタイプ</param>
		public void MagicAction(Vector2 position, PlayerObject.Direction direction, PlayerObject.MagicType magicType)
		{
			foreach (KeyValuePair<string, List<ChipObject>> layer in this.chipObjectList)
			{
				// Magic only affects the Game and Switch layers.
				if (layer.Key != "Game" && layer.Key != "Switch")
				{
					continue;
				}

				// 画像の上にさに描画する部分
				foreach (ChipObject chip in layer.Value)
				{
					// 魔法でブロック装飾を消すため別処理で書く
					if (chip.Type == BlockType.MirrorBlock || chip.Type == BlockType.MirrorChangeNeedle)
					{
						if (chip.IsVisible)
						{
							var prePositionIndex = chip.PositionIndex;

							// The player's grid cell is the column under the body center and the
							// row half a chip below the feet, e.g. with 40 px chips, X 100 and
							// width 40 give column 120 / 40 = 3.
							var playerPosX = position.X + (AppData.Instance.PlayerSize.X / 2);
							var playerPosY = position.Y + AppData.Instance.PlayerSize.Y + (AppData.Instance.MapChipSize.Y / 2);

							int chipX = (int)(playerPosX / AppData.Instance.MapChipSize.X);
							int chipY = (int)(playerPosY / AppData.Instance.MapChipSize.Y);

							var positionIndex = new Point(chipX, chipY);

							switch (magicType)
							{
								case PlayerObject.MagicType.Left:
								case PlayerObject.MagicType.Right:
									// 近い左右判定
									if ((direction == PlayerObject.Direction.Left) == (prePositionIndex.X < positionIndex.X) && prePositionIndex.X != positionIndex.X)
									{
										if (chip.Type == BlockType.MirrorBlock)
										{
											// Reflects across the player's column, e.g. player
											// column 5 and block column 3 give 7.
											prePositionIndex.X = (2 * positionIndex.X) - prePositionIndex.X;
											chip.Damage += 1;
										}
										else
										{
											chip.IsMirror = !chip.IsMirror;
										}
									}
									break;
								case PlayerObject.MagicType.Up:
								case PlayerObject.MagicType.Down:
									// 近い上下判定
									if ((magicType == PlayerObject.MagicType.Up) == (prePositionIndex.Y <= positionIndex.Y) && prePositionIndex.Y != positionIndex.Y)
									{
										if (chip.Type == BlockType.MirrorBlock)
										{
											prePositionIndex.Y = (2 * positionIndex.Y) - prePositionIndex.Y;
											chip.Damage += 1;
										}
										else
										{
											chip.IsMirror = !chip.IsMirror;
										}

									}
									break;
							}

							// The new effect key is one more than the largest existing key, or 0
							// when there are none.
							int count = 0;
							if (this.effectList.Count >= 1)
							{
								count = this.effectList.Keys.Max() + 1;
							}

							// A block that moved and just reached MagicDamageMax + 1 gets the
							// break effect at its old pixel position. One that moved while still
							// within the maximum gets the sparkle at its new cell, at 40 px per
							// cell. Mirror needles never move, so they get neither.
							if (prePositionIndex != chip.PositionIndex && chip.Damage == (AppData.Instance.MagicDamageMax + 1) )
							{
								this.effectList.Add(count, new EffectObject(30, chip.Position, "bloken"));
							}
							else if (prePositionIndex != chip.PositionIndex && chip.Damage <= AppData.Instance.MagicDamageMax)
							{
								this.effectList.Add(count, new EffectObject(42, new Vector2(chip.PositionIndex.X * 40, chip.PositionIndex.Y * 40), "kira"));
							}

							// Applies the reflected index; for needles the index is unchanged.
							chip.UpdatePosition(prePositionIndex);
						}
					}
				}
			}
		}

		/// <summary>
		/// 地面のブロックをすべて取得
		/// </summary>
		/// <returns>地面のブロック情報</returns>
		public IEnumerable<ChipObject> GetGroundEnumerator()
		{
			// Evaluated lazily, so each enumeration re-reads the current lists,
			// visibility-independent types and damage; callers check IsVisible themselves.
			foreach (KeyValuePair<string, List<ChipObject>> layer in this.chipObjectList.Where(x => x.Key == "Game" || x.Key == "Switch"))
			{
				foreach (var chip in layer.Value)
				{
					if (this.IsGround(chip.Type) && this.IsBlockEnable(chip))
					{
						yield return chip;
					}
				}
			}
		}

		/// <summary>
		/// 指定ブロックのブロック情報をすべて取得
		/// </summary>
		/// <param name="type">指定ブロック</param>
		/// <returns>指定ブロック情報</returns>
		private IEnumerable<ChipObject> GetBlockEnumerator(BlockType type)
		{
			// Covers the same layers and matches only on type, with no visibility or damage
			// filter.
			foreach (KeyValuePair<string, List<ChipObject>> layer in this.chipObjectList.Where(x => x.Key == "Game" || x.Key == "Switch"))
			{
				foreach (var chip in layer.Value)
				{
					if (chip.Type == type)
					{
						yield return chip;
					}
				}
			}
		}

		/// <summary>
		/// ワープの透明度計算
		/// </summary>
		/// <param name="checkCount">カウント開始から経過している時間</param>
		/// <returns>透明度</returns>
		private float warpEffectAlphaRate(int checkCount)
		{
			// Linear from 0 to 1 over 30 steps, e.g. 15 gives 0.5; counts above 30 stay at 1.
			if(checkCount <= 30)
			{
				return (float)checkCount / 30.0f;
			}

			return 1.0f;
		}

		/// <summary>
		/// 消去処理
		/// </summary>
		public void Clear()
		{
		}
	}
}
