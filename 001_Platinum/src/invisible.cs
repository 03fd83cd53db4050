/*
 * Holds an integer transparency value and an on/off flag, serialised as the value and enable
 * attributes of the invisible element that Map carries.
 */
namespace Platinum
{
    public class Invisible
    {
        int _value;
        bool _enable;
        /// <summary>透明度を取得、または設定します。</summary>
        [System.Xml.Serialization.XmlAttribute("value")]
        public int Value { get { return _value; } set { _value = value; } }

        /// <summary>透明度設定を使用するか取得、または設定します。</summary>
        [System.Xml.Serialization.XmlAttribute("enable")]
        public bool Enable { get { return _enable; } set { _enable = value; } }
        public override string ToString()
        {
            return string.Format("Value={0}, Enable={1}", Value, Enable);
        }
    }
}
