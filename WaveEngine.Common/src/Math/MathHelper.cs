namespace WaveEngine.Common.Math
{
    /// <summary>
    /// Common constants and scalar helpers.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// The value of pi.
        /// </summary>
        public const float Pi = (float)global::System.Math.PI;

        /// <summary>
        /// Pi times two.
        /// </summary>
        public const float TwoPi = (float)(global::System.Math.PI * 2);

        /// <summary>
        /// Pi divided by two.
        /// </summary>
        public const float PiOver2 = (float)(global::System.Math.PI / 2);

        /// <summary>
        /// Pi divided by four.
        /// </summary>
        public const float PiOver4 = (float)(global::System.Math.PI / 4);

        /// <summary>
        /// Restricts a value to the range [min, max].
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="min">The lower bound.</param>
        /// <param name="max">The upper bound.</param>
        /// <returns>The clamped value.</returns>
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>
        /// Linear interpolation between two values.
        /// </summary>
        /// <param name="value1">The value at amount 0.</param>
        /// <param name="value2">The value at amount 1.</param>
        /// <param name="amount">The weight of value2.</param>
        /// <returns>The interpolated value.</returns>
        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + ((value2 - value1) * amount);
        }

        /// <summary>
        /// The greater of two values.
        /// </summary>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        /// <returns>The greater value.</returns>
        public static float Max(float value1, float value2)
        {
            return value1 > value2 ? value1 : value2;
        }

        /// <summary>
        /// The smaller of two values.
        /// </summary>
        /// <param name="value1">The first value.</param>
        /// <param name="value2">The second value.</param>
        /// <returns>The smaller value.</returns>
        public static float Min(float value1, float value2)
        {
            return value1 < value2 ? value1 : value2;
        }

        /// <summary>
        /// Converts radians to degrees.
        /// </summary>
        /// <param name="radians">The angle in radians.</param>
        /// <returns>The angle in degrees.</returns>
        public static float ToDegrees(float radians)
        {
            return radians * (180f / Pi);
        }

        /// <summary>
        /// Converts degrees to radians.
        /// </summary>
        /// <param name="degrees">The angle in degrees.</param>
        /// <returns>The angle in radians.</returns>
        public static float ToRadians(float degrees)
        {
            return degrees * (Pi / 180f);
        }
    }
}
