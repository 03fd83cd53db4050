/*
 * Holds a red, green and blue byte plus an on/off flag. XmlSerializer reads and writes them as the
 * red, green, blue and enable attributes, and Map carries one as its colorkey element.
 */
namespace Platinum
{
    public class ColorKey
    {
        byte _red;
        byte _green;
        byte _blue;
        bool _enable;
        /// <summary>赤色を取得、または設定します。</summary>
        [System.Xml.Serialization.XmlAttribute("red")]
        public byte Red { get { return _red; } set { _red = value; } }

        /// <summary>緑色を取得、または設定します。</summary>
        [System.Xml.Serialization.XmlAttribute("green")]
        public byte Green { get { return _green; } set { _green = value; } }

        /// <summary>青色を取得、または設定します。</summary>
        [System.Xml.Serialization.XmlAttribute("blue")]
        public byte Blue { get { return _blue; } set { _blue = value; } }

        /// <summary>カラーキーを使用するか取得、または設定します。</summary>
        [System.Xml.Serialization.XmlAttribute("enable")]
        public bool Enable { get { return _enable; } set { _enable = value; } }
        /// <summary>
        /// Gives a one-line debug summary; for example, red 255 with the flag on prints "Red=255,
        /// Green=0, Blue=0, Enable=True".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Red={0}, Green={1}, Blue={2}, Enable={3}", Red, Green, Blue, Enable);
        }
    }
}
