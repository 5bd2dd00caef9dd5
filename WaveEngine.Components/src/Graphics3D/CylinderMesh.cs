namespace WaveEngine.Components.Graphics3D
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Components.Shared.Graphics3D;

    /// <summary>
    /// A cylinder mesh along Y, centred on the origin.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class CylinderMesh : MeshComponent
    {
        private float height;

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        [DataMember]
        public float Height
        {
            get { return this.height; }
            set
            {
                this.height = value;
                this.Refresh();
            }
        }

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
        /// Gets or sets the number of sides.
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
            return new List<Mesh> { GeometricPrimitive.Cylinder(this.height, this.diameter, this.tessellation).CreateMesh() };
        }

        /// <summary>
        /// Sets the default size.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.height = 1;
            this.diameter = 1;
            this.tessellation = 16;
        }
    }
}
