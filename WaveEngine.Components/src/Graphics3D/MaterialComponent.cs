namespace WaveEngine.Components.Graphics3D
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Models;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// The material the mesh renderers of the entity draw its meshes with: the material of a
    /// .wmat file named by <see cref="MaterialPath"/>, or a material set directly.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class MaterialComponent : Component
    {
        /// <summary>
        /// The content path of the material file.
        /// </summary>
        [DataMember(Name = "MaterialPath")]
        private string materialPath;

        /// <summary>
        /// The material file as the assets read it, the one <see cref="Material"/> was taken from;
        /// null while no file has been read.
        /// </summary>
        private MaterialModel model;

        /// <summary>
        /// Gets or sets the material. A material set before the component starts is initialized
        /// with the scene's assets when it starts; one set later is expected initialized. A
        /// material file named by <see cref="MaterialPath"/> puts its material here.
        /// </summary>
        [DataMember]
        public Material Material { get; set; }

        /// <summary>
        /// Gets or sets the content path of the .wmat file whose material is drawn. The file is
        /// read through the scene's assets when the component starts, or at once when the path
        /// changes after that; a path that names no file throws the assets' exception there (in
        /// the editor, its error handler logs it and the entity keeps its <see cref="Material"/>).
        /// A path set to null leaves the material as it is.
        /// </summary>
        [RenderPropertyAsAsset(AssetType.Material)]
        public string MaterialPath
        {
            get
            {
                return this.materialPath;
            }

            set
            {
                this.materialPath = value;
                this.model = null;
                if (this.isInitialized && !string.IsNullOrEmpty(value))
                {
                    this.LoadMaterial();
                }
            }
        }

        /// <summary>
        /// Reads a material file through the assets, which keep it by its path, and initializes
        /// its material when the assets hold another read of the file than the one given.
        /// </summary>
        /// <param name="assets">The scene's assets.</param>
        /// <param name="path">The content path of the file.</param>
        /// <param name="loaded">The read taken before, or null.</param>
        /// <returns>The current read of the file.</returns>
        internal static MaterialModel Read(AssetsContainer assets, string path, MaterialModel loaded)
        {
            var model = assets.LoadModel<MaterialModel>(path, true);
            if (model != loaded)
            {
                model.Material.Initialize(assets);
            }

            return model;
        }

        /// <summary>
        /// Takes the material of the file again when the assets read the file anew (the editor
        /// does so when the .wmat changes), so each scene using it draws the new material.
        /// </summary>
        internal void Refresh()
        {
            MaterialModel current = this.model != null ? Read(this.Assets, this.materialPath, this.model) : null;
            if (current != this.model)
            {
                this.model = current;
                this.Material = current.Material;
            }
        }

        /// <summary>
        /// Reads the material file, or initializes the material set directly, with the scene's
        /// assets (its textures are loaded).
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            if (!string.IsNullOrEmpty(this.materialPath))
            {
                this.LoadMaterial();
            }
            else if (this.Material != null)
            {
                this.Material.Initialize(this.Assets);
            }
        }

        /// <summary>
        /// Reads the material file and takes its material.
        /// </summary>
        private void LoadMaterial()
        {
            this.model = Read(this.Assets, this.materialPath, null);
            this.Material = this.model.Material;
        }
    }
}
