using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace MireMex {
	public class UIPart {
		[XmlAttribute]
		public string Name { get; set; }
		[XmlAttribute]
		public bool IsVisible { get; set; }
		/// <summary>
		/// テクスチャアトラスを使うかどうか
		/// </summary>
		[XmlAttribute]
		public bool IsTextureAtlas { get; set; }
		/// <summary>
		/// 画像のアセットへのパス
		/// </summary>
		/// <value>The asset.</value>
		public string Asset { get; set; }
		/// <summary>
		/// 描く元の領域
		/// </summary>
		/// <value>The source.</value>
		public Rectangle Source { get; set; }
		/// <summary>
		/// 描く位置
		/// </summary>
		/// <value>The rectangle.</value>
		public Rectangle Rectangle { get; set; }
		/// <summary>
		/// トゥイーンの位置
		/// </summary>
		/// <value>The tween.</value>
		public Rectangle Tween { get; set; }
	}
}
