namespace WaveEngine.Framework.Models
{
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Serialization;
    using WaveEngine.Framework.Models.Entities;
    using WaveEngine.Framework.Models.Settings;

    /// <summary>
    /// Scene model.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models", Name = "Scene")]
    public class SceneModel : FileModel, IPointersContainer
    {
        /// <summary>
        /// The json scene model
        /// </summary>
        private byte[] jsonSceneModel;

        /// <summary>
        /// The entities.
        /// </summary>
        [DataMember()]
        public List<BaseEntityModel> Entities;

        /// <summary>
        /// Gets or sets the entity pointers.
        /// </summary>
        /// <value>The entity pointers.</value>
        [DataMember()]
        public List<EntityPointer> EntityPointers { get; set; }

        /// <summary>
        /// The scene settings.
        /// </summary>
        [DataMember()]
        public SceneSettings Settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneModel" /> class.
        /// </summary>
        public SceneModel()
        {
            this.Entities = new List<BaseEntityModel>();
            this.EntityPointers = new List<EntityPointer>();
            this.Settings = new SceneSettings();
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns>The scene Model copy.</returns>
        public SceneModel Copy()
        {
            SceneModel copy = null;
            var serializer = SerializerFactory.GetSerializer<SceneModel>();

            // The serialized form is rebuilt on every call, so later changes to this
            // instance are reflected in copies made afterwards.
            this.jsonSceneModel = null;
            if (this.jsonSceneModel == null)
            {
                using (var currentModelStream = new MemoryStream())
                {
                    serializer.Serialize(currentModelStream, this);
                    this.jsonSceneModel = currentModelStream.ToArray();
                }
            }

            // Each call deserializes a fresh graph from the cached bytes, so copies share no
            // objects with this instance or with each other.
            using (var modelStream = new MemoryStream(this.jsonSceneModel))
            {
                copy = serializer.Deserialize(modelStream) as SceneModel;
            }

            return copy;
        }

        /// <summary>
        /// Saves the pointers.
        /// </summary>
        public void SavePointers()
        {
        }

        /// <summary>
        /// Loads the pointers.
        /// </summary>
        public void LoadPointers()
        {
        }
    }
}
