/*
 * Script entry that wraps one component model as an element.
 */
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("Script")]
    public class ScriptModel : AssetElement
    {
        [XmlElement]
        public ComponentModel Component;
    }
}
