using System;
using BulletSharp;
using WaveEngine.Common.Math;
using WaveEngine.Common.Physics3D;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// Typed base that stores the concrete native shape and routes scaling, disposal and point
    /// tests through it.
    /// </summary>
    public abstract class BulletCollider3D<T> : BulletCollider3D where T : CollisionShape
    {
        internal T Shape;

        /// <inheritdoc/>
        public override Vector3 LocalScaling
        {
            get
            {
                return this.Shape.LocalScaling;
            }
            set
            {
                this.Shape.LocalScaling = value;
                this.FireOnLocalScalingChanged();
            }
        }

        /// <inheritdoc/>
        internal override CollisionShape InternalShape
        {
            get
            {
                return this.Shape;
            }
        }

        /// <inheritdoc/>
        public override object InternalCollider
        {
            get
            {
                return this.Shape;
            }
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // Detaches from the body first, as the non-generic Dispose does, then clears it.
            if (this.Body != null)
            {
                this.Body.RemoveColliderShape(this);
            }

            this.Body = null;

            if (this.Shape != null)
            {
                // Shape is nulled after disposing so a second Dispose does nothing.
                this.Shape.Dispose();
                this.Shape = null;
            }
        }

        /// <summary>
        /// Tests for point by inside method.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns>True if inside the collider.</returns>
        protected bool TestPointByInsideMethod(ref Vector3 point, float tolerance)
        {
            bool result = false;

            if(this.Body != null)
            {
                if(this.InternalShape is BulletSharp.PolyhedralConvexShape convexShape)
                {
                    // World-to-local transform is the inverse of offset times body transform, so
                    // the point is tested in the shape's own space.
                    Matrix offset = this.OffsetTransform * this.Body.Transform;
                    offset = Matrix.Invert(offset);
                    Vector3 localPoint = Vector3.Transform(point, offset);

                    result = convexShape.IsInsideRef(ref localPoint, tolerance);
                }
            }

            return result;
        }

        /// <summary>
        /// Tests for point by inside method.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns>True if inside the collider</returns>
        protected bool TestPointByRayCast(ref Vector3 point, float tolerance)
        {
            bool result = false;
            
            if (this.InternalShape is BulletSharp.PolyhedralConvexShape convexShape)
            {
                Matrix offset = this.OffsetTransform * this.Body.Transform;
                offset = Matrix.Invert(offset);
                Vector3 localPoint = Vector3.Transform(point, offset);

                result = convexShape.IsInsideRef(ref localPoint, tolerance);
            }

            return result;
        }
    }

    /// <summary>
    /// Non-generic base that holds the owning body, the offset transform and the change events
    /// compound colliders listen to.
    /// </summary>
    public abstract class BulletCollider3D : IColliderShape3D
    {
        internal BulletPhysicBody3D Body;

        protected Vector3 offset = Vector3.Zero;

        /// <inheritdoc/>
        public object UserData { get; set; }

        public abstract Vector3 LocalScaling { get; set; }

        public abstract object InternalCollider { get; }

        /// <summary>
        /// An event that is raised when local scaling changed.
        /// </summary>
        internal event EventHandler OnLocalScalingChanged;

        /// <summary>
        /// An event that is raised when offset transform changed.
        /// </summary>
        internal event EventHandler OnOffsetTransformChanged;

        /// <summary>
        /// An event that is raised when shape instance changed.
        /// </summary>
        internal event EventHandler OnShapeInstanceChanged;

        internal virtual CollisionShape InternalShape { get; }

        internal virtual bool DebugDraw => true;

        private Matrix offsetTransform = Matrix.Identity;

        public Matrix OffsetTransform
        {
            get
            {
                return this.offsetTransform;
            }
            set
            {
                this.offsetTransform = value;
                // Raised on every assignment, even when the value is unchanged, so the parent
                // updates the child transform.
                this.OnOffsetTransformChanged?.Invoke(this, null);
            }
        }

        public virtual float Margin
        {
            get
            {
                return this.InternalShape.Margin;
            }
            set
            {
                // The margin is set before RefreshMargin so shapes that subtract it from their
                // dimensions see the new value.
                this.InternalShape.Margin = value;
                this.RefreshMargin();
            }
        }

        /// <inheritdoc/>
        public virtual void Dispose()
        {
            if (this.Body != null)
            {
                // Detaching from the body first keeps it from holding a disposed native shape.
                this.Body.RemoveColliderShape(this);
            }

            this.Body = null;

            // Only this event is cleared; offset and shape-instance subscribers remain attached.
            this.OnLocalScalingChanged = null;

            if (this.InternalShape != null)
            {
                this.InternalShape.Dispose();
            }
        }

        /// <summary>
        /// Simple colliders answer every index with themselves; compounds override this with an
        /// index lookup.
        /// </summary>
        internal virtual BulletCollider3D GetSubCollider(int index)
        {
            return this;
        }

        /// <summary>
        /// Returns the collider to use as a convex cast shape; null means none is available.
        /// </summary>
        internal virtual BulletCollider3D GetConvexShape()
        {
            return this;
        }

        /// <summary>
        /// Fires the local scaling changed event.
        /// </summary>
        internal void FireOnLocalScalingChanged()
        {
            this.OnLocalScalingChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Fires the shape instance changed.
        /// </summary>
        protected void FireOnShapeInstanceChanged()
        {
            this.OnShapeInstanceChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Internals the offset transform changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void ColliderOffsetTransformChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the margin.
        /// </summary>
        protected virtual void RefreshMargin()
        {
        }

        /// <summary>
        /// Refreshes the shape dimension.
        /// </summary>
        internal abstract void RefreshShapeDimension();
    }
}
