namespace WaveEngine.Components.Graphics3D
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Components.Shared.Graphics3D;

    /// <summary>
    /// A torus mesh around Y, of unit diameter, centred on the origin.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class TorusMesh : MeshComponent
    {
        private float thickness;

        /// <summary>
        /// Gets or sets the diameter of the tube.
        /// </summary>
        [DataMember]
        public float Thickness
        {
            get { return this.thickness; }
            set
            {
                this.thickness = value;
                this.Refresh();
            }
        }

        private int tessellation;

        /// <summary>
        /// Gets or sets the number of segments around the ring and the tube.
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
            return new List<Mesh> { GeometricPrimitive.Torus(1, this.thickness, this.tessellation).CreateMesh() };
        }

        /// <summary>
        /// Sets the default size.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.thickness = 0.333f;
            this.tessellation = 16;
        }
    }
}
