using WaveEngine.Common.Math;

namespace WaveEngine.Common.VR
{
    /// <summary>
    /// VR Eye pose struct
    /// </summary>
    public struct VREyePose
    {
        /// <summary>
        /// defaul pose
        /// </summary>
        private static VREyePose defaultPose = new VREyePose()
        {
            Orientation = Quaternion.Identity,
            Projection = Matrix.Identity,
        };

        /// <summary>
        /// Position
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// Orientation
        /// </summary>
        public Quaternion Orientation;

        /// <summary>
        /// Projection
        /// </summary>
        public Matrix Projection;

        /// <summary>
        /// Returns a default pose
        /// </summary>
        public static VREyePose DefaultPose
        {
            // Position is never set in the default, so it keeps its type's default value.
            get
            {
                // VREyePose is a struct, so each caller gets its own copy, and reassigning its
                // fields leaves the shared default untouched.
                return VREyePose.defaultPose;
            }
        }
    }
}
