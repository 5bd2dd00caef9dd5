/*
 * XML form of an entity: name, prefab id and tag attributes, its components, and child entities
 * that nest recursively.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("Entity")]
    public class EntityModel
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string PrefabId;

        [XmlAttribute]
        public string Tag;

        [XmlArray]
        public List<ComponentModel> Components;

        [XmlArray]
        public List<EntityModel> Children;
    }
}
