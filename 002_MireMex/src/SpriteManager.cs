/*
 * Holds every active sprite in one static list: Add initializes a sprite and appends it, and
 * Update and Draw walk the list once per frame. Sprites that disposed themselves during the update
 * pass are removed right after it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MireMex.Sprites;

namespace MireMex {
public class SpriteManager
{
	static List<SpriteBase> list = new List<SpriteBase>();
	/// <summary>
	/// Cached so the per-frame RemoveAll reuses one delegate instead of allocating a new one each
	/// frame.
	/// </summary>
	static Predicate<SpriteBase> disposeSpriteMatch = new Predicate<SpriteBase>(DisposeSpriteMatch);

	public static void Add(SpriteBase sprite)
	{
		sprite.Initialize();
		list.Add(sprite);
	}

	public static void Clear()
	{
		foreach (var sprite in list) {
			sprite.Dispose();
		}
		list.Clear();
	}

	static bool DisposeSpriteMatch(SpriteBase sprite)
	{
		return sprite.IsDisposed;
	}

	public static void Update(GameTime gameTime)
	{
		foreach (var sprite in list) {
			sprite.Update(gameTime);
		}
		// Removal runs after the loop because changing the list inside the foreach throws; for the
		// same reason, a sprite must not call Add from its own Update or Draw.
		list.RemoveAll(disposeSpriteMatch);
	}

	public static void Draw(GameTime gameTime, SpriteBatch spriteBatch)
	{
		foreach (var sprite in list) {
			sprite.Draw(gameTime, spriteBatch);
		}
	}
}
}
