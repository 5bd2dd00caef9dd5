using System.Runtime.InteropServices;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// One contact point as the physics back end reports it, laid out sequentially so it can be
    /// read from the back end's contact records.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct InternalContactPoint3D
    {
        /// <summary>
        /// The distance between the bodies; negative when they penetrate.
        /// </summary>
        public float Distance;

        /// <summary>
        /// The contact normal, on the other body.
        /// </summary>
        public Vector3 Normal;

        /// <summary>
        /// The contact position on this body.
        /// </summary>
        public Vector3 PositionOnThis;

        /// <summary>
        /// The contact position on the other body.
        /// </summary>
        public Vector3 PositionOnOther;
    }
}
