using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// Cone-shaped bullet collider
    /// </summary>
    public sealed class BulletConeCollider3D : BulletCollider3D<ConeShape>, IConeColliderShape3D
    {
        private float radius;

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>
        /// The radius.
        /// </value>
        public float Radius
        {
            get
            {
                return this.radius;
            }

            set
            {
                this.radius = value;
                // Writes straight to the native shape; RefreshShapeDimension sets the same two
                // values again when the shape must be rebuilt.
                this.Shape.Radius = this.radius;
            }
        }

        private float height;

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public float Height
        {
            get
            {
                return this.height;
            }

            set
            {
                this.height = value;
                this.Shape.Height = this.height;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BulletConeCollider3D" /> class.
        /// </summary>
        public BulletConeCollider3D()
        {
            // Defaults: radius 0.5 and height 2, a cone 1 unit wide and 2 tall.
            this.radius = 1f / 2f;
            this.height = 2f;
            this.Shape = new ConeShape(this.radius, this.height);
            this.Shape.LocalScaling = Vector3.One;
            this.Shape.UserObject = this;
        }

        internal override void RefreshShapeDimension()
        {
            this.Shape.Radius = this.radius;
            this.Shape.Height = this.height;
        }
    }
}
