/*
 * Maps a bitmap-font XML description onto classes for XmlSerializer: font settings, common
 * metrics, texture pages, per-glyph rectangles and kerning pairs. Each XML attribute maps to an
 * int, uint or string property of the same meaning. BMFontChars and BMFontKernings also answer
 * lookups. They scan their lists linearly once per key and keep the result in a private
 * dictionary, so repeated text layout only pays the scan the first time a key is asked for.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MireMex {
	/// <summary>
	/// http://www.angelcode.com/products/bmfont/doc/file_format.html#commands<br />
	/// input = app / output = BMFont.xml 場合<br />
	/// texture2DのファイルパスはBMFont.xmlの場所からの相対パスが基準になる<br />
	/// ./BMFonts/font_10.png <br />
	/// </summary>
	public class BMFontInfo {
		[XmlAttribute( "face" )]
		public string Face { get; set; }
		[XmlAttribute( "size" )]
		public int Size { get; set; }
		[XmlAttribute( "bold" )]
		public int Bold { get; set; }
		[XmlAttribute( "italic" )]
		public int Italic { get; set; }
		[XmlAttribute( "charset" )]
		public string Charset { get; set; }
		[XmlAttribute( "unicode" )]
		public int Unicode { get; set; }
		[XmlAttribute( "stretchH" )]
		public int StretchH { get; set; }
		[XmlAttribute( "smooth" )]
		public int Smooth { get; set; }
		[XmlAttribute( "aa" )]
		public int Aa { get; set; }
		/// <summary>
		/// Padding and Spacing stay as raw strings; nothing here splits them into numbers.
		/// </summary>
		[XmlAttribute( "padding" )]
		public string Padding { get; set; }
		[XmlAttribute( "spacing" )]
		public string Spacing { get; set; }
		[XmlAttribute( "outline" )]
		public int Outline { get; set; }
	}

	public class BMFontCommon {
		[XmlAttribute( "lineHeight" )]
		public int LineHeight { get; set; }
		[XmlAttribute( "base" )]
		public int Base { get; set; }
		[XmlAttribute( "scaleW" )]
		public int ScaleW { get; set; }
		[XmlAttribute( "scaleH" )]
		public int ScaleH { get; set; }
		[XmlAttribute( "pages" )]
		public int Pages { get; set; }
		[XmlAttribute( "packed" )]
		public int Packed { get; set; }
		[XmlAttribute( "alphaChnl" )]
		public int AlphaChnl { get; set; }
		[XmlAttribute( "redChnl" )]
		public int RedChnl { get; set; }
		[XmlAttribute( "greenChnl" )]
		public int GreenChnl { get; set; }
		[XmlAttribute( "blueChnl" )]
		public int BlueChnl { get; set; }
	}

	[XmlTypeAttribute( "page" )]
	public class BMFontPage {
		[XmlAttribute( "id" )]
		public int ID { get; set; }
		[XmlAttribute( "file" )]
		public string File { get; set; }

		// ロードしたい場合は「コンテンツ名」を返す
		public string GetContentName() {
			var fileName = Path.GetFileNameWithoutExtension( File );
			return fileName;
		}
	}

	[XmlTypeAttribute( "chars" )]
	public class BMFontChars {
		[XmlAttribute( "count" )]
		public int CharCount { get; set; }
		[XmlElement( "char" )]
		public System.Collections.Generic.List<BMFontChar> CharList { get; set; }
		
		/// <summary>
		/// Keyed by the requested id, including ids with no glyph, which are stored as null.
		/// Entries are never removed, so a change to CharList after an id has been looked up is not
		/// seen for that id.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, BMFontChar> Cache = new System.Collections.Generic.Dictionary<int, BMFontChar>();

		public BMFontChars() {
			// Starts with an empty list so a chars element without char children still gives a
			// usable, empty lookup that returns null.
			CharList = new System.Collections.Generic.List<BMFontChar>();
		}

		public BMFontChar GetChar( int id ) {
			// キャッシュされている場合は、キャッシュから検索して返す
			if ( Cache.ContainsKey( id ) ) {
				return Cache[id];
			}
			// ID is uint and id is int, so the comparison widens both sides; a negative id never
			// matches and caches null.
			var bmfontChar = CharList.FirstOrDefault( x => x.ID == id );
			Cache.Add( id, bmfontChar );
			return bmfontChar;
		}
	}

	[XmlTypeAttribute( "char" )]
	public class BMFontChar {
		[XmlAttribute( "id" )]
		public uint ID { get; set; }
		[XmlAttribute( "x" )]
		public int X { get; set; }
		[XmlAttribute( "y" )]
		public int Y { get; set; }
		[XmlAttribute( "width" )]
		public int Width { get; set; }
		[XmlAttribute( "height" )]
		public int Height { get; set; }
		[XmlAttribute( "xoffset" )]
		public int XOffset { get; set; }
		[XmlAttribute( "yoffset" )]
		public int YOffset { get; set; }
		[XmlAttribute( "xadvance" )]
		public int XAdvance { get; set; }
		[XmlAttribute( "page" )]
		public int Page { get; set; }
		[XmlAttribute( "chnl" )]
		public int Chnl { get; set; }

		/// <summary>
		/// Lists every field on one line, which is handy when inspecting a glyph in logs or the
		/// debugger.
		/// </summary>
		public override string ToString() {
			return string.Format( "[BMFontChar: ID={0}, X={1}, Y={2}, Width={3}, Height={4}, XOffset={5}, YOffset={6}, XAdvance={7}, Page={8}, Chnl={9}]", ID, X, Y, Width, Height, XOffset, YOffset, XAdvance, Page, Chnl );
		}
	}

	[XmlTypeAttribute( "kernings" )]
	public class BMFontKernings {
		[XmlAttribute( "count" )]
		public int KerningCount { get; set; }
		[XmlElement( "kerning" )]
		public System.Collections.Generic.List<BMFontKerning> KerningList { get; set; }

		// キャッシュ
		private System.Collections.Generic.Dictionary<string, int> Cache = new System.Collections.Generic.Dictionary<string, int>();

		public BMFontKernings() {
			KerningList = new System.Collections.Generic.List<BMFontKerning>();
		}

		public int GetKerning( BMFontChar first, BMFontChar second ) {
			if ( first == null ||  second == null ) {
				// A missing glyph on either side means no adjustment; this result is not cached
				// because there is no ID to key it by.
				return 0;
			}
			// For glyphs 65 and 86 the key is "65:86"; the order matters, so "86:65" is a separate
			// pair.
			var key = string.Format( "{0}:{1}", first.ID, second.ID );
			// キャッシュされている場合は、キャッシュから検索して返す
			if ( Cache.ContainsKey( key ) ) {
				return Cache[key];
			}
			var bmfontKerning = KerningList.FirstOrDefault( x => x.First == first.ID && x.Second == second.ID );
			// A pair that is not listed gets 0 and is cached as 0, so later calls for it skip the
			// scan too.
			var amount = bmfontKerning != null ? bmfontKerning.Amount : 0;
			Cache.Add( key, amount );
			return amount;
		}

	}

	[XmlTypeAttribute( "kerning" )]
	public class BMFontKerning {
		// 前のフォント
		[XmlAttribute( "first" )]
		public uint First { get; set; }
		// 後のフォント
		[XmlAttribute( "second" )]
		public uint Second { get; set; }
		// 追加幅
		[XmlAttribute( "amount" )]
		public int Amount { get; set; }
	}
}
