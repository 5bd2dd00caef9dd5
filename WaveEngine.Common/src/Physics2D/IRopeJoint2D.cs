using WaveEngine.Common.Math;

namespace WaveEngine.Common.Physics2D
{
    /// <summary>
    /// A rope joint.
    /// </summary>
    /// <seealso cref="WaveEngine.Common.Physics2D.IJoint2D" />
    public interface IRopeJoint2D : IJoint2D
    {
        /// <summary>
        /// Gets or sets the maximum length.
        /// </summary>
        /// <value>
        /// The maximum length.
        /// </value>
        float MaxLength { get; set; }
    }
}
