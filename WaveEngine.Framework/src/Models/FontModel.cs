/*
 * Font entry with name, size and file stored as XML attributes.
 */
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("Font")]
    public class FontModel : AssetElement
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public float FontSize;

        [XmlAttribute]
        public string File;
    }
}
