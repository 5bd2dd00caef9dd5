using BulletSharp;

namespace WaveEngine.Bullet
{
    /// <summary>
    /// A empty collider shape for static bodies
    /// </summary>
    public sealed class BulletEmptyCollider3D : BulletCollider3D<EmptyShape>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BulletEmptyCollider3D" /> class.
        /// </summary>
        public BulletEmptyCollider3D()
        {
            this.Shape = new EmptyShape();
            // UserObject links the native shape back to this wrapper.
            this.Shape.UserObject = this;
        }

        /// <summary>
        /// An empty shape has no convex form, so callers get null.
        /// </summary>
        internal override BulletCollider3D GetConvexShape()
        {
            return null;
        }

        internal override void RefreshShapeDimension()
        {
            // nothing to refresh here
        }
    }
}
