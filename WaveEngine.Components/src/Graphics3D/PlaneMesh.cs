namespace WaveEngine.Components.Graphics3D
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Shared.Graphics3D;

    /// <summary>
    /// A rectangle mesh through the origin, facing its normal.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics3D")]
    public class PlaneMesh : MeshComponent
    {
        private Vector3 normal;

        /// <summary>
        /// Gets or sets the direction the plane faces.
        /// </summary>
        [DataMember]
        public Vector3 Normal
        {
            get { return this.normal; }
            set
            {
                this.normal = value;
                this.Refresh();
            }
        }

        private float width;

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        [DataMember]
        public float Width
        {
            get { return this.width; }
            set
            {
                this.width = value;
                this.Refresh();
            }
        }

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

        private bool twoSides;

        /// <summary>
        /// Gets or sets a value indicating whether the back face is drawn too.
        /// </summary>
        [DataMember]
        public bool TwoSides
        {
            get { return this.twoSides; }
            set
            {
                this.twoSides = value;
                this.Refresh();
            }
        }

        private bool uvHorizontalFlip;

        /// <summary>
        /// Gets or sets a value indicating whether the texture is mirrored left to right.
        /// </summary>
        [DataMember]
        public bool UVHorizontalFlip
        {
            get { return this.uvHorizontalFlip; }
            set
            {
                this.uvHorizontalFlip = value;
                this.Refresh();
            }
        }

        private bool uvVerticalFlip;

        /// <summary>
        /// Gets or sets a value indicating whether the texture is mirrored top to bottom.
        /// </summary>
        [DataMember]
        public bool UVVerticalFlip
        {
            get { return this.uvVerticalFlip; }
            set
            {
                this.uvVerticalFlip = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Creates the mesh of the shape.
        /// </summary>
        /// <returns>The mesh.</returns>
        protected override List<Mesh> CreateMeshes()
        {
            return new List<Mesh> { GeometricPrimitive.Plane(this.normal, this.width, this.height, this.twoSides, this.uvHorizontalFlip, this.uvVerticalFlip).CreateMesh() };
        }

        /// <summary>
        /// Sets the default size.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.normal = Vector3.UnitY;
            this.width = 1;
            this.height = 1;
        }
    }
}
