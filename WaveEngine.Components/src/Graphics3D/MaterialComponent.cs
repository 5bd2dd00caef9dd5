namespace WaveEngine.Components.Graphics3D
{
    using System.Runtime.Serialization;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// The material the mesh renderers of the entity draw its meshes with.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class MaterialComponent : Component
    {
        /// <summary>
        /// Gets or sets the material. A material set before the component starts is initialized
        /// with the scene's assets when it starts; one set later is expected initialized.
        /// </summary>
        [DataMember]
        public Material Material { get; set; }

        /// <summary>
        /// Initializes the material with the scene's assets (its textures are loaded).
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            if (this.Material != null)
            {
                this.Material.Initialize(this.Assets);
            }
        }
    }
}
