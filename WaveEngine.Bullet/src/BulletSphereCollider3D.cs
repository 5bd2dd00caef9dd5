/*
 * Sphere collider that keeps its radius in a field and pushes it to the Bullet sphere as the
 * unscaled radius whenever the radius or the margin changes.
 */
using BulletSharp;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    public sealed class BulletSphereCollider3D : BulletCollider3D<SphereShape>, ISphereColliderShape3D
    {
        private float radius;
       
        /// <summary>
        /// Initializes a new instance of the <see cref="BulletSphereCollider3D"/> class.
        /// </summary>
        public BulletSphereCollider3D()
        {
            this.radius = 0.5f;
            // A 0.5 radius gives a unit-diameter sphere, matching the box collider's default size
            // of One.
            this.Shape = new SphereShape(this.radius);
            this.Shape.UserObject = this;
        }

        /// <inheritdoc/>
        internal override void RefreshShapeDimension()
        {
            // The value is set as the unscaled radius, and Bullet applies the shape's local
            // scaling on top of it.
            this.Shape.SetUnscaledRadius(this.radius);
        }

        /// <inheritdoc/>
        protected override void RefreshMargin()
        {
            base.RefreshMargin();

            // Reapplies the stored radius after the base margin step.
            this.RefreshShapeDimension();
        }

        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        /// <value>The radius.</value>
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
    }
}
