/*
 * One component property: name and type as attributes, and the value as a child Value element
 * string.
 */
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{    
    [XmlType("Property")]
    public class PropertyModel
    {
        [XmlAttribute("Name")]
        public string Name;

        [XmlAttribute("Type")]
        public string PropertyType { get; set; }

        [XmlElement("Value")]
        public string Value { get; set; }
    }
}
