using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A ball and socket joint.
    /// </summary>
    public interface IPointToPointJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets or sets the local anchor a.
        /// </summary>
        Vector3 LocalAnchorA { get; set; }

        /// <summary>
        /// Gets or sets the local anchor b.
        /// </summary>
        Vector3 LocalAnchorB { get; set; }
    }
}
