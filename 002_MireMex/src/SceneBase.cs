/*
 * Base for game scenes. It reaches content, the graphics device and fading through the owning
 * SceneManager, and keeps a cache of textures keyed by path. Dispose frees the cached textures
 * first and then calls UnloadContent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
	public abstract class SceneBase : IDisposable
	{
		public SceneManager Owner { get; private set; }
		public Microsoft.Xna.Framework.Content.ContentManager Content { get { return Owner.Game.Content; } }
		public GraphicsDevice GraphicsDevice { get { return Owner.GraphicsDeviceManager.GraphicsDevice; } }
		public bool Initialized { get; set; }
		public bool IsDisposed { get; private set; }
		public bool IsLoadCompleted { get; set; }

		/// <summary>
		/// True while the owner reports any fade status other than None.
		/// </summary>
		public bool IsFadeEnabled { get { return Owner.FadeStatus != SceneManager.FadeType.None; } }

		public SceneBase(SceneManager owner)
		{
			this.Owner = owner;
		}

		/// <summary>
		/// Overrides should call this method. MainScene calls it at the end of its own Initialize.
		/// </summary>
		public virtual void Initialize(GameTime gameTime)
		{
			this.Initialized = true;
			this.IsLoadCompleted = false;
		}

		public virtual void LoadContent() { }

		public virtual void UnloadContent() { }

		public virtual void Update(GameTime gameTime) { }

		public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch) { }

		public virtual void SceneLoadingCheck()
		{
			IsLoadCompleted = true;
		}

		public void FadeIn()
		{
			Owner.FadeIn();
		}

		public void FadeOut()
		{
			Owner.FadeOut();
		}

		public virtual void OnFadeOutFinished() { }

		public virtual void OnFadeInFinished() { }
		

		public virtual void Dispose()
		{
			DisposeTextures();
			this.UnloadContent();
			this.IsDisposed = true;
		}

		#region Textureを管理する処理
		Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
		/// <summary>
		/// A null load is skipped without an error, so GetTexture on that path throws later. Adding
		/// the same path twice throws from Dictionary.Add.
		/// </summary>
		protected void AddTexture(string path)
		{
			var tex = Helper.LoadTexture2D(GraphicsDevice, path);
			if (tex != null)
			{
				textures.Add(path, tex);
			}
		}

		protected Texture2D GetTexture(string path)
		{
			// An unknown path throws KeyNotFoundException.
			return textures[path];
		}

		void DisposeTextures()
		{
			foreach (var kvp in textures)
			{
				// Textures already disposed are skipped, and the cache is then emptied.
				if (kvp.Value != null && !kvp.Value.IsDisposed)
				{
					kvp.Value.Dispose();
				}
			}
			textures.Clear();
		}
		#endregion
	}
}
