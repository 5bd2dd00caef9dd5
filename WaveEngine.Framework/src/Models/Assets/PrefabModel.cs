/*
 * Holds a serializable entity definition and makes copies of it. On its first call, Instantiate
 * serializes EntityModel through the BaseEntityModel serializer and caches the bytes. Every call
 * then deserializes a new EntityModel from that cache. Because the cache is filled only once,
 * changes to EntityModel after the first Instantiate do not reach later copies.
 * RefreshEntityPointers applies stored pointers to an entity by matching source paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using WaveEngine.Common.Serialization;
using WaveEngine.Framework.Managers;
using WaveEngine.Framework.Models.Entities;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Models.Assets
{
    /// <summary>
    /// Model for Prefab Assets.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "Prefab")]
    public class PrefabModel : FileModel, IPointersContainer
    {
        /// <summary>
        /// Entity model definition.
        /// </summary>
        [DataMember]
        public EntityModel EntityModel;
        /// <summary>
        /// Snapshot of EntityModel as bytes, built on the first Instantiate and reused by later
        /// calls.
        /// </summary>
        private byte[] jsonEntityCopy;

        /// <summary>
        /// Gets or sets a list of entity pointers of the model.
        /// </summary>
        /// <value>
        /// The entity pointers.
        /// </value>
        [DataMember]
        public List<EntityPointer> EntityPointers { get; set; }

        /// <summary>
        /// Instantiates this instance.
        /// </summary>
        /// <returns>Instantiated Entity Model</returns>
        public EntityModel Instantiate()
        {
            EntityModel retVal = null;

            var serializer = SerializerFactory.GetSerializer<BaseEntityModel>();

            if (this.jsonEntityCopy == null)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    serializer.Serialize(memoryStream, this.EntityModel);
                    this.jsonEntityCopy = memoryStream.ToArray();
                }
            }

            using (MemoryStream memoryStream = new MemoryStream(this.jsonEntityCopy))
            {
                // The as-cast yields null if the deserialized object is not an EntityModel.
                retVal = serializer.Deserialize(memoryStream) as EntityModel;
            }

            return retVal;
        }

        private void RefreshEntityPointers(Entity entity)
        {
            if (this.EntityPointers != null)
            {
                // Every pointer whose SourcePath equals the entity's path is applied, so several
                // may refresh the same entity. A null list does nothing.
                foreach (EntityPointer entityPointer in this.EntityPointers)
                {
                    if (entity.EntityPath == entityPointer.SourcePath)
                    {
                        entity.RefreshEntityPointer(entityPointer);
                    }
                }
            }
        }
    }
}
