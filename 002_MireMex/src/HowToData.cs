/*
 * Holds how-to screen content: a title, description lines and pages of image paths, a frame
 * interval and messages. ToDescription and ToMessage join their lines with '\n', so ["a","b"]
 * becomes "a\nb".
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Linq;

namespace MireMex
{
	public class HowToData
	{
		public string              Title { get; set; }
		public List<string>    Descriptions { get; set; }
		public List<Page>             Pages { get; set; }

		public string ToDescription()
		{
			return string.Join("\n", Descriptions);
		}

		public class Page
		{
			/// <summary>
			/// 画像パスを列挙したリスト。
			/// 要素数 1 のときは，常に同じ画像を表示し続ける。
			/// 2個以上のときは，Interval間隔でパラパラ漫画になる。
			/// </summary>
			public List<string>		Textures	{ get; set; }

			/// <summary>
			/// パラパラ漫画の表示間隔。(単位:秒。10<em>-3</em> 精度)
			/// </summary>
			public float			Interval	{ get; set; }

			public List<string>		Messages	{ get; set; }

			public string ToMessage()
			{
				return string.Join("\n", this.Messages);
			}
		}
	}
}
