/*
 * Builds a tile map either from XML or from a binary FMF file, and Load picks the reader by file
 * extension. The XML path deserialises the whole object graph, including size, chip size, colour
 * key, transparency, parts sets and layers, and then parses each layer's text data. The binary
 * path reads only the header and the layer grids, so the other settings keep their defaults. In
 * the binary path each layer's Data holds Height rows of Width values.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace Platinum
{
    [XmlRoot("map")]
    public class Map
    {
        int _width;
        int _height;
        int _chipWidth;
        int _chipHeight;
        int _bitCount;
        int _relativePath;
        Align _align;
        ColorKey _colorKey;
        Invisible _invisible;
        List<Parts> _parts;
        List<Layer> _layer;
        /// <summary>列数を取得、または設定します。</summary>
        [XmlAttribute("width")]
        public int Width { get { return _width; } set { _width = value; } }

        /// <summary>行数を取得、または設定します。</summary>
        [XmlAttribute("height")]
        public int Height { get { return _height; } set { _height = value; } }

        /// <summary>チップの横幅を取得、または設定します。</summary>
        [XmlAttribute("chipwidth")]
        public int ChipWidth { get { return _chipWidth; } set { _chipWidth = value; } }

        /// <summary>チップの高さを取得、または設定します。</summary>
        [XmlAttribute("chipheight")]
        public int ChipHeight { get { return _chipHeight; } set { _chipHeight = value; } }

        /// <summary>ビットカウントを取得、または設定します。8を指定すると256色、16を指定すると65535色のマップになります。</summary>
        [XmlAttribute("bitcount")]
        public int BitCount { get { return _bitCount; } set { _bitCount = value; } }

        /// <summary>相対パスを維持しているかどうかを取得、または設定します。</summary>
        [XmlAttribute("relativepath")]
        public int RelativePath { get { return _relativePath; } set { _relativePath = value; } }

        /// <summary>パーツ配置の方式を取得、または設定します。</summary>
        [XmlAttribute("align")]
        public Align Align { get { return _align; } set { _align = value; } }

        /// <summary>カラーキー設定を取得、または設定します。</summary>
        [XmlElement("colorkey")]
        public ColorKey ColorKey { get { return _colorKey; } set { _colorKey = value; } }

        /// <summary>透明度設定を取得、または設定します。</summary>
        [XmlElement("invisible")]
        public Invisible Invisible { get { return _invisible; } set { _invisible = value; } }

        /// <summary>パーツセットを取得、または設定します。</summary>
        [XmlElement("parts")]
        public List<Parts> Parts { get { return _parts; } set { _parts = value; } }

        /// <summary>レイヤーを取得、または設定します。</summary>
        [XmlElement("layer")]
        public List<Layer> Layer { get { return _layer; } set { _layer = value; } }

        /// <summary>
        /// The extension match is exact and case-sensitive, so "a.FMF" or a name without an
        /// extension reaches the NotSupportedException below.
        /// </summary>
        public static Map Load(string filename)
        {
            string extension = Path.GetExtension(filename);
            switch (extension)
            {
                case ".fmf": return LoadFMF(filename);
                case ".xml": return LoadXML(filename);
            }
            throw new NotSupportedException("対応していない拡張子です。");
        }

        private static Map LoadXML(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Map));
            using (var reader = File.OpenRead(filename))
            {
                Map loaded = (Map)serializer.Deserialize(reader);
                // Every layer's text is parsed before the map is returned. A layer with no data
                // element makes Parse throw.
                loaded.Layer.ForEach(l => l.Parse());
                return loaded;
            }
        }
        private static Map LoadFMF(string filename)
        {
            Map loaded = new Map();
            using (var reader = new BinaryReader(File.OpenRead(filename)))
            {
                uint identifier = reader.ReadUInt32();
                // The first four bytes, read as a little-endian unsigned integer, must equal this
                // constant. Otherwise loading stops with FileLoadException.
                if (identifier != 0x5F464D46) throw new FileLoadException("FMFファイルではありません");
                // The header continues with three 32-bit integers and then four single bytes, 20
                // bytes in all before the cell data.
                int dataSize = reader.ReadInt32();
                int width = reader.ReadInt32();
                int height = reader.ReadInt32();
                byte chipWidth = reader.ReadByte();
                byte chipHeight = reader.ReadByte();
                byte layerCount = reader.ReadByte();
                byte bitCount = reader.ReadByte();
                var list = new List<Layer>();
                for (int layer = 0; layer < layerCount; layer++)
                {
                    var layerdata = new List<List<int>>();
                    // Cells are stored layer by layer and row by row. A 3-wide, 2-high layer takes
                    // 6 bytes when bitCount is 8 and 12 bytes otherwise.
                    for (int y = 0; y < height; y++)
                    {
                        var row = new List<int>();
                        for (int x = 0; x < width; x++)
                        {
                            // A bitCount of 8 reads one unsigned byte per cell (0 to 255). Any
                            // other value reads a signed little-endian 16-bit integer.
                            int data = bitCount == 8 ? reader.ReadByte() : reader.ReadInt16();
                            row.Add(data);
                        }
                        layerdata.Add(row);
                    }
                    // Layers are numbered from 1 in file order and marked visible. Name,
                    // PartsIndex and DataString are left at their defaults.
                    list.Add(new Layer { Index = layer + 1, Data = layerdata, Visible = true });
                }
                // Only size, chip size, bit count and layers come from the file. Parts, ColorKey,
                // Invisible, Align and RelativePath keep their defaults.
                loaded.Width = width;
                loaded.Height = height;
                loaded.ChipWidth = chipWidth;
                loaded.ChipHeight = chipHeight;
                loaded.BitCount = bitCount;
                loaded.Layer = list;
            }
            return loaded;
        }
        public override string ToString()
        {
            return string.Format("Width={0}, Height={1}, ChipWidth={2}, ChipHeight={3}, BitCount={4}", Width, Height, ChipWidth, ChipHeight, BitCount);
        }
    }
}
