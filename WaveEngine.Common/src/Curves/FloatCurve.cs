using System.Runtime.CompilerServices;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Math;

namespace WaveEngine.Common.Curves
{
    /// <summary>
    /// Describes a <see cref="float"/> curve.
    /// </summary>
    public class FloatCurve : Curve<float, FloatKeyframe>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FloatCurve"/> class.
        /// </summary>
        /// <param name="level">The level.</param>
        public FloatCurve(float level)
        {
            // Two equal keys at 0 and 1 make a flat curve over [0, 1] with a non-zero cached
            // range.
            this.AddKey(0, level);
            this.AddKey(1, level);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FloatCurve"/> class.
        /// </summary>
        public FloatCurve()
            : this(0)
        {
        }

        /// <inheritdoc />
        protected override float Lerp(float value1, float value2, float amount)
        {
            // Unclamped, so amount outside [0, 1] extrapolates.
            return MathHelper.Lerp(value1, value2, amount);
        }

        /// <inheritdoc />
        protected override FloatKeyframe CreateKey(float lerp, float value)
        {
            var keyframe = new FloatKeyframe
            {
                Lerp = lerp,
                Value = value
            };
            return keyframe;
        }
    }
}
