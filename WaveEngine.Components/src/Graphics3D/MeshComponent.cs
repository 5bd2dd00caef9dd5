namespace WaveEngine.Components.Graphics3D
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// The meshes of an entity: a mesh of a model file (<see cref="ModelPath"/> and
    /// <see cref="MeshName"/>), or all the meshes of the file without a name, or, in the derived
    /// primitives, a generated shape. The mesh renderers draw them.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class MeshComponent : BaseModel
    {
        /// <summary>
        /// The current meshes.
        /// </summary>
        private List<Mesh> meshes;

        /// <summary>
        /// The path of the model file.
        /// </summary>
        [DataMember(Name = "ModelPath")]
        private string modelPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeshComponent"/> class.
        /// </summary>
        public MeshComponent()
            : base("MeshComponent" + instances)
        {
        }

        /// <summary>
        /// Gets or sets the path of the model file the mesh comes from; another path, once the
        /// component has started, reads that model and builds the meshes again.
        /// </summary>
        [RenderPropertyAsAsset(AssetType.Model)]
        public string ModelPath
        {
            get
            {
                return this.modelPath;
            }

            set
            {
                if (this.modelPath != value)
                {
                    this.modelPath = value;
                    this.InternalModel = null;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the mesh in the model file; without one, every mesh of the
        /// file is drawn (at the entity's transform, without the transforms of the file's nodes).
        /// </summary>
        [DataMember]
        public string MeshName { get; set; }

        /// <summary>
        /// Gets the meshes (the parts of the mesh, one per material).
        /// </summary>
        public override List<Mesh> Meshes
        {
            get { return this.meshes; }
        }

        /// <summary>
        /// Gets the number of meshes.
        /// </summary>
        public override int MeshCount
        {
            get { return this.meshes != null ? this.meshes.Count : 0; }
        }

        /// <summary>
        /// Gets the model the mesh was read from, when it comes from a model file.
        /// </summary>
        [DontRenderProperty]
        public InternalModel InternalModel { get; internal set; }

        /// <summary>
        /// Gets the content of the mesh in its model file.
        /// </summary>
        internal MeshContent MeshContent { get; private set; }

        /// <summary>
        /// Builds the meshes when the component starts.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.RefreshMeshes();
        }

        /// <summary>
        /// Builds the meshes again and tells the listeners, once the component has started.
        /// </summary>
        protected void Refresh()
        {
            if (this.isInitialized)
            {
                this.RefreshMeshes();
            }
        }

        /// <summary>
        /// Creates the meshes: here the mesh of the model file, found by name, or the parts of
        /// all its meshes without a name.
        /// </summary>
        /// <returns>The meshes, or null when there is no such mesh.</returns>
        protected virtual List<Mesh> CreateMeshes()
        {
            if (this.InternalModel == null && !string.IsNullOrEmpty(this.ModelPath))
            {
                this.InternalModel = this.Assets.LoadAsset<InternalModel>(this.ModelPath);
            }

            if (string.IsNullOrEmpty(this.MeshName))
            {
                this.MeshContent = null;
                return this.InternalModel?.Meshes.SelectMany(m => m.MeshParts).ToList();
            }

            this.MeshContent = this.InternalModel?.Meshes.FirstOrDefault(m => m.Name == this.MeshName);
            return this.MeshContent?.MeshParts;
        }

        /// <summary>
        /// Builds the meshes and their bounding box, and raises the refreshed event.
        /// </summary>
        private void RefreshMeshes()
        {
            this.meshes = this.CreateMeshes();

            BoundingBox? box = null;
            if (this.meshes != null)
            {
                foreach (Mesh mesh in this.meshes.Where(m => m.BoundingBox.HasValue))
                {
                    box = box.HasValue ? WaveEngine.Common.Math.BoundingBox.CreateMerged(box.Value, mesh.BoundingBox.Value) : mesh.BoundingBox;
                }
            }

            this.BoundingBox = box;
            this.ThrowRefreshEvent();
        }
    }
}
