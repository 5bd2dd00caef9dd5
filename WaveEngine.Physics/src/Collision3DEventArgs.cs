using WaveEngine.Common.Math;

namespace WaveEngine.Physics
{
    /// <summary>
    /// Collision3D event arguments
    /// </summary>
    public class Collision3DEventArgs : System.EventArgs 
    {
        /// <summary>
        /// A Normal vector to the Collision impact.  You can use this vector to displace your bodies to a point where they no longer overlap
        /// </summary>
        public Vector3 Normal { get; set; }

        /// <summary>
        /// A Position vector in space at the point of collision
        /// </summary>
        public Vector3 Position { get; set; }

        /// <summary>
        /// Gets or sets the body3d a.
        /// </summary>
        /// <value>
        /// The body3d a.
        /// </value>
        public PhysicsBody3D Body3DA { get; set; }

        /// <summary>
        /// Gets or sets the body3d b.
        /// </summary>
        /// <value>
        /// The body3d b.
        /// </value>
        public PhysicsBody3D Body3DB { get; set; }
    }
}
