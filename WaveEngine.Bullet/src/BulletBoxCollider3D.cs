/*
 * Box collider that recomputes the Bullet box's half extents from a stored size, the shape's
 * scaling and its margin whenever the size or the margin changes.
 */
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    public sealed class BulletBoxCollider3D : BulletCollider3D<BoxShape>, IBoxColliderShape3D
    {
        private Vector3 size;
        
        public BulletBoxCollider3D()
        {
            this.size = Vector3.One;
            // A 0.5 half extent gives a unit box, matching the default size of One at a scaling of
            // One.
            this.Shape = new BoxShape(0.5f);
            this.Shape.LocalScaling = Vector3.One;
            this.Shape.UserObject = this;
        }

        /// <inheritdoc/>
        internal override void RefreshShapeDimension()
        {
            // Half extents are the size times half the scaling, minus the margin on every axis.
            // For example, size (2,2,2), scaling 1 and margin 0.04 give 0.96 per axis. Bullet
            // keeps a box's margin inside these dimensions.
            this.Shape.ImplicitShapeDimensions = this.size * (this.Shape.LocalScaling * 0.5f) - Vector3.One * this.Shape.Margin;
        }

        /// <inheritdoc/>
        protected override void RefreshMargin()
        {
            base.RefreshMargin();

            // Runs after the base step, so the extents are rebuilt with the new margin.
            this.RefreshShapeDimension();
        }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public Vector3 Size
        {
            get 
            { 
                return this.size;
            }

            set
            {
                this.size = value;
                this.RefreshShapeDimension();
            }
        }
    }
}
