/*
 * Represents one map layer. XmlSerializer fills the attributes and the raw data text, and Parse
 * then turns that text into rows of integers in Data. Map's XML loader calls Parse on every layer.
 * The binary loader assigns Data directly and leaves DataString null. Data stays null until Parse
 * runs or something assigns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Platinum
{
    public class Layer
    {
        int _index;
        string _name;
        int _partsIndex;
        bool _visible;
        string _dataString;
        List<List<int>> _data;
        /// <summary>インデックスを取得、または設定します。</summary>
        [System.Xml.Serialization.XmlAttribute("index")]
        public int Index { get { return _index; } set { _index = value; } }

        /// <summary>レイヤー名を取得、または設定します。</summary>
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get { return _name; } set { _name = value; } }

        /// <summary>パーツセットのインデックスを取得、または設定します。</summary>
        [System.Xml.Serialization.XmlAttribute("partsindex")]
        public int PartsIndex { get { return _partsIndex; } set { _partsIndex = value; } }

        /// <summary>表示状態かどうかを取得、または設定します。</summary>
        [System.Xml.Serialization.XmlAttribute("visible")]
        public bool Visible { get { return _visible; } set { _visible = value; } }

        /// <summary>生のデータ文字列を取得、または設定します。</summary>
        [System.Xml.Serialization.XmlElement("data")]
        public string DataString { get { return _dataString; } set { _dataString = value; } }

        /// <summary>表示データを取得、または設定します。</summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<List<int>> Data { get { return _data; } set { _data = value; } }

        /// <summary>表示データを解析します。</summary>
        public void Parse()
        {
            var loaded = new List<List<int>>();

            // DataString must not be null here, because StringReader rejects null.
            using (var reader = new StringReader(DataString))
            {
                string line = "";
                while ((line = reader.ReadLine()) != null)
                {
                    // Splits each line on commas, trims whitespace and drops empty tokens, so " 1,
                    // 2,,3," gives 1, 2 and 3.
                    string[] tokens = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    // Skips blank lines, so the row count follows the non-empty lines only, and
                    // rows may differ in length.
                    if (string.IsNullOrEmpty(line) || tokens.Length == 0) continue;
                    // Convert.ToInt32 throws FormatException on a non-numeric token, which ends
                    // the whole parse.
                    var row = tokens.Select(s => Convert.ToInt32(s)).ToList();
                    loaded.Add(row);
                }
            }
            // Data is replaced only after every line has parsed, so a failed parse leaves the
            // earlier Data in place.
            Data = loaded;
        }
        public override string ToString()
        {
            return string.Format("Index={0}, Name={1}, PartsIndex={2}, Visible={3}", Index, Name, PartsIndex, Visible);
        }
    }
}
