using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Curves
{
    /// <summary>
    /// Describes a <typeparam name="T">value of the curve</typeparam> keyframe.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    public class CurveKeyframe<T>
    {
        /// <summary>
        /// Gets or sets the lerp (key position).
        /// </summary>
        public float Lerp;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public T Value;
    }
}
