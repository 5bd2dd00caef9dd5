using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics3D
{
    /// <summary>
    /// A joint that turns two bodies around their axes at a ratio.
    /// </summary>
    public interface IGearJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets or sets the axis in a.
        /// </summary>
        Vector3 AxisInA { get; set; }

        /// <summary>
        /// Gets or sets the axis in b.
        /// </summary>
        Vector3 AxisInB { get; set; }

        /// <summary>
        /// Gets or sets the ratio.
        /// </summary>
        float Ratio { get; set; }
    }
}
