using System;
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// Capsule-shaped bullet collider
    /// </summary>
    public sealed class BulletCapsuleCollider3D : BulletCollider3D<CapsuleShape>, ICapsuleColliderShape3D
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
        /// Initializes a new instance of the <see cref="BulletCapsuleCollider3D" /> class.
        /// </summary>
        public BulletCapsuleCollider3D()
        {
            this.radius = 1f / 2f;
            this.height = 2f;
            // Bullet's capsule height excludes the end caps: 2 - 2*0.5 = 1 for the defaults.
            this.Shape = new CapsuleShape(this.radius, this.height - (this.radius * 2));
            this.Shape.LocalScaling = Vector3.One;
            this.Shape.UserObject = this;
        }

        internal override void RefreshShapeDimension()
        {
            // The cylinder part is the total height less both caps, clamped at 0; e.g. radius 0.5
            // and height 2 give size (1, 1, 1), so half dimensions (0.5, 0.5, 0.5).
            Vector3 size = new Vector3(this.radius * 2f, Math.Max(0, this.height - (this.radius * 2f)), this.radius * 2f);
            this.Shape.ImplicitShapeDimensions = (size * this.Shape.LocalScaling) * 0.5f;
        }
    }
}
