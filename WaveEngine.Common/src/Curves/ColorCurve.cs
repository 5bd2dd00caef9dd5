/*
 * Supplies the color-specific steps for the generic curve base: blending two colors when a
 * position falls between keyframes, and building the keyframe object that the base's AddKey
 * inserts in position order.
 */
using System.Runtime.CompilerServices;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Common.Curves
{
    /// <summary>
    /// Describes a <see cref="Color"/> curve.
    /// </summary>
    public class ColorCurve : Curve<Color, ColorKeyframe>
    {
        /// <inheritdoc />
        protected override Color Lerp(Color value1, Color value2, float amount)
        {
            // The base passes the fraction of the gap between the two surrounding keyframes, so an
            // amount of 0.5 gives the midpoint color.
            return Color.Lerp(value1, value2, amount);
        }

        /// <inheritdoc />
        protected override ColorKeyframe CreateKey(float lerp, Color value)
        {
            ColorKeyframe keyframe = new ColorKeyframe
            {
                Lerp = lerp,
                Value = value
            };
            return keyframe;
        }
    }
}
