/*
 * Lists the two chip placement modes, written in XML as "fixed" and "non-fixed".
 */
namespace Platinum
{
    public enum Align
    {
        /// <summary>マスが大きさによって固定的に配置される。</summary>
        [System.Xml.Serialization.XmlEnum("fixed")]
        Fixed,
        /// <summary>マスが大きさによって柔軟に配置される。</summary>
        [System.Xml.Serialization.XmlEnum("non-fixed")]
        NonFixed,
    }
}
