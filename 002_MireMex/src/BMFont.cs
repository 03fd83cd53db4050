/*
 * Loads a bitmap font from either the binary format, detected by its first three bytes, or XML,
 * then creates one texture per font page and uses them to draw or measure strings. Load fills
 * BMFontContent and Textures together, and the drawing code needs both. DrawString walks the
 * glyphs from BMFontContent.GetCharEnumerator, applying kerning, offsets and advances, and draws
 * each glyph from the texture at its page index. MeasureString runs the same layout walk without
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MireMex
{
	public class BMFont : IDisposable
	{
		#region Properties

		public List<Texture2D> Textures
		{
			get;
			private set;
		}

		public String TextureExtension
		{ 
			get;
			set;
		} 

		public BMFontContent BMFontContent
		{
			get;
			private set;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Disposes each live texture and clears the list, so a second call finds nothing to
		/// release, while the parsed content stays.
		/// </summary>
		public void Dispose()
		{
			if (this.Textures != null)
			{
				foreach (Texture2D t in this.Textures)
				{
					if (t != null && !t.IsDisposed)
					{
						t.Dispose();
					}
				}
				this.Textures.Clear();
			}
		}

		public Vector2 MeasureString(string text)
		{
			return this.BMFontContent.MeasureString(text);
		}

		#endregion

		#region Public Static Methods
		/// <summary>
		/// fontName is used twice: Helper.GetAppContent resolves it to open the font file, and its
		/// own directory is where page textures are looked for.
		/// </summary>
		public static BMFont Load(GraphicsDevice graphicsDevice, string fontName, string textureExtension = ".dds")
		{
			BMFont bf = new BMFont();
			string directory = Path.GetDirectoryName(fontName);
			string path = Helper.GetAppContent(fontName);

			// Load from BMF
			bool isBMFont = false;
			string signature;
			// The reader is closed before parsing so the binary or XML loader can reopen the file.
			using (var reader = new BinaryReader(File.OpenRead(path)))
			{
				signature = Encoding.ASCII.GetString(reader.ReadBytes(3));
				isBMFont = (signature == "BMF");
			}

			if (isBMFont)
			{
				bf.BMFontContent = BMFontContent.LoadBinary(path);
			}
			// Load from XML
			else
			{
				// MEMO:
				//   スキーマ定義が検証する対象のクラスと一致しない場合、
				//   (正確には XMLRootAttribute が定義されていない場合にて
				//    クラス名が BMFontContent と不一致な場合のみ？)
				//   Deserialize に失敗する。
				bf.BMFontContent = Serializer.Load<BMFontContent>(path, false);
			}

			// Create all pages' texture.
			bf.Textures	= new List<Texture2D>();
			foreach(BMFontPage page in bf.BMFontContent.Pages)
			{
				String texturePath = System.IO.Path.Combine(directory, page.GetContentName() + textureExtension);
				Texture2D texture = Helper.LoadTexture2D(graphicsDevice, texturePath);
				// A missing page texture fails the whole load, so Textures keeps the same order
				// and count as Pages and a glyph's Page value indexes it directly.
				if (texture == null)
				{
					throw new System.IO.FileNotFoundException (texturePath);
				}
				bf.Textures.Add(texture);
			}
			return bf;
		}
		#endregion

		public int LineSpacing {
			get {
				return BMFontContent.Common.LineHeight;
			}
		}
	}

	public static class BMFontExtension
	{
		public static void DrawString(this SpriteBatch spriteBatch, BMFont font, string text, Vector2 position, Color color)
		{
			spriteBatch.DrawString(font.BMFontContent, font.Textures, text, position, color);
		}

		private static void DrawString(this SpriteBatch spriteBatch, BMFontContent font, List<Texture2D> textures, string text, Vector2 position, Color color)
		{
			if (font == null)
			{
				return;
			}

			// offset is the pen position relative to position. It resets to X 0 and moves down by
			// LineHeight at each null line-break marker.
			Vector2 offset = Vector2.Zero;
			BMFontChar prevFontChar = null;
			Rectangle screenRect = new Rectangle() { Width = spriteBatch.GraphicsDevice.Viewport.Width,
													 Height = spriteBatch.GraphicsDevice.Viewport.Height };

			foreach (BMFontChar c in font.GetCharEnumerator(text))
			{
				if (c == null)
				{
					offset = new Vector2(0, offset.Y + font.Common.LineHeight);
					continue;
				}

				int kerning = 0;
				if (font.Kernings != null)
				{
					kerning = font.Kernings.GetKerning(prevFontChar, c);
				}
				offset.X += kerning;

				Vector2 charOffset = new Vector2(c.XOffset, c.YOffset);
				Rectangle srcRect	= new Rectangle(c.X, c.Y, c.Width, c.Height);

				// For example, position (10,20), pen (30,0) and glyph offsets (2,5) give a
				// destination at (42,25) sized like the source rectangle, with fractions truncated
				// by the int cast.
				Vector2 pos = position + offset + charOffset;
				Rectangle dstRect = new Rectangle() { X = (int)pos.X, Y = (int)pos.Y, Width = srcRect.Width, Height = srcRect.Height };
				// Glyphs on a page with no texture, or lying wholly outside the viewport-sized
				// rectangle at (0,0), are not drawn, but the pen still advances.
				if (c.Page < textures.Count && screenRect.Intersects(dstRect))
				{
					spriteBatch.Draw(textures[c.Page], dstRect, srcRect, color);
				}

				offset.X += c.XAdvance;
				prevFontChar = c;
			}
		}

		/// <summary>
		/// Measure rendering size of the specified string.
		/// </summary>
		/// <param name="font">BMFontContent instance.</param>
		/// <param name="text">Text to measure.</param>
		/// <returns>Measured value.</returns>
		public static Vector2 MeasureString(this BMFontContent font, string text)
		{
			if (font == null || string.IsNullOrEmpty(text))
			{
				return Vector2.Zero;
			}

			// Height starts at one line and grows by LineHeight at each line break, so "A\nB" is
			// two lines high. Width is the greatest right edge of any glyph, measured as pen plus
			// XOffset plus width, so pen 30, offset 2 and width 10 give 42.
			Vector2 r = new Vector2(0, font.Common.LineHeight);
			Vector2 offset = Vector2.Zero;
			BMFontChar prevFontChar = null;

			foreach (BMFontChar c in font.GetCharEnumerator(text))
			{
				if (c == null)
				{
					offset = new Vector2(0, offset.Y + font.Common.LineHeight);
					r.Y += font.Common.LineHeight;
					continue;
				}

				int kerning = 0;
				if (font.Kernings != null)
				{
					kerning = font.Kernings.GetKerning(prevFontChar, c);
				}
				offset.X += kerning;

				Vector2 charOffset = new Vector2(c.XOffset, c.YOffset);
				Rectangle srcRect	= new Rectangle(c.X, c.Y, c.Width, c.Height);

				r.X = Math.Max(r.X, (offset + charOffset).X + srcRect.Width);
				offset.X += c.XAdvance;
				prevFontChar = c;
			}
			return r;
		}
	}
}
