using Microsoft.Xna.Framework;

using XmlAttribute = System.Xml.Serialization.XmlAttributeAttribute;

namespace MireMex
{
	public class SubTexture
	{
		/// <summary>
		/// テクスチャ名
		/// </summary>
		[XmlAttribute("name")] public string Name { get; set; }

		/// <summary>
		/// X座標
		/// </summary>
		[XmlAttribute("x")] public int X { get; set; }

		/// <summary>
		/// Y座標
		/// </summary>
		[XmlAttribute("y")] public int Y { get; set; }

		/// <summary>
		/// 横幅
		/// </summary>
		[XmlAttribute("width")] public int Width { get; set; }

		/// <summary>
		/// 縦幅
		/// </summary>
		[XmlAttribute("height")] public int Height { get; set; }

		/// <summary>
		/// 矩形に変換
		/// </summary>
		/// <returns></returns>
		public Rectangle ToRectangle()
		{
			return new Rectangle(X, Y, Width, Height);
		}
	}
}
