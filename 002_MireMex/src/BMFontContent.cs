/*
 * Holds a BMFont description, either deserialized from XML through the attribute mappings or
 * filled by LoadBinary, and turns text into glyph records. LoadBinary reads a four-byte header,
 * then a series of blocks, each starting with a type byte and a 32-bit size, and hands each block
 * to a reader that consumes its fields in file order. After parsing, glyph page numbers are
 * shifted to start at zero when needed, so that they index the page list. GetCharEnumerator yields
 * one glyph per drawable character and null for each newline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace MireMex
{
	/// <summary>
	/// BMFont XML format class.
	/// </summary>
	[XmlRoot("font")]
	public class BMFontContent
	{
	#region Properties

		[XmlElement("info")]
		public BMFontInfo Info { get; set; }

		[XmlElement("common")]
		public BMFontCommon Common { get; set; }

		[XmlArray("pages")]
		public List<BMFontPage> Pages { get; set; }

		[XmlElement("chars")]
		public BMFontChars Chars { get; set; }

		[XmlElement("kernings")]
		public BMFontKernings Kernings { get; set; }

	#endregion

	#region Public Methods

		/// <summary>
		/// Enumerator for valid character instances.
		/// </summary>
		/// <param name="text">Input string.</param>
		/// <returns>BMFont.Char instance enumerator.</returns>
		public IEnumerable<BMFontChar> GetCharEnumerator(string text)
		{
			// Carriage returns and characters without a glyph are dropped silently, so "a\r\nb"
			// yields a, null, b when both glyphs exist. Nothing runs until the result is
			// enumerated.
			if (string.IsNullOrEmpty(text))
			{ 
				yield break;
			}

			BMFontChar fontChar;
			foreach (char character in text)
			{
				if (character == '\n')
				{
					yield return null;
					continue;
				} 
				else if (character == '\r')
				{
					continue;
				}

				// The lookup key is the UTF-16 code unit value, for example 65 for 'A'.
				fontChar = this.Chars.GetChar(Convert.ToInt32(character));
				if (fontChar == null)
				{
					continue;
				}

				yield return fontChar;
			}
		}
	#endregion

	#region Static Methods

		/// <summary>
		/// Load a binary BFont file from the specified path.
		/// </summary>
		/// <param name="path">Path to binary file.</param>
		/// <returns>Deserialized instance.</returns>
		public static BMFontContent LoadBinary(string path)
		{
			BMFontContent fnt = new BMFontContent();

			using (var reader = new BinaryReader(File.OpenRead(path)))
			{
				// 最初の3バイトは、
				// 'BMF' + 0x3 のバージョン情報。
				reader.ReadBytes(3);
				// The fourth header byte is read and discarded, and no version check is made.
				reader.ReadByte();

				while (reader.BaseStream.Position < reader.BaseStream.Length)
				{
					byte blockType = reader.ReadByte();
					// blockSize counts the bytes after this five-byte block header. The info and
					// common readers ignore it and rely on reading exactly their own fields.
					int blockSize = reader.ReadInt32();

					switch (blockType)
					{
					case 1: // info
						fnt.Info = ReadInfoBlock(reader);
						break;
					case 2: // common
						fnt.Common = ReadCommonBlock(reader);
						break;
					case 3: // pages
						// Page names are zero-terminated strings packed back to back, so only the
						// block end stops the loop. IDs are assigned by position, starting at 0.
						long posEnd = reader.BaseStream.Position + blockSize;

						int pageId = 0;
						fnt.Pages = new List<BMFontPage>();
						while (reader.BaseStream.Position < posEnd)
						{
							BMFontPage page = ReadPagesBlock(reader);
							page.ID = pageId;
							++pageId;
							fnt.Pages.Add(page);
						}
						break;
					case 4: // chars
						fnt.Chars = new BMFontChars();
						// Each char record is 20 bytes: a 4-byte id, seven 2-byte values, then the
						// page and channel bytes. A 1900-byte block therefore holds 95 glyphs.
						int charsCount = blockSize / 20;
						for (int i = 0; i < charsCount; ++i)
						{
							fnt.Chars.CharList.Add(ReadCharsBlock(reader));
						}
						fnt.Chars.CharCount = fnt.Chars.CharList.Count;
						break;
					case 5: // kernings
						fnt.Kernings = new BMFontKernings();
						// Each kerning pair is 10 bytes, made of two 4-byte ids and a 2-byte
						// amount, so a 50-byte block holds 5 pairs.
						int kerningsCount = blockSize / 10;
						for (int i = 0; i < kerningsCount; ++i)
						{
							fnt.Kernings.KerningList.Add(ReadKerningPairsBlock(reader));
						}
						fnt.Kernings.KerningCount = fnt.Kernings.KerningList.Count;
						break;
					default:
						// Any block type outside 1 to 5 aborts loading with an exception.
						throw new Exception("不正な BMF データです。");
					}
				}
			}

			// ページ番号が 0 から始まるか、
			// 1 から始まるかで処理を変える。
			// 1 - pageCount という値が入っていたら、
			// chars の page 値を -1 する。
			int maxPage = fnt.Chars.CharList.Max(x => x.Page);
			// Only the highest page number is checked. With 2 pages and glyphs using pages 1 and
			// 2, the maximum equals the count, so every page is reduced to 0 or 1. Glyphs already
			// using 0 and 1 stay unchanged.
			if (maxPage == fnt.Pages.Count)
			{
				fnt.Chars.CharList.ForEach(x => x.Page -= 1);
			}

			return fnt;
		}

	#endregion

	#region Private Static Methods

		private static BMFontInfo ReadInfoBlock(BinaryReader reader)
		{
			short blockFontSize = reader.ReadInt16();
			// Font の設定同士を +、& で連結したもの
			byte bitField = reader.ReadByte();
			// This byte is read only to keep the stream in step with the layout and is not stored.
			reader.ReadByte();
			ushort stretchH = reader.ReadUInt16();
			byte aa = reader.ReadByte();
			// 余白情報 上、右、下、左の順に byte で格納。
			byte paddingUp = reader.ReadByte();
			byte paddingRight = reader.ReadByte();
			byte paddingDown = reader.ReadByte();
			byte paddingLeft = reader.ReadByte();
			// 2つの int(byte) を,区切りで連結している。
			byte spacingHoriz = reader.ReadByte();
			byte spacingVert = reader.ReadByte();
			byte outline = reader.ReadByte();

			byte[] faceName = ReadStringBytes(reader);

			// Flag bits become 0/1 values: 128 is smooth, 64 unicode, 32 italic and 16 bold, so
			// 0xC0 sets Smooth and Unicode. Padding and Spacing are kept as comma-joined text in
			// the XML style, such as "1,2,3,4".
			BMFontInfo info = new BMFontInfo() {
													Size = blockFontSize,
													Smooth = (bitField & 128) == 0 ? 0 : 1,
													Unicode	= (bitField & 64) == 0 ? 0 : 1,
													Italic	= (bitField & 32) == 0 ? 0 : 1,
													Bold = (bitField & 16) == 0 ? 0 : 1,
													StretchH = stretchH,
													Aa = aa,
													Padding = string.Format("{0},{1},{2},{3}", paddingUp, paddingRight, paddingDown, paddingLeft),
													Spacing = string.Format("{0},{1}", spacingHoriz, spacingVert),
													Outline = outline,
													Face = Encoding.UTF8.GetString(faceName)
											  };

			return info;
		}

		private static BMFontCommon ReadCommonBlock(BinaryReader reader)
		{
			// Reads 15 bytes: five 16-bit values and then five single bytes, where the first byte
			// is stored whole as Packed instead of being split into flags.
			ushort lineHeight = reader.ReadUInt16();
			ushort baseHeight = reader.ReadUInt16();
			ushort texWidth = reader.ReadUInt16();
			ushort texHeight = reader.ReadUInt16();
			ushort pages = reader.ReadUInt16();
			byte bitField = reader.ReadByte();
			byte alphaChnl = reader.ReadByte();
			byte redChnl = reader.ReadByte();
			byte greenChnl = reader.ReadByte();
			byte blueChnl = reader.ReadByte();

			BMFontCommon common = new BMFontCommon()
										{
											LineHeight = lineHeight,
											Base = baseHeight,
											ScaleW = texWidth,
											ScaleH = texHeight,
											Pages = pages,
											Packed = bitField,
											AlphaChnl = alphaChnl,
											RedChnl = redChnl,
											GreenChnl = greenChnl,
											BlueChnl = blueChnl
										};

			return common;
		}

		private static BMFontPage ReadPagesBlock(BinaryReader reader)
		{
			byte[] fileName = ReadStringBytes(reader);
			BMFontPage page = new BMFontPage()
										{
											File = Encoding.UTF8.GetString(fileName)
										};
			return page;
		}

		private static BMFontChar ReadCharsBlock(BinaryReader reader)
		{
			uint charID = reader.ReadUInt32();
			ushort x = reader.ReadUInt16();
			ushort y = reader.ReadUInt16();
			ushort charWidth = reader.ReadUInt16();
			ushort charHeight = reader.ReadUInt16();
			short xOffset = reader.ReadInt16();
			short yOffset = reader.ReadInt16();
			short xAdvance = reader.ReadInt16();
			byte page = reader.ReadByte();
			byte chnl = reader.ReadByte();

			BMFontChar fontChar = new BMFontChar(){ ID = charID, X = x, Y = y, Width = charWidth, Height = charHeight, XOffset = xOffset, YOffset = yOffset, XAdvance = xAdvance, Page = page, Chnl = chnl };
			return fontChar;
		}

		private static BMFontKerning ReadKerningPairsBlock(BinaryReader reader)
		{
			uint first = reader.ReadUInt32();
			uint second = reader.ReadUInt32();
			short amount = reader.ReadInt16();

			BMFontKerning kerning = new BMFontKerning() { First = first, Second = second, Amount = amount };
			return kerning;
		}

		private static byte[] ReadStringBytes(BinaryReader reader)
		{
			// Collects bytes up to a zero byte, which is consumed but not included, or up to the
			// end of the stream. The callers decode the result as UTF-8, and an immediate zero
			// gives an empty name.
			List<byte> bytes = new List<byte>();
			while (reader.BaseStream.Position < reader.BaseStream.Length)
			{
				byte c = reader.ReadByte();
				if (c == 0)
				{
					break;
				}
				bytes.Add(c);
			}
			return bytes.ToArray();
		}
		#endregion
	}
}
