/*
 * Runs one playable stage. Initialize loads the map into mapManager and places the player.
 * LoadContent loads textures and wires the draw, update and touch callbacks of the game and pause
 * UI managers. Update drives a small state machine held in stageStatus, moving between Playing,
 * Pause, Goal and Miss. A goal, a miss, and every pause choice except Cancel end in FadeOut.
 * OnFadeOutFinished then picks the next scene from stageStatus and nextScene. Save data is written
 * only while Game1.WindowsDropPath is null.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MireMex.Sprites;

namespace MireMex
{
	public class MainScene : SceneBase
	{
		public enum StageStatus
		{
			Ready,
			Playing,
			Goal,
			Miss,
			Pause,
		}

		#region 変数&プロパティ
		/// <summary>
		/// Zero-based stage index. It picks the entry in AppData.Instance.StageAssets and is shown
		/// to the player one higher.
		/// </summary>
		public int StageNumber { get; private set; }
		int areaNumber;
		int drawNumber;

		//ゲーム中のUIマネージャ
		UIManager uiManager;

		//ポーズ時のUIマネージャ
		UIManager pauseManager;

        //背景の管理
        MapManager mapManager;

		PlayerObject playerObject;

		/// <summary>
		/// Ready is never assigned here. Initialize sets Playing, and only Update and the pause
		/// handlers move it on from there.
		/// </summary>
		StageStatus stageStatus;

		/// <summary>
		/// Focused pause item, 0 to 3, in the order Retry, Cancel, StageSelect, Title.
		/// UpdateMenuSelect and the confirm array in PauseHandleInput use the same order.
		/// </summary>
		int menuIndex;

		//ファイル名が指定された時
		string fileName;

		TextureAtlas uiImages;

		/// <summary>
		/// Set by the Retry, StageSelect and Title choices. It is used only when a fade-out ends
		/// while stageStatus is neither Goal nor Miss.
		/// </summary>
		SceneBase nextScene;

		#endregion
		#region ロード関係
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="stageNumber"></param>
		/// <param name="fileName">ステージエディッタからの読み込みに使用</param>
		public MainScene(SceneManager owner, int stageNumber, int areaNumber, string fileName = null)
			: base(owner)
		{
			StageNumber = stageNumber;
			drawNumber = (stageNumber + 1);
			this.areaNumber = areaNumber;

			this.fileName = fileName;
		}

		public override void Initialize(GameTime gameTime)
		{
            this.mapManager = new MapManager(0);

			playerObject = GlobalResource.Player;
			// The lambda reads uiImages when it fires, not when it is attached, so the atlas has
			// to be loaded by the first magic action.
			playerObject.InitializeGame(AppData.Instance.PlayerStartPosition);
			playerObject.MagicAction += (direction, magicType) =>
			{
				mapManager.MagicAction(playerObject.Position, direction, magicType);
				SpriteManager.Add(new MagicEffect(magicType, playerObject.Position, uiImages));
			};

            // This must come after mapManager is created and the player is reset, because it loads
            // the map into that manager and replaces the player's start position.
            InitialStageData(StageNumber, gameTime);

			stageStatus = StageStatus.Playing;

			FadeIn();

			base.Initialize(gameTime);
		}

		/// <summary>
		/// ステージのデータを初期化
		/// </summary>
		/// <param name="stageNumber"></param>
		public void InitialStageData(int stageNumber,GameTime time)
		{
			// areaNumber is one-based here: area 1 reads map index 0.
			int selectArea = areaNumber - 1;

			Platinum.Map map = null;
			if (fileName == null)
			{
				string data = Helper.GetAppContent(AppData.Instance.StageAssets[stageNumber]);
				map = Helper.LoadMap(data, selectArea);
			}
			else
			{
				map = Helper.LoadMap(fileName, selectArea);
			}
			
			//マップデータの初期化
            mapManager.LoadMapData(map,time);
			// The position set in Initialize is passed in, and whatever mapManager returns becomes
			// the player's real start.
			playerObject.Position = mapManager.GetUserPosition(playerObject.Position);

		}

		public override void LoadContent()
		{
			AddTexture(GetBgAssetPath());					//背景画像追加
			AddTexture(GetPauseBgAssetPath());				//ポーズ時の背景画像の追加
			AddTexture(GetMapchipAssetPath());				//マップチップ用の画像を追加 

			uiImages = TextureAtlas.Load("Content/Graphic/UI/main_ui.xml",GraphicsDevice);

			uiManager = UIManager.InitializeUI("MainGame", this.Content, GraphicsDevice);	//UIマネージャの作成
			uiManager.AddDrawEvent("Screen", OnDrawScreen);									//背景、マップチップ、プレイヤーの描画用に使用
			uiManager.AddDrawEvent("StageText", OnDrawStageText);							//「XX面」の「XX面」の部分を描画する
			uiManager.AddDrawEvent("StageNumber", OnDrawStageNumber);						//「XX面」の「XX」の部分を描画する
			

			pauseManager = UIManager.InitializeUI("Pause", this.Content, GraphicsDevice);	//ポーズ時のマネージャ作成
			pauseManager.AddDrawEvent("PauseBG", OnDrawPauseBG);							//ポーズ時の背景(黒)の描画用
			pauseManager.AddUpdateEvent("PauseRetry_TurnOn", OnUpdateFocusItem);			//やり直し(選択)の点滅用
			pauseManager.AddUpdateEvent("PauseCancel_TurnOn", OnUpdateFocusItem);			//ステージ選択に戻る(選択)の点滅用
			pauseManager.AddUpdateEvent("PauseStageSelect_TurnOn", OnUpdateFocusItem);		//ステージ選択(選択)の点滅用
			pauseManager.AddUpdateEvent("PauseTitle_TurnOn", OnUpdateFocusItem);			//タイトルに戻る(選択)の点滅用

			pauseManager.AddTouchEvent("PauseRetry_TurnOff", OnTouchPauseRetry_TurnOff);	//やり直し(非選択)タッチ処理
			pauseManager.AddTouchEvent("PauseRetry_TurnOn", OnTouchPauseRetry_TurnOn);		//やり直し(選択)タッチ処理
			pauseManager.AddTouchEvent("PauseCancel_TurnOff", OnTouchPauseCancel_TurnOff);	//ステージ選択へ戻る(非選択)タッチ処理
			pauseManager.AddTouchEvent("PauseCancel_TurnOn", OnTouchPauseCancel_TurnOn);	//ステージ選択へ戻る(選択)タッチ処理
			pauseManager.AddTouchEvent("PauseStageSelect_TurnOff", OnTouchPauseStageSelect_TurnOff);//ステージ選択へ戻る(非選択)タッチ処理
			pauseManager.AddTouchEvent("PauseStageSelect_TurnOn", OnTouchPauseStageSelect_TurnOn);	//ステージ選択へ戻る(選択)タッチ処理
			pauseManager.AddTouchEvent("PauseTitle_TurnOff", OnTouchPauseTitle_TurnOff);	//タイトルへ戻る(非選択)タッチ処理
			pauseManager.AddTouchEvent("PauseTitle_TurnOn", OnTouchPauseTitle_TurnOn);		//タイトルへ戻る(選択)タッチ処理
			
			// Cancel is focused by default. stageStatus is not Pause at this point, so the next
			// call hides every pause part.
			menuIndex = 1;//ポーズ時のUIのレイアウト
			UpdatePauseLayout();//ポージを開いているかの処理

            // Background music is chosen by area, not by stage.
            SoundManager.Instance.PlayBGM(BgmName.GetArea(areaNumber));
		}

		public override void UnloadContent()
		{
			// SceneBase.Dispose calls this after it has already disposed the cached textures.
			uiImages.Dispose();
			uiManager.Dispose();
			pauseManager.Dispose();
		}
		#endregion
		#region ステージ進行
		#region アップデート
		public override void Update(GameTime gameTime)
		{
			if (stageStatus == StageStatus.Playing)
			{
				//一時的なスプライトの更新(演出用)
				SpriteManager.Update(gameTime);
                
				// Map, warp and switch updates run only while Playing, so a pause freezes the
				// stage while the pause menu keeps reading input.
				mapManager.Update(gameTime, false);
				HandleInput();

                this.mapManager.SwitchHitUpdate(this.playerObject);

				// A warp is checked only on the frame Down is first pushed, not while it is held.
				if (InputManager.GetStatus(VirtualButtons.Down) == InputState.Push)
				{
					this.mapManager.WarpHitUpdate(this.playerObject);
				}

				//ワープの演出(点滅する処理)
				mapManager.WarpEffectUpdate(playerObject);
			}
			else if (stageStatus == StageStatus.Pause)
			{
				PauseHandleInput();
			}

			//ポージの時以外
			if (stageStatus != StageStatus.Pause)
			{
				// The player still updates during Goal and Miss, so those animations keep playing.
				// UpdatePlayer turns off input in those states.
				UpdatePlayer();
			}

			//ゴールの演出部分(2秒後にフェードアウト)
			if (IsFadeEnabled == false)
			{
				if (playerObject.animeStatus == PlayerObject.AnimeStatus.Goal)
				{
					// FadeOut starts once the goal animation passes 120 frames. Because
					// IsFadeEnabled is then true, the call is not repeated on later frames.
					if (playerObject.animeFrame > 120)
					{
                        FadeOut();
					}
				}
			}

			// Both managers update every frame. Their parts stay hidden while not paused, but the
			// focus blink callbacks still run.
			uiManager.Update(gameTime, GraphicsDevice);
			pauseManager.Update(gameTime,GraphicsDevice);

			SaveErrorManager.Update();
		}

		private void HandleInput()
		{
			
			// Start toggles pause through the same path used by the on-screen pause handling.
			if (InputManager.GetStatus(VirtualButtons.Start) == InputState.Push)
			{
				OnTouchPause();
			}
			
		}

		private void PauseHandleInput()
		{
			if (InputManager.GetStatus(VirtualButtons.Start) == InputState.Push)
			{
				OnTouchPause();
				// Leaving at once stops a menu move or confirm from also being handled on the
				// frame that resumes play.
				return;
			}
            
            int menuMax = 4;

			if (InputManager.GetStatus(VirtualButtons.Up) == InputState.Push)
			{
				// The index wraps upward. For example, 1 goes to 0, and 0 goes to (0+3)%4 = 3.
				menuIndex = menuIndex >= 0 ? (menuIndex + (menuMax -1)) % menuMax : 0;
				UpdateMenuSelect(menuIndex);
				SoundManager.Instance.PlaySE_Select();
			}
			if (InputManager.GetStatus(VirtualButtons.Down) == InputState.Push)
			{
				// The index wraps downward. For example, 3 goes to (3+1)%4 = 0.
				menuIndex = menuIndex < 0 ? 1 : (menuIndex + 1) % menuMax;
				UpdateMenuSelect(menuIndex);
				SoundManager.Instance.PlaySE_Select();
			}
			if (InputManager.GetStatus(VirtualButtons.B) == InputState.Push)
			{
				//ポージの選択肢で決定を押したときの処理
				Action<UIPartObject, TouchPoint>[] menu = new Action<UIPartObject,TouchPoint>[]{
					OnTouchPauseRetry_TurnOn,
					OnTouchPauseCancel_TurnOn,
					OnTouchPauseStageSelect_TurnOn,
					OnTouchPauseTitle_TurnOn};

				// A fake Push touch with a null sender passes each handler's guard. None of them
				// reads sender.
				menu[menuIndex](null, new TouchPoint() { State = InputState.Push });
			}
		}

		

		/// <summary>
		/// プレイヤーの更新
		/// </summary>
		private void UpdatePlayer()
		{
			//ゴールの状態
			if (stageStatus == StageStatus.Playing)
			{
				// The goal is tested before any hazard, so touching the goal and a needle on the
				// same frame counts as a clear.
				if (mapManager.GetGoalHitStatus(playerObject))
				{
					playerObject.ChangeAnimationStatus(PlayerObject.AnimeStatus.Goal, false);
					stageStatus = StageStatus.Goal;

					SoundManager.Instance.PlaySE(SeName.clear);
				}
				else
				{
					// A miss is either a fall, as judged by GetPlayerDeadStatus, or a hit on any
					// of the three needle kinds.
					if (GetPlayerDeadStatus() ||
						mapManager.GetNeedleHitStatus(playerObject) ||
						mapManager.GetMirrorNeedleHitStatus(playerObject) ||
						mapManager.GetActionNeedleHitStatus(playerObject))
					{
						playerObject.ChangeAnimationStatus(PlayerObject.AnimeStatus.Miss, false);
						stageStatus = StageStatus.Miss;

						SoundManager.Instance.PlaySE(SeName.die01);
						// Starting the fade here makes OnFadeOutFinished restart the same stage,
						// because stageStatus is now Miss.
						FadeOut();

						//リプレイ中でない
						if (Game1.WindowsDropPath == null)
						{
							// On a miss the stage's magic count goes back to zero while the miss
							// count builds up across retries.
							SaveData.Instance.CurrentResult.Magic = 0;
							SaveData.Instance.CurrentResult.Miss += 1;
						}
					}
				}
			}

			// All collision flags are refreshed before playerObject.Update so the player moves
			// against this frame's map state.
			playerObject.IsGround = mapManager.GetBottomHitStatus(playerObject);
            mapManager.LifeBlockUpdate(playerObject);

            playerObject.IsLeftHit = this.mapManager.GetLeftHitStatus(playerObject);
            playerObject.IsRightHit = this.mapManager.GetRightHitStatus(playerObject);

			// Input is off in Goal and Miss, so the player can't move during those animations.
			playerObject.IsInputEnabled = stageStatus == StageStatus.Playing;
			playerObject.Update();

			//ジャンプブロックが別ブロックに変化するかしらた
			mapManager.JumpBlockLifeStatus(playerObject);
		}
		#endregion
		#region ポージ処理
		#region レイアウトの更新処理
		private void UpdatePauseLayout()
		{
			// Only the background and the PauseTitle part are handled here. The eight item parts
			// are set either by UpdateMenuSelect or by the hide branch below.
			bool isVisible = (stageStatus == StageStatus.Pause);
			
			pauseManager.OnUpdate("PauseBG", uiPart => { uiPart.IsVisible = isVisible; });
			pauseManager.OnUpdate("PauseTitle", uiPart => { uiPart.IsVisible = isVisible; });

			if (isVisible)
			{
				UpdateMenuSelect(menuIndex);
			}
			else
			{
				pauseManager.OnUpdate("PauseRetry_TurnOff", uiPart => { uiPart.IsVisible = isVisible; });
				pauseManager.OnUpdate("PauseRetry_TurnOn", uiPart => { uiPart.IsVisible = isVisible; });
				pauseManager.OnUpdate("PauseCancel_TurnOff", uiPart => { uiPart.IsVisible = isVisible; });
				pauseManager.OnUpdate("PauseCancel_TurnOn", uiPart => { uiPart.IsVisible = isVisible; });
				pauseManager.OnUpdate("PauseStageSelect_TurnOff", uiPart => { uiPart.IsVisible = isVisible; });
				pauseManager.OnUpdate("PauseStageSelect_TurnOn", uiPart => { uiPart.IsVisible = isVisible; });
				pauseManager.OnUpdate("PauseTitle_TurnOff", uiPart => { uiPart.IsVisible = isVisible; });
				pauseManager.OnUpdate("PauseTitle_TurnOn", uiPart => { uiPart.IsVisible = isVisible; });
			}
		}
		#region メニューの選択処理
		/// <summary>
		/// Each menu item is a TurnOff/TurnOn pair, and exactly one part of each pair is shown. For
		/// example, focusIndex 2 shows PauseStageSelect_TurnOn and the TurnOff parts of the other
		/// three items.
		/// </summary>
		private void UpdateMenuSelect(int focusIndex)
		{
			pauseManager.OnUpdate("PauseRetry_TurnOff", uiPart => { uiPart.IsVisible = (focusIndex != 0); });
			pauseManager.OnUpdate("PauseRetry_TurnOn", uiPart => { uiPart.IsVisible = (focusIndex == 0); });

			pauseManager.OnUpdate("PauseCancel_TurnOff", uiPart => { uiPart.IsVisible = (focusIndex != 1); });
			pauseManager.OnUpdate("PauseCancel_TurnOn", uiPart => { uiPart.IsVisible = (focusIndex == 1); });

			pauseManager.OnUpdate("PauseStageSelect_TurnOff", uiPart => { uiPart.IsVisible = (focusIndex != 2); });
			pauseManager.OnUpdate("PauseStageSelect_TurnOn", uiPart => { uiPart.IsVisible = (focusIndex == 2); });

			pauseManager.OnUpdate("PauseTitle_TurnOff", uiPart => { uiPart.IsVisible = (focusIndex != 3); });
			pauseManager.OnUpdate("PauseTitle_TurnOn", uiPart => { uiPart.IsVisible = (focusIndex == 3); });
		}

		private void OnUpdateFocusItem(UIPartObject sender, GameTime gameTime)
		{
			// Amount swings between 0 and 1 along a sine of 4 times the game time, repeating about
			// every 1.57 seconds.
			sender.Amount = ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4d) + 1f) * 0.5f;
		}
		#endregion

		#region ポーズしたときの項目処理
		/// <summary>
		/// Touching an item's TurnOff part only moves the focus to it. Touching the focused TurnOn
		/// part confirms it. Every touch handler accepts either a push or a repeat.
		/// </summary>
		private void OnTouchPauseRetry_TurnOff(UIPartObject sender, TouchPoint touch) 
		{
			//やり直しの選択状態にする
			if ((touch.State == InputState.Push) || (touch.Repeat == true))
			{
				menuIndex = 0;
				UpdateMenuSelect(menuIndex);
				SoundManager.Instance.PlaySE_Select();
			}
		}

		private void OnTouchPauseRetry_TurnOn(UIPartObject sender, TouchPoint touch) 
		{
			//やり直し
			if ((touch.State == InputState.Push) || (touch.Repeat == true))
			{
				SoundManager.Instance.PlaySE_Enter();
                if (fileName == null)
                {
                    SaveData.Instance.CurrentResult.Magic = 0;
                    // stageStatus stays Pause, so after FadeOut the last branch of
                    // OnFadeOutFinished switches to this new scene.
                    nextScene = new MainScene(Owner, StageNumber, areaNumber);
                }
                else 
                {
                    nextScene = new MainScene(Owner, StageNumber, areaNumber, fileName);
                }
                FadeOut();
            }
		}

		private void OnTouchPauseCancel_TurnOff(UIPartObject sender, TouchPoint touch) 
		{
			//キャンセルの選択状態にする
			if ((touch.State == InputState.Push) || (touch.Repeat == true))
			{
				menuIndex = 1;
				UpdateMenuSelect(menuIndex);
				SoundManager.Instance.PlaySE_Select();
			}
		}
		private void OnTouchPauseCancel_TurnOn(UIPartObject sender, TouchPoint touch) 
		{
			//キャンセル
			if ((touch.State == InputState.Push) || (touch.Repeat == true))
			{
				SoundManager.Instance.PlaySE_Enter();
				// OnTouchPause resumes play from Pause and also plays the cancel sound, so both
				// sounds play.
				OnTouchPause();
			}
		}

		private void OnTouchPauseStageSelect_TurnOff(UIPartObject sender, TouchPoint touch) 
		{
			//ステージ選択の選択状態にする
			if ((touch.State == InputState.Push) || (touch.Repeat == true))
			{
				menuIndex = 2;
				UpdateMenuSelect(menuIndex);
				SoundManager.Instance.PlaySE_Select();
			}
		}

		private void OnTouchPauseTitle_TurnOff(UIPartObject sender, TouchPoint touch) 
		{
			//タイトルの選択状態にする
			if ((touch.State == InputState.Push) || (touch.Repeat == true))
			{
				menuIndex = 3;
				UpdateMenuSelect(menuIndex);
				SoundManager.Instance.PlaySE_Select();
			}
		}

		private void OnTouchPauseStageSelect_TurnOn(UIPartObject sender, TouchPoint touch) 
		{
			//ステージ選択に戻る
			if ((touch.State == InputState.Push) || (touch.Repeat == true))
			{
				SoundManager.Instance.PlaySE_Enter();
				nextScene = new StageSelectScene(Owner, areaNumber);
                FadeOut();
            }
		}

		private void OnTouchPauseTitle_TurnOn(UIPartObject sender, TouchPoint touch) 
		{
			//タイトルへ戻る
			if ((touch.State == InputState.Push) || (touch.Repeat == true))
			{
				SoundManager.Instance.PlaySE_Enter();
				// The new title scene is built now but only entered when the fade-out finishes.
				nextScene = new TitleScene(Owner, false);
                FadeOut();
            }
		}
		#endregion
		#endregion

		private void OnTouchPause()
		{
			// This does nothing in Goal or Miss, so Start can't pause the game once the stage has
			// ended. Each pause opens with Cancel focused.
			if (stageStatus == StageStatus.Playing)
			{
				stageStatus = StageStatus.Pause;
				menuIndex = 1;
				UpdatePauseLayout();
			}
			else if (stageStatus == StageStatus.Pause)
			{
				SoundManager.Instance.PlaySE_Cancel();
				stageStatus = StageStatus.Playing;
				UpdatePauseLayout();
			}
		}
		#endregion

		#region プレイヤー状態を返す処理
		public bool GetPlayerDeadStatus()
		{
			// A Y of 560 or more counts as falling out of the stage.
			if (playerObject.Position.Y >= 560f)
			{
				return true;
			}
			return false;
		}
		#endregion

		#endregion

		#region 描画
		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			// The UI managers draw here with non-premultiplied blending. The screen, stage-number
			// and pause-background callbacks registered in LoadContent are attached to these
			// managers.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
				
			uiManager.Draw(gameTime, spriteBatch);
			pauseManager.Draw(gameTime, spriteBatch);

			spriteBatch.End();

            PlayingDraw(gameTime, spriteBatch);

			// This is drawn last, outside any Begin/End pair in this method.
			SaveErrorManager.Draw(gameTime, spriteBatch);
		}

        private void PlayingDraw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            if (stageStatus == StageStatus.Playing)
            {
                // Temporary effect sprites are drawn additively and only while Playing, so they
                // disappear during pause, goal and miss.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

                //一時的なスプライトの描画
                SpriteManager.Draw(gameTime, spriteBatch);

                spriteBatch.End();
            }
        }

		/// <summary>
		/// メインの画面を描画する
		/// </summary>
		/// <param name="spriteBatch"></param>
		void OnDrawScreen(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			//背景の描画
			spriteBatch.DrawBG(this.GetTexture(GetBgAssetPath()), Color.White);
			
			//マップの描画
            mapManager.Draw(spriteBatch, GetTexture(GetMapchipAssetPath()),uiImages);
			// In deferred mode, draw order follows call order: background first, then map, then
			// the player on top.
			playerObject.Draw(spriteBatch);
		}

		private void OnDrawStageText(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			Rectangle srcR = uiImages.GetSubTexture("stage.png").ToRectangle();
			Rectangle dstR = sender.GetRectangle();
			spriteBatch.Draw(uiImages.Texture, dstR, srcR, sender.DrawColor);
		}

		private void OnDrawStageNumber(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			// Two digits at minimum. For example, StageNumber 4 gives "05", which draws
			// number_00.png and then number_05.png, each one placed right after the width of the
			// glyph before it. StageNumber 99 gives three glyphs.
			char[] num = string.Format("{0:00}", StageNumber + 1).ToCharArray();

			Vector2 pos = new Vector2();
			Rectangle dstR = sender.GetRectangle();
			pos.X = dstR.X;
			pos.Y = dstR.Y;
			for (int s = 0; s < num.Length; ++s)
			{
				int lastN = num[s] - '0';
				string nfile = String.Format("number_{0:00}.png", lastN);
				//テクスチャから各キャラクターの描画位置の切り替え
				Rectangle srcR = uiImages.GetSubTexture(nfile).ToRectangle();
				spriteBatch.Draw(uiImages.Texture, pos, srcR, sender.DrawColor);
				pos.X += srcR.Width;
			}
		}

		/// <summary>
		/// ポージ画面時の背景描画
		/// </summary>
		/// <param name="spriteBatch"></param>
		private void OnDrawPauseBG(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			spriteBatch.DrawBG(GetTexture(GetPauseBgAssetPath()), Color.White);
		}
		#endregion

		#region Result
		private void CheckBestRecordData()
		{
			//リプレイ中
			if(Game1.WindowsDropPath != null)
			{
				return;
			}

            // With no record yet, the current result is stored as the record with StageNumber set.
            // Otherwise Magic and Miss are each kept at their own lowest value, so the record can
            // mix two runs.
            var result = SaveData.Instance.GetStageBestResult(StageNumber);

			//ない
			if (result == null)
			{
				result = SaveData.Instance.CurrentResult;
				result.StageNumber = StageNumber;
				SaveData.Instance.StageBestData.Add(result);
			}

			//更新
			if (SaveData.Instance.CurrentResult.Magic < result.Magic)
			{
				result.Magic = SaveData.Instance.CurrentResult.Magic;
			}
			if (SaveData.Instance.CurrentResult.Miss < result.Miss)
			{
				result.Miss = SaveData.Instance.CurrentResult.Miss;
			}
		}
		#endregion

		#region 次シーンに移行するフェード
		public override void OnFadeInFinished()
		{
			base.OnFadeInFinished();
		}

		public override void OnFadeOutFinished()
		{
			if (stageStatus == StageStatus.Goal)
			{
				// Clearing stage index 4 unlocks at least 5. Math.Max keeps a replay of an earlier
				// stage from lowering the unlock.
				int p = (StageNumber + 1);
				SaveData.Instance.SelectStageMax = Math.Max(SaveData.Instance.SelectStageMax, p);
				if (Game1.WindowsDropPath == null)
				{
					// This is checked before the record is updated, so a change caused by this
					// clear can be detected below.
					bool noAreaMiss = GetAreaNoMissCheck();
					var result = SaveData.Instance.CurrentResult;
					// The best result is fetched before CheckBestRecordData changes the record,
					// and it is null on a first clear.
					var bestResult = SaveData.Instance.GetStageBestResult(StageNumber);
					Owner.ChangeScene(new ResultScene(Owner, StageNumber, areaNumber, result, bestResult));
					CheckBestRecordData();
					bool changeNoMiss = GetAreaNoMissCheck();
					// The dialog flag is set only when this clear turns the no-miss condition from
					// false to true and the flag is not already set.
					if (!SaveData.Instance.IsHiddenAreaDialog && !noAreaMiss)
					{
						if (changeNoMiss)
						{
							SaveData.Instance.IsHiddenAreaDialog = true;
						}
					}
					SaveData.Instance.SaveXML(SaveData.FileName);
				}
				else
				{
					Owner.ChangeScene(new ResultScene(Owner, StageNumber, areaNumber, null, null));
				}
			}
			else if (stageStatus == StageStatus.Miss)
			{
				// A miss restarts the same stage. In replay mode the same file is reloaded.
				if (Game1.WindowsDropPath == null)
				{
					Owner.ChangeScene(new MainScene(Owner, StageNumber, areaNumber));
				}
				else
				{
					Owner.ChangeScene(new MainScene(Owner, StageNumber, areaNumber, this.fileName));
				}
			}
			else
			{
				Owner.ChangeScene(nextScene);
			}
			// Effect sprites are cleared on every exit path so none carry over into the next
			// scene.
			SpriteManager.Clear();
		}

		private bool GetAreaNoMissCheck()
		{
			bool[] noMiss = new bool[6];
			for (int i = 0; i < noMiss.Length; ++i)
			{
				// Block i covers stage indices i*10 to i*10+9. For example, i=2 checks 20 to 29.
				int startNo = i * 10;
				int endNo = startNo + 9;
				int total = SaveData.Instance.GetAreaMissTotal(startNo, endNo);
				noMiss[i] = (total == 0);
			}

			//5つ以上クリアしている
			return noMiss.Count(x => x) >= 5;
		}
		#endregion

        #region アセット関係
        private string GetBgAssetPath()
        {
            // For example, area 3 gives Content/Graphic/UI/area_03_bg.dds.
            return string.Format("Content/Graphic/UI/area_{0:00}_bg.dds", this.areaNumber);
        }

        private string GetPauseBgAssetPath()
        {
            return "Content/Graphic/UI/pause_bg.dds";
        }

        private string GetMapchipAssetPath()
        {
            int selectArea = areaNumber - 1;
            // Only the source's file name is kept, with a .png extension. For example, a source of
            // chips/forest.tsx gives forest.png under Content/Map.
            string filename = System.IO.Path.GetFileNameWithoutExtension(AppData.Instance.MapChipTable[selectArea].Source) + ".png";
            return System.IO.Path.Combine("Content/Map", filename);
        }
        #endregion


    }
}
