/*
 * Empty base for font, script, sound, sprite atlas and texture entries.
 */
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("AssetElement")]
    public class AssetElement
    {
    }
}
