/*
 * XML form of a component: type and name attributes plus a list of properties.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("Component")]
    public class ComponentModel
    {
        [XmlAttribute]
        public string Type;

        [XmlAttribute]
        public string Name;

        [XmlArray]
        public List<PropertyModel> Properties;
    }
}
