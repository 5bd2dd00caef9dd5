namespace WaveEngine.Components.Graphics3D
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Models;

    /// <summary>
    /// The materials of a model by the model's own material names: each name is mapped to the
    /// content path of a .wmat file, and the mesh renderer draws each mesh of the model with the
    /// material its name maps to; a mesh whose name is not mapped is drawn with the entity's
    /// <see cref="MaterialComponent"/>.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class MaterialsMap : Component
    {
        /// <summary>
        /// The .wmat paths by material name.
        /// </summary>
        [DataMember(Name = "Materials")]
        private Dictionary<string, string> materials;

        /// <summary>
        /// The material files as the assets read them, by path.
        /// </summary>
        private Dictionary<string, MaterialModel> models;

        /// <summary>
        /// Gets or sets the content paths of the .wmat files by the model's material names. The
        /// files are read through the scene's assets when the component starts, or at once when
        /// the map changes after that; a path that names no file throws the assets' exception
        /// there, and its meshes keep the entity's material.
        /// </summary>
        [RenderPropertyAsAsset(AssetType.Material)]
        public Dictionary<string, string> Materials
        {
            get
            {
                return this.materials;
            }

            set
            {
                this.materials = value;
                this.models.Clear();
                if (this.isInitialized)
                {
                    this.LoadMaterials();
                }
            }
        }

        /// <summary>
        /// Gets the model that the entity's mesh comes from, whose material names the map keys;
        /// null when the mesh comes from no model file.
        /// </summary>
        [DontRenderProperty]
        public InternalModel Model
        {
            get
            {
                return this.Owner?.FindComponent<MeshComponent>(false)?.InternalModel;
            }
        }

        /// <summary>
        /// Gets the material that a material name maps to, read again when the assets read its
        /// file anew (the editor does so when the .wmat changes).
        /// </summary>
        /// <param name="name">The material name.</param>
        /// <returns>The material, or null when the name is not mapped to a read file.</returns>
        internal Material GetMaterial(string name)
        {
            string path;
            MaterialModel model;
            if (name == null || this.materials == null || !this.materials.TryGetValue(name, out path) || path == null || !this.models.TryGetValue(path, out model))
            {
                return null;
            }

            model = MaterialComponent.Read(this.Assets, path, model);
            this.models[path] = model;
            return model.Material;
        }

        /// <summary>
        /// Starts with an empty map.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.materials = new Dictionary<string, string>();
            this.models = new Dictionary<string, MaterialModel>();
        }

        /// <summary>
        /// Reads the mapped material files when the component starts.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.LoadMaterials();
        }

        /// <summary>
        /// Reads each mapped material file once.
        /// </summary>
        private void LoadMaterials()
        {
            if (this.materials != null)
            {
                foreach (string path in this.materials.Values.Where(p => !string.IsNullOrEmpty(p)).Distinct())
                {
                    this.models[path] = MaterialComponent.Read(this.Assets, path, null);
                }
            }
        }
    }
}
