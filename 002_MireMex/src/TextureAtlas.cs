/*
 * Loads a texture atlas from XML that lists named rectangles and an image path. Load deserializes
 * the XML and then loads the image. Callers look up regions by name and draw them from Texture.
 * Dispose releases only the texture.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;

using Serializer = System.Serializer;
using System.Xml.Serialization;
using System.IO;

namespace MireMex
{
	public class TextureAtlas : IDisposable
	{
		/// <summary>
		/// 画像アトラスのファイルパス
		/// </summary>
		[XmlAttribute("imagePath")] public string ImagePath { get; set; }

		/// <summary>
		/// サブテクスチャのリスト
		/// </summary>
		[XmlElement("SubTexture")] public List<SubTexture> SubTextures { get; set; }

		/// <summary>
		/// テクスチャ画像
		/// </summary>
		[XmlIgnore] public Texture2D Texture { get; private set; }

		/// <summary>
		/// ファイルから読み込む.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static TextureAtlas Load(string filename, GraphicsDevice graphicsDevice)
		{
			// ファイルから読み込み.
			var atlas = Serializer.Load<TextureAtlas>(Helper.GetAppContent(filename), false);

			// 画像へのパスを取得
			var dir = Path.GetDirectoryName(filename);
			// imagePath is relative to the XML file's folder. For example, an atlas at
			// Content/Graphic/UI/common_ui.xml naming common_ui.dds resolves to
			// Content/Graphic/UI/common_ui.dds, which LoadTexture2D then places under the
			// application root.
			var path = Path.Combine(dir, atlas.ImagePath);

			// テクスチャを読む
			atlas.Texture = Helper.LoadTexture2D(graphicsDevice, path);

			return atlas;
		}

		/// <summary>
		/// テクスチャを名前から参照する
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public SubTexture GetSubTexture(string name)
		{
			// Returns null when no entry has that name.
			return SubTextures.Find(x => x.Name == name);
		}

		public void Dispose()
		{
			if (Texture != null && Texture.IsDisposed == false)
			{
				Texture.Dispose();
				Texture = null;
			}
		}
	}
}
