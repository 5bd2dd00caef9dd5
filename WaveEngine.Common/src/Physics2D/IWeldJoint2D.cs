using WaveEngine.Common.Serialization;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// A weld joint
    /// </summary>
    /// <seealso cref="WaveEngine.Common.Physics2D.IJoint2D" />
    public interface IWeldJoint2D : IJoint2D
    {
        /// <summary>
        /// Gets the reference angle.
        /// </summary>
        /// <value>
        /// The reference angle.
        /// </value>
        float ReferenceAngle { get; }

        /// <summary>
        /// Gets or sets the frequency hz.
        /// </summary>
        /// <value>
        /// The frequency hz.
        /// </value>
        float FrequencyHz { get; set; }

        /// <summary>
        /// Gets or sets the damping ratio.
        /// </summary>
        /// <value>
        /// The damping ratio.
        /// </value>
        float DampingRatio { get; set; }
    }
}
