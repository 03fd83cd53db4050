/*
 * A one-shot directional sweep over the screen area on one side of a given position. The
 * constructor picks that area from the direction, then builds four curves for the drawn
 * rectangle's X, Y, width and height as Amount runs from 0 to 1. The rectangle grows out of one
 * edge of the area, fills it at 0.5, and then collapses onto the opposite edge. Update advances
 * Amount and disposes the effect at 1, and Draw stretches a direction-specific atlas image over
 * the current rectangle, flipping it for Down and Right.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex.Sprites {
public class MagicEffect : SpriteBase
{
	/// <summary>
	/// Progress of the sweep, from 0 at creation to 1 when the effect disposes itself; every curve
	/// is evaluated at this value.
	/// </summary>
	public float Amount { get; set; }

	public PlayerObject.MagicType MagicType { get; private set; }
	public Rectangle Region { get; private set; }
	/// <summary>
	/// Flip applied in Draw, so one vertical and one horizontal image serve both directions on
	/// their axis.
	/// </summary>
	SpriteEffects Effect { get; set; }
	Curve rectX = new Curve();
	Curve rectY = new Curve();
	Curve rectW = new Curve();
	Curve rectH = new Curve();

	public MagicEffect(PlayerObject.MagicType magicType, Vector2 position, TextureAtlas atlas)
	{
		this.MagicType = magicType;
		this.Region = GetMagicRegion(position, magicType);
		this.Atlas = atlas;

		// Up starts as a zero-height strip on the region's bottom edge and ends as one on its top
		// edge, so the band travels upward.
		if (magicType == PlayerObject.MagicType.Up) {
			Effect = SpriteEffects.None;
			rectX.Keys.Add(new CurveKey(0.0f, Region.X));
			rectY.Keys.Add(new CurveKey(0.0f, Region.Y + Region.Height));
			rectW.Keys.Add(new CurveKey(0.0f, Region.Width));
			rectH.Keys.Add(new CurveKey(0.0f, 0));

			rectX.Keys.Add(new CurveKey(1.0f, Region.X));
			rectY.Keys.Add(new CurveKey(1.0f, Region.Y));
			rectW.Keys.Add(new CurveKey(1.0f, Region.Width));
			rectH.Keys.Add(new CurveKey(1.0f, 0));
		} else if (magicType == PlayerObject.MagicType.Down) {
			// Down mirrors Up: it starts as a zero-height strip on the top edge and ends on the
			// bottom edge.
			Effect = SpriteEffects.FlipVertically;
			rectX.Keys.Add(new CurveKey(0.0f, Region.X));
			rectY.Keys.Add(new CurveKey(0.0f, Region.Y));
			rectW.Keys.Add(new CurveKey(0.0f, Region.Width));
			rectH.Keys.Add(new CurveKey(0.0f, 0));

			rectX.Keys.Add(new CurveKey(1.0f, Region.X));
			rectY.Keys.Add(new CurveKey(1.0f, Region.Y + Region.Height));
			rectW.Keys.Add(new CurveKey(1.0f, Region.Width));
			rectH.Keys.Add(new CurveKey(1.0f, 0));

		} else if (magicType == PlayerObject.MagicType.Left) {
			// Left starts as a zero-width strip at the region's right edge and ends at its left
			// edge.
			Effect = SpriteEffects.None;
			rectX.Keys.Add(new CurveKey(0.0f, Region.X + Region.Width));
			rectY.Keys.Add(new CurveKey(0.0f, Region.Y));
			rectW.Keys.Add(new CurveKey(0.0f, 0));
			rectH.Keys.Add(new CurveKey(0.0f, Region.Height));

			rectX.Keys.Add(new CurveKey(1.0f, Region.X));
			rectY.Keys.Add(new CurveKey(1.0f, Region.Y));
			rectW.Keys.Add(new CurveKey(1.0f, 0));
			rectH.Keys.Add(new CurveKey(1.0f, Region.Height));
		} else if (magicType == PlayerObject.MagicType.Right) {
			// Right starts as a zero-width strip at the region's left edge and ends at its right
			// edge.
			Effect = SpriteEffects.FlipHorizontally;
			rectX.Keys.Add(new CurveKey(0.0f, Region.X));
			rectY.Keys.Add(new CurveKey(0.0f, Region.Y));
			rectW.Keys.Add(new CurveKey(0.0f, 0));
			rectH.Keys.Add(new CurveKey(0.0f, Region.Height));

			rectX.Keys.Add(new CurveKey(1.0f, Region.X + Region.Width));
			rectY.Keys.Add(new CurveKey(1.0f, Region.Y));
			rectW.Keys.Add(new CurveKey(1.0f, 0));
			rectH.Keys.Add(new CurveKey(1.0f, Region.Height));
		}

		// Midpoint keys, common to all directions, give the full region at Amount 0.5. For a
		// direction outside the four, these are the only keys and the region is Rectangle.Empty.
		rectX.Keys.Add(new CurveKey(0.5f, Region.X));
		rectY.Keys.Add(new CurveKey(0.5f, Region.Y));
		rectW.Keys.Add(new CurveKey(0.5f, Region.Width));
		rectH.Keys.Add(new CurveKey(0.5f, Region.Height));
	}
	public override void Update(GameTime gameTime)
	{
		// Steps of 0.02 reach 1 after 50 updates, and Math.Min pins the value at exactly 1.0f so
		// the equality test below fires.
		Amount = Math.Min(Amount + 0.02f, 1.0f);

		if (Amount == 1.0f) {
			this.Dispose();
		}
		base.Update(gameTime);
	}

	public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
	{
		if (this.IsDrawEnable == false) {
			return;
		}

		var texture = this.Atlas.Texture;
		var atlasName = this.GetAtlasName();
		var subtexture = this.Atlas.GetSubTexture(atlasName);
		var rect = subtexture.ToRectangle();
		var destRect = GetDestRect();

		// Unlike SpriteBase.Draw, Alpha and Scale are not applied here; the size comes only from
		// the destination rectangle, and the zero origin pivots rotation on its top-left corner.
		var color = Color.White;
		spriteBatch.Draw(texture, destRect, rect, color, this.Rotation, Vector2.Zero, this.Effect, 0.0f);

	}

	Rectangle GetDestRect()
	{
		// The int casts truncate each curve value toward zero, so fractional positions and sizes
		// lose their fraction.
		return new Rectangle {
			X = (int)rectX.Evaluate(Amount),
			Y = (int)rectY.Evaluate(Amount),
			Width = (int)rectW.Evaluate(Amount),
			Height = (int)rectH.Evaluate(Amount)
		};
	}

	Rectangle GetMagicRegion(Vector2 position, PlayerObject.MagicType magicType)
	{
		if (magicType == PlayerObject.MagicType.Up) {
			return GetUpMagicRegion(position);
		} else if (magicType == PlayerObject.MagicType.Down) {
			return GetDownMagicRegion(position);
		} else if (magicType == PlayerObject.MagicType.Left) {
			return GetLeftMagicRegion(position);
		} else if (magicType == PlayerObject.MagicType.Right) {
			return GetRightMagicRegion(position);
		} else {
			return Rectangle.Empty;
		}
	}

	/// <summary>
	/// Spans from the screen's left edge to the player's horizontal centre: with position.X 100 and
	/// a player width of 32, Width is 100 + 16 = 116.
	/// </summary>
	Rectangle GetLeftMagicRegion(Vector2 position)
	{
		return new Rectangle {
			X = 0,
			Y = 0,
			Width = (int)position.X + AppData.Instance.PlayerSize.X / 2,
			Height = AppData.Instance.ScreenSize.Y
		};
	}

	/// <summary>
	/// Starts where the Left region ends and runs to the right screen edge: with a screen width of
	/// 960 and the same numbers, X is 116 and Width is 844.
	/// </summary>
	Rectangle GetRightMagicRegion(Vector2 position)
	{
		return new Rectangle {
			X = (int)position.X + AppData.Instance.PlayerSize.X / 2,
			Y = 0,
			Width = AppData.Instance.ScreenSize.X - ((int)position.X + AppData.Instance.PlayerSize.X / 2),
			Height = AppData.Instance.ScreenSize.Y,
		};
	}

	/// <summary>
	/// Runs from the top of the screen down to position.Y plus the player height plus half a map
	/// chip height: 200 + 32 + 16 gives a Height of 248.
	/// </summary>
	Rectangle GetUpMagicRegion(Vector2 position)
	{
		return new Rectangle {
			X = 0,
			Y = 0,
			Width = AppData.Instance.ScreenSize.X,
			Height = (int)(position.Y + AppData.Instance.PlayerSize.Y + AppData.Instance.MapChipSize.Y / 2),
		};
	}

	/// <summary>
	/// Begins at the line where the Up region ends; with that line at 248 and a screen height of
	/// 544, Height is 544 - 248 + 1 = 297.
	/// </summary>
	Rectangle GetDownMagicRegion(Vector2 position)
	{
		return new Rectangle {
			X = 0,
			Y = (int)(position.Y + AppData.Instance.PlayerSize.Y + AppData.Instance.MapChipSize.Y / 2),
			Width = AppData.Instance.ScreenSize.X,
			Height = AppData.Instance.ScreenSize.Y - (int)(position.Y + AppData.Instance.PlayerSize.Y + AppData.Instance.MapChipSize.Y / 2) + 1,
		};
	}

	/// <summary>
	/// Up and Down share the vertical image, and Left and Right share the horizontal one; any other
	/// direction throws ArgumentException, which surfaces from Draw.
	/// </summary>
	string GetAtlasName()
	{
		switch (this.MagicType) {
			case PlayerObject.MagicType.Up:
			case PlayerObject.MagicType.Down:
				return "MagicTextureV.png";
			case PlayerObject.MagicType.Left:
			case PlayerObject.MagicType.Right:
				return "MagicTextureH.png";
			default:
				throw new ArgumentException();
		}
	}
}
}
