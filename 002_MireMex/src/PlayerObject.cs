/*
 * Runs the player character once per frame through Update. HandleInput reads buttons to cast
 * magic, walk and start jumps; UpdateAction applies vertical speed and gravity; UpdateAnimation
 * picks the animation state and plays footsteps. The flags IsGround, IsLeftHit and IsRightHit are
 * read here but set by callers, except that jumps and Miss clear IsGround. Casts are reported
 * through the MagicAction event, and Draw picks an atlas frame from the animation state and frame
 * counter. Initialize must run before Draw, and InitializeGame resets position, facing, speed and
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
	public class PlayerObject : GameObject
	{
		/// <summary>
		/// プレイヤーアニメーション情報.
		/// </summary>
		public enum AnimeStatus
		{

			/// <summary>
			/// 待機状態.
			/// </summary>
			Stand,

			/// <summary>
			/// 移動中.
			/// </summary>
			Move,

			/// <summary>
			/// 移動中(上昇).
			/// </summary>
			Jump,

			/// <summary>
			/// 移動中(落下)
			/// </summary>
			Fall,

			/// <summary>
			/// カコトル魔法(上).
			/// </summary>
			UpMagic,

			/// <summary>
			/// カコトル魔法(下).
			/// </summary>
			DownMagic,

			/// <summary>
			/// カコトル魔法(横).
			/// </summary>
			Magic,

			/// <summary>
			/// ゴール.
			/// </summary>
			Goal,

			/// <summary>
			/// ミス.
			/// </summary>
			Miss,
		}

		/// <summary>
		/// キャラ方向.
		/// </summary>
		public enum Direction
		{
			/// <summary>
			/// 左方向.
			/// </summary>
			Left,

			/// <summary>
			/// 右方向.
			/// </summary>
			Right,
		}
		
		/// <summary>
		/// 魔法の種類
		/// </summary>
		public enum MagicType
		{
			/// <summary>
			/// 左方向.
			/// </summary>
			Left,
			/// <summary>
			/// 右方向.
			/// </summary>
			Right,
			/// <summary>
			/// 上方向.
			/// </summary>
			Up,
			/// <summary>
			/// 下方向.
			/// </summary>
			Down,
		}

		/// <summary>
		/// 魔法の効果時間.
		/// </summary>
		private const short MagicEffectTime = 30;

		/// <summary>
		/// 座標.
		/// </summary>
		public Vector2 Position;

		/// <summary>
		/// 落下座標.
		/// </summary>
		public Vector2 FallPosition;

		/// <summary>
		/// 上昇スピード.
		/// </summary>
		public float jumpSpeed;

		/// <summary>
		/// アニメーション状態.
		/// </summary>
		public AnimeStatus animeStatus = AnimeStatus.Stand;

		/// <summary>
		/// アニメーションフレームカウンタ.
		/// </summary>
		public int animeFrame;

		/// <summary>
		/// 魔法のアニメーションフレームカウンタ.
		/// </summary>
		public short magicCount;

		/// <summary>
		/// 接地フラグ.
		/// </summary>
		public bool IsGround { get; set; }

		/// <summary>
		/// 左衝突フラグ.
		/// </summary>
		public bool IsLeftHit { get; set; }

		/// <summary>
		/// 右衝突フラグ.
		/// </summary>
		public bool IsRightHit { get; set; }

		/// <summary>
		/// 入力有効フラグ.
		/// </summary>
		public bool IsInputEnabled { get; set; }

		/// <summary>
		/// MagicAction.
		/// </summary>
		public event Action<Direction, MagicType> MagicAction;

		/// <summary>
		/// 初期位置ロードフラグ.
		/// </summary>
		public bool IsLoadObject { get; set; }

		/// <summary>
		/// テキスト描画に用いる、テクスチャアトラス.
		/// </summary>
		private TextureAtlas TextureAtlas { get; set; }

		/// <summary>
		/// グラフィックデバイス.
		/// </summary>
		private GraphicsDevice graphicsDevice;

		/// <summary>
		/// キャラ方向.
		/// </summary>
		private Direction direction = Direction.Right;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="graphicsDevice">グラフィックデバイスクラス.</param>
		/// <param name="defaultColor">初期カラー.</param>
		/// <param name="position">初期位置を指定.</param>
		public PlayerObject(GraphicsDevice graphicsDevice, Color defaultColor, Vector2 position)
		{
			this.graphicsDevice = graphicsDevice;
			this.textureList = new Dictionary<string, Texture2D>();
			this.color = defaultColor;
			this.Position = position;
			this.IsLoadObject = false;
			// FallPosition starts one pixel above the foot point. GetFootPosition reads AppData,
			// so AppData.Instance must exist before construction.
			this.FallPosition = this.GetFootPosition () + new Vector2 (0, -1);
		}

		/// <summary>
		/// テクスチャアトラスを生成し、描画に用いるテキストをキーにして画像を取得する.
		/// </summary>
		/// <remarks>初期化処理クラス.Gameの派生クラスのLoadContentにて利用する。</remarks>
		public override void Initialize()
		{
			// Draw and UnloadContent both use this atlas, and UnloadContent disposes it, so
			// Initialize must run before either.
			this.TextureAtlas = TextureAtlas.Load("Content/Graphic/Character/lukluk.xml", graphicsDevice);  
			base.Initialize ();
		}

		/// <summary>
		/// 初期化処理.
		/// </summary>
		/// <remarks>複数回処理が必要な際に、都度これを利用して再設定する.</remarks>
		/// <param name="position">Position.</param>
		public void InitializeGame(Vector2 position)
		{
			this.Position = position;
			this.direction = Direction.Right;
			// Forcing Stand resets animeFrame even when the status is already Stand.
			this.ChangeAnimationStatus(AnimeStatus.Stand, true);
			this.jumpSpeed = 0.0f;
			// Assigning null inside the class drops every subscriber, so listeners must subscribe
			// again after each reset.
			this.MagicAction = null;
		}

		/// <summary>
		/// コンテンツ読み込み.
		/// </summary>
		/// <param name="assetCodeList"></param>
		public override void LoadContent(List<string> assetCodeList)
		{
		}

		public override void UnloadContent()
		{
			this.TextureAtlas.Dispose();
			base.UnloadContent();
		}


		/// <summary>
		/// 処理.
		/// </summary>
		public override void Update()
		{
			// 入力のみ取得処理
			this.HandleInput();
			
			// アクション
			this.UpdateAction();
			
			// アニメーション更新
			this.UpdateAnimation();
			
		}
		
		/// <summary>
		/// 入力を更新.
		/// </summary>
		private void HandleInput()
		{
			if (!this.IsInputEnabled)
			{
				// 入力が禁止されているなら何もしない
				return;
			}

			//入力に応じてプレイヤー更新処理
			if (IsGround
			    && animeStatus == AnimeStatus.Stand)
			{ 
				// Casts are counted in the result only when WindowsDropPath is null. These tests
				// read the same button states as the branches below, so a frame with any magic
				// press adds exactly one.
				if (Game1.WindowsDropPath == null) 
				{
					if ( this.GetSideMagicInput () 
					    || this.GetUpMagicInput () 
					    || this.GetDownMagicInput ()) 
					{
						SaveData.Instance.CurrentResult.Magic += 1;
					}
				}

                // カコトルを実行
				if (this.GetSideMagicInput())
				{
					// Casting needs a grounded character in Stand. During the cast the status is
					// Magic, so another cast waits until magicCount has run down and Stand
					// returns. Side beats up, and up beats down, when buttons coincide.
					this.magicCount = MagicEffectTime;
					this.ChangeAnimationStatus(AnimeStatus.Magic);

                    // SE再生
                    SoundManager.Instance.PlaySE(SeName.magic01);

                    // カコトル実行イベント発火
                    if (this.MagicAction != null)
					{
						// direction here is the facing from before this frame's movement, which is
						// applied below.
						this.MagicAction(this.direction, (direction == Direction.Left) ? MagicType.Left : MagicType.Right);
					}
				}
				else if (this.GetUpMagicInput())
				{
					this.magicCount = MagicEffectTime;
					this.ChangeAnimationStatus(AnimeStatus.UpMagic);

                    // SE再生
                    SoundManager.Instance.PlaySE(SeName.magic01);

                    // カコトル実行イベント発火
                    if (this.MagicAction != null)
					{
						this.MagicAction(this.direction, MagicType.Up);
					}
				}
				else if (this.GetDownMagicInput())
				{
					this.magicCount = MagicEffectTime;
					this.ChangeAnimationStatus(AnimeStatus.DownMagic);

                    // SE再生
                    SoundManager.Instance.PlaySE(SeName.magic01);

                    // カコトル実行イベント発火
                    if (this.MagicAction != null)
					{
						this.MagicAction(this.direction, MagicType.Down);
					}
				}
			}

			// 左方向に移動
			if (!this.IsLeftHit && this.GetLeftInput())
			{
				// Left wins when both directions are held. The matching hit flag blocks a step
				// into a wall, and facing changes only when a step is taken.
				this.MoveX(-AppData.Instance.PlayerMoveSpeed);
				this.direction = Direction.Left;
			}
			else if (!IsRightHit && this.GetRightInput())	// 右方向に移動
			{
				this.MoveX(AppData.Instance.PlayerMoveSpeed);
				this.direction = Direction.Right;
			}
			
			// ジャンプ
			if (IsGround && this.GetJumpInput())
			{
				// Clearing IsGround here lets UpdateAction move the character up by the full jump
				// power in this same frame.
				IsGround = false;
				jumpSpeed = AppData.Instance.PlayerJumpPower;

                // SE再生
                SoundManager.Instance.PlaySE(SeName.jump01);
			}
		}

		/// <summary>
		/// 処理.
		/// </summary>
		private void UpdateAction()
		{
			// 浮いている状態なら
			if (!this.IsGround)
			{
				// 上に移動
				this.Position.Y -= this.jumpSpeed;

				// 上昇中
				if (this.jumpSpeed > 0.0f)
				{
					// 落下座標
					this.FallPosition = this.GetFootPosition();
				}
			}

			// 重力による更新処理
			this.UpdateGravity();
		}

		/// <summary>
		/// X方向に移動.
		/// </summary>
		/// <param name="move">移動する量.</param>
		private void MoveX(float move)
		{
			this.Position.X += move;
			// This keeps the sprite's left edge between 0 and ScreenSize.X - PlayerSize.X, so the
			// whole sprite stays on screen horizontally.
			this.Position.X = MathHelper.Clamp(this.Position.X, 0f, AppData.Instance.ScreenSize.X - AppData.Instance.PlayerSize.X);
		}

		/// <summary>
		/// アニメーションを更新.
		/// </summary>
		public void UpdateAnimation()
		{
			// アニメカウンタ上昇
			this.animeFrame++;
			
			// 魔法アニメーションカウンタ減少
			this.magicCount = Math.Max((Int16)(this.magicCount - 1), (Int16)0);

			// ゴール処理中、ミス処理中はアニメーションステータスを変えない
			if (this.animeStatus != AnimeStatus.Goal && this.animeStatus != AnimeStatus.Miss)
			{
            	// 移動キー入力に応じて
				if ((this.IsGround && (this.GetLeftInput() || this.GetRightInput())) || this.IsLoadObject)
				{
					// Status priority each frame: walking on the ground (or IsLoadObject) comes
					// first, then Jump while rising, then Fall while dropping, and Stand only when
					// magicCount is 0. At the apex, where jumpSpeed is exactly 0 in the air,
					// neither Jump nor Fall is chosen.
					this.ChangeAnimationStatus(AnimeStatus.Move);
				}
				else if (!this.IsGround && this.jumpSpeed > 0.0f)
				{
					this.ChangeAnimationStatus(AnimeStatus.Jump);
				}
				else if (!this.IsGround && this.jumpSpeed < 0.0f)
				{
					this.ChangeAnimationStatus(AnimeStatus.Fall);
				}
				else if (this.magicCount == 0)
				{
					// magicCount is set to 30 on the cast frame and is already decremented in that
					// frame's update, so a still, grounded character returns to Stand on the 30th
					// update, counting the cast frame. Entering Move resets animeFrame to 0 after
					// this method's increment, so the footstep check below sees 0 and footstep01
					// plays at once, then footstep02 at frame 20, footstep01 at 40, and so on.
					this.ChangeAnimationStatus(AnimeStatus.Stand);
				}
			}

            // 移動中は
            if (this.animeStatus == AnimeStatus.Move && (this.animeFrame % 20) == 0 && !this.IsLoadObject)
            {
                // 20フレームごとにSE再生
                SoundManager.Instance.PlaySE((this.animeFrame % 40) == 0 ? SeName.footstep01 : SeName.footstep02);
            }
		}

		/// <summary>
		/// 重力.
		/// </summary>
		private void UpdateGravity()
		{
			// Max makes PlayerGravityMax the lowest speed allowed, which caps the fall rate.
			// Gravity applies every frame, but a grounded negative result is zeroed, so a grounded
			// character keeps 0. For example, with a step of -0.5, a floor of -8 and a jump power
			// of 10, the speed goes 10, 9.5, 9 and so on, passes 0 and then holds at -8.
			this.jumpSpeed = MathHelper.Max(this.jumpSpeed + AppData.Instance.PlayerGravity, AppData.Instance.PlayerGravityMax);

			//着地したら上昇速度をリセット
			if (this.IsGround && this.jumpSpeed < 0)
			{
				this.jumpSpeed = 0;
			}
		}

		public override void Draw(SpriteBatch sprite)
		{
			
			Texture2D texture = TextureAtlas.Texture;												// テクスチャアトラスを取得
			string subTextureName = this.GetAnimeTextureName();		// 表示テキストと矩形情報文字列を取得
			SubTexture subTexture = this.TextureAtlas.GetSubTexture(subTextureName);						// テクスチャアトラスからテクスチャを取得
			Rectangle clipRect = subTexture.ToRectangle();	// テキストの矩形情報の取得

			SpriteEffects effect = (direction == Direction.Left) ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
			// Facing left flips the same clip horizontally; origin is zero and scale is 1, so the
			// flipped sprite occupies the same rectangle at Position.
			sprite.Draw ( texture, Position, clipRect, color, 0.0f, Vector2.Zero, 1.0f, effect, 0.0f);
		}

		/// <summary>
		/// プレイヤーアニメーションステータスを変更.
		/// </summary>
		/// <param name="status">Status.</param>
		/// <param name="isForce">強制フラグ.</param>
		public void ChangeAnimationStatus(AnimeStatus status, bool isForce = false)
		{
			if (this.animeStatus != status || isForce)
			{
				this.animeStatus = status;
				// Resetting animeFrame on every real change restarts the new animation from its
				// first frame; repeated calls with the same status leave it running unless forced.
				this.animeFrame = 0;

				// 落下アニメーションの場合は、落下座標を更新する
				if (status == AnimeStatus.Fall)
				{
					// FallPosition records the foot point at the moment falling begins;
					// UpdateAction also refreshes it on every rising frame.
					this.FallPosition = GetFootPosition();
				}
				// ミス状態にする
				else if (status == AnimeStatus.Miss)
				{
					this.IsGround = false;
					// Miss launches the character upward with the jump power. UpdateAnimation
					// never leaves Goal or Miss, so gravity then carries the character down while
					// the miss frame stays.
					this.jumpSpeed = AppData.Instance.PlayerJumpPower;
				}
			}
		}

		/// <summary>
		/// テクスチャアトラス内を探索.
		/// </summary>
		/// <returns>The anime texture name.</returns>
		private string GetAnimeTextureName()
		{
			string subTextureName = "";
			switch (this.animeStatus)
			{
				case AnimeStatus.Stand:
					// Stand cycles idle_01 to idle_07 for nine frames each, a 63-frame loop; for
					// example, animeFrame 20 gives 20 / 9 = 2, which shows idle_03.
					int standFrame = (this.animeFrame / 9 ) % 7;
					subTextureName = string.Format("idle_{0:00}.png", (standFrame + 1));
					break;
				case AnimeStatus.Move:
					// Move loops run_01 to run_08 for five frames each, 40 frames per loop.
					int moveFrame = (this.animeFrame / 5) % 8;
					subTextureName = string.Format("run_{0:00}.png", (moveFrame + 1));
					break;
				case AnimeStatus.Jump:
					// Jump plays jump_01 to jump_05 at two frames each, then holds jump_05 from
					// frame 8.
					int jumpFrame = Math.Min(this.animeFrame / 2, 4);
					subTextureName = string.Format("jump_{0:00}.png", (jumpFrame + 1));
					break;
				case AnimeStatus.Fall:
					// Fall adds no 1: frames 0 to 3 show jump_06, and then jump_07 holds.
					int fallFrame = Math.Min(6 + (this.animeFrame / 4), 7);
					subTextureName = string.Format("jump_{0:00}.png", fallFrame);
					break;
				case AnimeStatus.UpMagic:
					// Each cast animation shows 10 frames of two updates each and holds frame 10
					// from animeFrame 18.
					int upmagicFrame = Math.Min(this.animeFrame / 2, 9);
					subTextureName = string.Format("magic_u_{0:00}.png", (upmagicFrame + 1));
					break;
				case AnimeStatus.DownMagic:
					int downMagicFrame = Math.Min(this.animeFrame / 2, 9);
					subTextureName = string.Format("magic_d_{0:00}.png", (downMagicFrame + 1));
					break;
				case AnimeStatus.Magic:
					int magicFrame = Math.Min(this.animeFrame / 2, 9);
					subTextureName = string.Format("magic_s_{0:00}.png", (magicFrame + 1));
					break;
				case AnimeStatus.Goal:
					// Goal holds goal_08 from frame 70.
					int goalFrame = Math.Min(this.animeFrame / 10, 7);
					subTextureName = string.Format("goal_{0:00}.png", (goalFrame + 1));
					break;
				case AnimeStatus.Miss:
					subTextureName = "miss.png";
					break;
			}
			// A status with no case returns an empty name.
			return subTextureName;
		}
		
		/// <summary>
		/// ←入力を受け付ける.
		/// </summary>
		/// <returns>Left.</returns>
		private bool GetLeftInput()
		{
			// Walking accepts both the Push and Press states of the button.
			if( InputManager.GetStatus ( VirtualButtons.Left ) == InputState.Push ||
				InputManager.GetStatus ( VirtualButtons.Left ) == InputState.Press)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// →入力を受け付ける.
		/// </summary>
		/// <returns>Right.</returns>
		private bool GetRightInput()
		{
			if( InputManager.GetStatus ( VirtualButtons.Right ) == InputState.Push ||
				InputManager.GetStatus ( VirtualButtons.Right ) == InputState.Press)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// ジャンプ入力を受け付ける.
		/// </summary>
		/// <returns>Jump.</returns>
		private bool GetJumpInput()
		{
			// Up jumps on Push or Press, while B jumps only on Push; HandleInput also requires
			// IsGround.
			if( InputManager.GetStatus ( VirtualButtons.Up ) == InputState.Push ||
				InputManager.GetStatus ( VirtualButtons.Up ) == InputState.Press ||
				InputManager.GetStatus ( VirtualButtons.B  ) == InputState.Push )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 上のカコトル入力を受け付ける.
		/// </summary>
		/// <returns>Up.</returns>
		private bool GetUpMagicInput()
		{
			// Only the Push state counts here and for the other two cast buttons, unlike walking,
			// which also takes Press.
			if( InputManager.GetStatus ( VirtualButtons.Y ) == InputState.Push)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 下のカコトル入力を受け付ける.
		/// </summary>
		/// <returns>Down.</returns>
		private bool GetDownMagicInput()
		{
			if( InputManager.GetStatus ( VirtualButtons.A ) == InputState.Push)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 横のカコトル入力を受け付ける.
		/// </summary>
		/// <returns>Side.</returns>
		private bool GetSideMagicInput()
		{
			if( InputManager.GetStatus ( VirtualButtons.X ) == InputState.Push)
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// オブジェクトの中央位置を取得.
		/// </summary>
		/// <returns>The center position.</returns>
		public Vector2 GetCenterPosition()
		{
			return new Vector2()
			{
				X = this.Position.X + (AppData.Instance.PlayerSize.X / 2),
				Y = this.Position.Y + (AppData.Instance.PlayerSize.Y / 2),
			};
		}

		/// <summary>
		///  オブジェクトのおおよそ足元の位置を取得.
		/// </summary>
		/// <returns>The foot position.</returns>
		public Vector2 GetFootPosition()
		{
			// The foot point is the horizontal centre of the bottom edge; for example, Position
			// (100,200) with PlayerSize (32,48) gives (116,248).
			return new Vector2()
			{
				X = this.Position.X + (AppData.Instance.PlayerSize.X / 2),
				Y = this.Position.Y + (AppData.Instance.PlayerSize.Y),
			};
		}


		/// <summary>
		/// 壁判定用左腕の位置を取得.
		/// </summary>
		/// <returns>The left body position.</returns>
		public Vector2 GetLeftBodyPosition()
		{
			// 左腕の位置（左足すぐ上）の取得
			var pos = new Vector2()
			{
				X = -(AppData.Instance.PlayerMoveSpeed + 1.1f),
				Y = -1.0f, 
			};

			//足元だけだと判定が正しくないので
			//足元の位置に加算した位置を返す
			return this.GetFootPosition() + pos;
		}

		/// <summary>
		/// 壁判定用右腕の位置を取得.
		/// </summary>
		/// <returns>The right body position.</returns>
		public Vector2 GetRightBodyPosition()
		{
			// 右腕の位置（右足すぐ上）の取得
			var pos = new Vector2()
			{
				X = AppData.Instance.PlayerMoveSpeed + 1.1f,
				Y = -1.0f,
			};

			//足元だけだと判定が正しくないため
			//足元の位置に加算した位置を返す
			return this.GetFootPosition() + pos;
		}
	}
}
