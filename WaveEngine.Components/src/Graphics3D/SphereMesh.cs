namespace WaveEngine.Components.Graphics3D
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Components.Shared.Graphics3D;

    /// <summary>
    /// A sphere mesh, centred on the origin.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class SphereMesh : MeshComponent
    {
        private float diameter;

        /// <summary>
        /// Gets or sets the diameter.
        /// </summary>
        [DataMember]
        public float Diameter
        {
            get { return this.diameter; }
            set
            {
                this.diameter = value;
                this.Refresh();
            }
        }

        private int tessellation;

        /// <summary>
        /// Gets or sets the number of rings from pole to pole.
        /// </summary>
        [DataMember]
        public int Tessellation
        {
            get { return this.tessellation; }
            set
            {
                this.tessellation = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Creates the mesh of the shape.
        /// </summary>
        /// <returns>The mesh.</returns>
        protected override List<Mesh> CreateMeshes()
        {
            return new List<Mesh> { GeometricPrimitive.Sphere(this.diameter, this.tessellation).CreateMesh() };
        }

        /// <summary>
        /// Sets the default size.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.diameter = 1;
            this.tessellation = 16;
        }
    }
}
