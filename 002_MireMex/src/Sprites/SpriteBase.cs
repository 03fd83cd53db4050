/*
 * Common state and default behaviour for the sprites that SpriteManager runs: an optional atlas
 * image drawn centred on Position with Rotation, Alpha and Scale. Initialize and Dispose only set
 * flags. SpriteManager reads IsDisposed to drop a sprite, so subclasses end their life by calling
 * Dispose.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex.Sprites {
public abstract class SpriteBase
{
	public TextureAtlas Atlas;
	public string AtlasName;

	public Vector2 Position;
	public Vector2 Gravity;

	public float Rotation;
	/// <summary>
	/// Alpha and Scale default to 0, so a sprite drawn by the base Draw is invisible until both are
	/// set.
	/// </summary>
	public float Alpha;
	public float Scale;

	public bool IsInitialized { get; private set; }
	public bool IsDisposed { get; private set; }

	public bool IsEnable { get; set; }
	public bool IsVisible { get; set; }

	/// <summary>
	/// Both the base Draw and MagicEffect.Draw return early unless this holds, so a sprite with no
	/// atlas is skipped rather than failing.
	/// </summary>
	protected bool IsDrawEnable {
		get {
			return Atlas != null && IsVisible && !IsDisposed;
		}
	}

	public SpriteBase()
	{
		this.IsEnable = true;
		this.IsVisible = true;
	}

	public virtual void Initialize()
	{
		this.IsInitialized = true;
	}

	/// <summary>
	/// Overrides must call this base method; otherwise IsDisposed stays false and SpriteManager
	/// keeps updating the sprite.
	/// </summary>
	public virtual void Dispose()
	{
		this.IsDisposed = true;
	}

	public virtual void Update(GameTime gameTime)
	{

	}

	public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
	{
		if (this.IsDrawEnable == false) {
			return;
		}

		var texture = this.Atlas.Texture;
		var subtexture = this.Atlas.GetSubTexture(this.AtlasName);
		var rect = subtexture.ToRectangle();

		var color = new Color(1.0f, 1.0f, 1.0f, this.Alpha);
		// Using half the source size as the origin makes Position the image's centre, so rotation
		// and scaling pivot there.
		var origin = new Vector2(rect.Width, rect.Height) * 0.5f;
		spriteBatch.Draw(texture, Position, rect, color, this.Rotation, origin, this.Scale, SpriteEffects.None, 0.0f);

	}
}
}
