using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Physics3D
{
    /// <summary>
    /// Event arguments for collision events.
    /// </summary>
    public class Physic3DCollisionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets or sets the normal of collision.
        /// </summary>
        /// <value>The normal.</value>
        public Vector3 Normal { get; set; }

        /// <summary>
        /// Gets or sets the position of collision.
        /// </summary>
        /// <value>The position.</value>
        public Vector3 Position { get; set; }

        /// <summary>
        /// Gets or sets the first rigid body that collide.
        /// </summary>
        /// <value>The body3 D A.</value>
        public RigidBody3D Body3DA { get; set; }

        /// <summary>
        /// Gets or sets the second rigid body that collide.
        /// </summary>
        /// <value>The body3 D B.</value>
        public RigidBody3D Body3DB { get; set; }
    }
}
