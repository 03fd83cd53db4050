/*
 * Describes one parts set through its index, source, width and height attributes. Map keeps a list
 * of these from its parts elements, and ToString gives a one-line summary such as "Index=1,
 * Source=..., Width=32, Height=32".
 */
using System;

namespace Platinum
{
    public class Parts
    {
        int _index;
        string _source;
        int _width;
        int _height;
        [System.Xml.Serialization.XmlAttribute("index")]
        public int Index { get { return _index; } set { _index = value; } }

        [System.Xml.Serialization.XmlAttribute("source")]
        public string Source { get { return _source; } set { _source = value; } }

        [System.Xml.Serialization.XmlAttribute("width")]
        public int Width { get { return _width; } set { _width = value; } }

        [System.Xml.Serialization.XmlAttribute("height")]
        public int Height { get { return _height; } set { _height = value; } }
        public override string ToString()
        {
            return string.Format("Index={0}, Source={1}, Width={2}, Height={3}", Index, Source, Width, Height);
        }
    }
}
