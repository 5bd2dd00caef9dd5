namespace WaveEngine.Components.Graphics3D
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Components.Shared.Graphics3D;

    /// <summary>
    /// A cube mesh, centred on the origin.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class CubeMesh : MeshComponent
    {
        private float size;

        /// <summary>
        /// Gets or sets the side.
        /// </summary>
        [DataMember]
        public float Size
        {
            get { return this.size; }
            set
            {
                this.size = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Creates the mesh of the shape.
        /// </summary>
        /// <returns>The mesh.</returns>
        protected override List<Mesh> CreateMeshes()
        {
            return new List<Mesh> { GeometricPrimitive.Cube(this.size).CreateMesh() };
        }

        /// <summary>
        /// Sets the default size.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.size = 1;
        }
    }
}
