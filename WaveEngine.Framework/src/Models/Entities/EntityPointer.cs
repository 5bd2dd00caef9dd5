namespace WaveEngine.Framework.Models.Entities
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A component member that points to another entity. Entities are not serialized inside
    /// components, so the link is saved by paths and set again when the scene or prefab loads.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Entities", Name = "EntityPointer")]
    public class EntityPointer
    {
        /// <summary>
        /// Gets or sets the path of the entity that holds the component.
        /// </summary>
        [DataMember]
        public string SourcePath { get; set; }

        /// <summary>
        /// Gets or sets the index of the component in its entity.
        /// </summary>
        [DataMember]
        public int ComponentIndex { get; set; }

        /// <summary>
        /// Gets or sets the name of the component member that points to the entity.
        /// </summary>
        [DataMember]
        public string Property { get; set; }

        /// <summary>
        /// Gets or sets the path of the pointed entity, relative to the source entity.
        /// </summary>
        [DataMember]
        public string PointerPath { get; set; }
    }
}
