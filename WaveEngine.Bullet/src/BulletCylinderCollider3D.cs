using System;
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// Cylinder-shaped Bullet collider
    /// </summary>
    public sealed class BulletCylinderCollider3D : BulletCollider3D<CylinderShape>, ICylinderColliderShape3D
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
                this.RefreshShapeDimension();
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
                this.RefreshShapeDimension();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BulletCylinderCollider3D" /> class.
        /// </summary>
        public BulletCylinderCollider3D()
        {
            this.radius = 1f / 2f;
            this.height = 2f;
            // The half extents are (radius, height, radius) at first; RefreshShapeDimension later
            // treats height as the full height.
            this.Shape = new CylinderShape(this.radius, this.height, this.radius);
            this.Shape.LocalScaling = Vector3.One;
            this.Shape.UserObject = this;
        }

        internal override void RefreshShapeDimension()
        {
            // Full size, then halved less the margin; e.g. radius 0.5, height 2, scale 1 and
            // margin 0.04 give (0.46, 0.96, 0.46). A negative height is clamped to 0.
            Vector3 size = new Vector3(this.radius * 2f, Math.Max(0, this.height), this.radius * 2f);
            this.Shape.ImplicitShapeDimensions = (size * this.Shape.LocalScaling) * 0.5f - Vector3.One * this.Shape.Margin;
        }
    }
}
