/*
 * Represents one map tile with its grid cell, atlas source rectangle, block type, damage count and
 * visibility. UpdatePosition records the previous pixel position and sets Amount to 1. Update then
 * lowers Amount by 0.1 per call, and every draw interpolates between the two positions, so a moved
 * tile slides into its new cell over about ten updates. Hit tests use the destination position,
 * not the drawn one, and NeedleAction sets the pixel position directly for ActionNeedleType tiles.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MireMex
{
    /// <summary>
    /// チップ制御用クラス.
    /// </summary>
    public class ChipObject : GameObject
    {
        /// <summary>
        /// 現在座標.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// 前回座標.
        /// </summary>
        public Vector2 FromPosition;

        /// <summary>
        /// 座標指標.
        /// </summary>
        public Point PositionIndex;

        /// <summary>
        /// 拡張ブロック種別.
        /// </summary>
        public BlockType Type { get; set; }

        /// <summary>
        /// レイヤーID.
        /// </summary>
        public int LayerID { get; set; }

        /// <summary>
        /// 切り出し矩形情報.
        /// </summary>
        public Rectangle SrcRect { get; set; }

        /// <summary>
        /// ダメージ数.
        /// </summary>
        public int Damage { get; set; }

        /// <summary>
        /// 移動補間量.
        /// </summary>
        public float Amount { get; set; }

        /// <summary>
        /// 可視フラグ.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// アニメーションフラグ.
        /// </summary>
        public bool IsAnimation { get; set; }

        /// <summary>
        /// ブラックボックスフラグ.
        /// </summary>
        public bool IsMirror { get; set; }


		// コンストラクタ
		public ChipObject(BlockType type, Point positionIndex, int layerID, Rectangle srcRect)
        {
            this.Type = type;
            this.LayerID = layerID;
            this.SrcRect = srcRect;
            this.IsVisible = true;
            this.IsMirror = false;

            // SetAnimationFlg reads Type, so Type must be assigned first.
            SetAnimationFlg();
            UpdatePosition(positionIndex);
            // UpdatePosition started a slide from the default (0,0); zeroing Amount afterwards
            // makes a new tile appear straight at its cell.
            this.Amount = 0.0f;
        }

        // 初期化
        public override void Initialize()
        {
            base.Initialize();
            
        }

        // 更新
        public override void Update()
        {
            if (this.Amount > 0.0f)
            {
                // From 1.0, steps of 0.1 reach 0 after about ten calls; Max keeps rounding from
                // pushing Amount below 0.
                Amount = MathHelper.Max(this.Amount - 0.1f, 0.0f);
            }
        }

        /// <summary>
        /// 座標をセットする.
        /// マップチップの座標サイズから取得して座標を計算する.
        /// </summary>
        /// <param name="positionIndex">座標指標を入力.</param>
        public void UpdatePosition(Point positionIndex)
        {
            Vector2 mapChipSize = new Vector2(AppData.Instance.MapChipSize.X, AppData.Instance.MapChipSize.Y);
            this.PositionIndex = positionIndex;
            this.FromPosition = this.Position;
            // For example, 32x32 chips and cell (3,5) give (96,160). FromPosition takes the
            // previous target, not the drawn position, so moving a tile mid-slide starts the new
            // slide from its old target.
            this.Position = new Vector2(this.PositionIndex.X, this.PositionIndex.Y) * mapChipSize;
            this.Amount = 1.0f;
        }

        /// <summary>
        /// 矩形描画.
        /// </summary>
        /// <param name="texture">Texture2D.</param>
        /// <param name="sprite">SpriteBatch.</param>
        /// <param name="offset">オフセット値.</param>
        public void DrawRect(Texture2D texture, SpriteBatch sprite, Vector2 offset)
        {
            if (this.IsVisible)
            {
                // Lerp goes from Position toward FromPosition by Amount: 1 draws at the old
                // position and 0 at the new. For example, Position (96,160), FromPosition (64,160)
                // and Amount 0.25 give X 88.
                Vector2 drawPos = Vector2.Lerp(this.Position, this.FromPosition, this.Amount);
                if (this.IsMirror)
                {
                    this.color = Color.Black;
                }
                else if (this.Type != BlockType.ChangeVisibleBlock)
                {
                    // These lines write the inherited color field, so the tint persists into later
                    // draws. A ChangeVisibleBlock that is not a mirror keeps whatever colour was
                    // last set on it.
                    this.color = Color.White;
                }

                sprite.Draw(texture, drawPos + offset, SrcRect, this.color);
            }

        }

        /// <summary>
        /// ダメージ描画.
        /// </summary>
        /// <param name="texture">Texture2D.</param>
        /// <param name="sprite">SpriteBatch.</param>
        /// <param name="offset">オフセット値.</param>
        public void DamageDraw(Texture2D texture, SpriteBatch sprite, Vector2 offset)
        {
            // ダメージ数が無い時は何もしない
            if ((this.Type != BlockType.MirrorBlock && this.Type != BlockType.LifeBlock) || this.Damage == 0)
            {
                // Only mirror and life blocks with a nonzero Damage get an overlay.
                return;
            }

            // 画像切り出し
            Rectangle clipRect = new Rectangle(){
                X = (Math.Min((this.Damage - 1), AppData.Instance.MagicDamageMax)) * AppData.Instance.MapChipSize.X,
                Y = 0,
                Width = AppData.Instance.MapChipSize.X,
                Height = AppData.Instance.MapChipSize.Y,
            };

            // 移動中にあわせて描画
            Vector2 drawPos = Vector2.Lerp(this.Position, this.FromPosition, this.Amount);

            // The damage sheet holds one chip-wide frame per level in a row, indexed by Damage - 1
            // capped at MagicDamageMax. With 32-pixel chips, Damage 3 starts at X 64, and every
            // Damage above MagicDamageMax + 1 reuses the last frame. The overlay uses the tile's
            // interpolated position, so it follows a slide.
            sprite.Draw(texture, drawPos + offset, clipRect, Color.White);
        }

        /// <summary>
        /// ダメージ描画.
        /// </summary>
        /// <param name="spriteBatch">画像制御クラスのインスタンス.</param>
        /// <param name="textureAtlas">テクスチャアトラス.</param>
        /// <param name="subTextureName">テクスチャ名.</param>
        /// <param name="offset">描画位置オフセット.</param>
        public void DamageDraw(SpriteBatch spriteBatch, TextureAtlas textureAtlas, string subTextureName, Vector2 offset)
        {
            // ダメージ数が無い時は何もしない
            if ((this.Type != BlockType.MirrorBlock && this.Type != BlockType.LifeBlock) || this.Damage == 0)
            {
                return;
            }

            // テキストの設定を取得
            Texture2D texture = textureAtlas.Texture;												// テクスチャアトラスを取得
            SubTexture subTexture = textureAtlas.GetSubTexture(subTextureName);						// テクスチャアトラスからテクスチャを取得
            Rectangle clipRect = subTexture.ToRectangle();	// テキストの矩形情報の取得

            Vector2 drawPos = Vector2.Lerp(this.Position, this.FromPosition, this.Amount);
            clipRect.Width = AppData.Instance.MapChipSize.X;
            // The frame is chosen as in the texture overload, but it is offset inside the named
            // sub-texture; only the width is narrowed to one chip, and the height stays the
            // sub-texture's.
            clipRect.X += (Math.Min((this.Damage - 1), AppData.Instance.MagicDamageMax)) * AppData.Instance.MapChipSize.X;

            spriteBatch.Draw(texture, drawPos + offset, clipRect, Color.White);
        }

        /// <summary>
        /// チップとの当たり判定.
        /// </summary>
        /// <param name="position">何かとの当たり判定処理をするオブジェクトの座標を入力.</param>
        /// <returns>true:あたっている false:あたっていない</returns>
        public bool Intersects(Vector2 position)
        {
            // Edges are inclusive, and the box uses the destination Position and the SrcRect size.
            // A 32-pixel tile at X 96 covers 96 through 128, so a point on a shared edge hits both
            // neighbouring tiles.
            if (this.Position.X <= position.X &&
                this.Position.X + SrcRect.Width >= position.X &&
                this.Position.Y <= position.Y &&
                this.Position.Y + SrcRect.Height >= position.Y)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// アニメーションをするかのフラグをセットする.
        /// </summary>
        private void SetAnimationFlg()
        {
            // The range tests depend on the declaration order of BlockType: every type declared
            // between each pair of bounds counts as animated.
            if ((this.Type >= BlockType.ActionNeedleType && this.Type <= BlockType.ActionNeedleTypeMove04) ||
                (this.Type >= BlockType.ActionNeedleTypeChangeRight && this.Type <= BlockType.ActionNeedleTypeChangeDown))
            {
                this.IsAnimation = true;
            }
            else
            {
                this.IsAnimation = false;
            }
        }

		/// <summary>
		/// 針のアクション動作をする.
		/// </summary>
		/// <param name="needleActionType">針アクション種別.</param>
		/// <param name="moveRate">アクションの割合(移動以外では利用しない).</param>
        public void NeedleAction(NeedleActionType needleActionType,double moveRate)
		{
			// Only ActionNeedleType tiles move here; other animated needle types are left as they
			// are. FromPosition and Amount are not touched, so the position set here is drawn
			// unchanged only once any slide has finished.
			if (this.Type == BlockType.ActionNeedleType)
			{
				switch (needleActionType)
				{
					case NeedleActionType.Attack:
						this.Position = new Vector2(this.PositionIndex.X * AppData.Instance.MapChipSize.X, this.PositionIndex.Y * AppData.Instance.MapChipSize.Y);
						break;
					case NeedleActionType.MoveUp:
						// With 32-pixel chips and cell Y 5, rate 0 gives Y 192, 0.25 gives 184 and
						// 1 gives 160, so the needle rises from one chip below its cell into the
						// cell.
						this.Position = new Vector2(this.PositionIndex.X * AppData.Instance.MapChipSize.X, this.PositionIndex.Y * AppData.Instance.MapChipSize.Y + AppData.Instance.MapChipSize.Y - (float)(AppData.Instance.MapChipSize.Y * moveRate));
						break;
					case NeedleActionType.MoveDown:
						// For the same cell, rate 0 gives 160 and 1 gives 192, the reverse of
						// MoveUp.
						this.Position = new Vector2(this.PositionIndex.X * AppData.Instance.MapChipSize.X, this.PositionIndex.Y * AppData.Instance.MapChipSize.Y + (float)(AppData.Instance.MapChipSize.Y * moveRate));
						break;
					case NeedleActionType.Stop:
						// Stop leaves the needle one chip below its cell, where MoveUp starts and
						// MoveDown ends.
						this.Position = new Vector2(this.PositionIndex.X * AppData.Instance.MapChipSize.X, this.PositionIndex.Y * AppData.Instance.MapChipSize.Y + AppData.Instance.MapChipSize.Y);
						break;
					default:
						break;
				}
			}
		}
    
    }
}
