using WaveEngine.Common.Math;

namespace WaveEngine.Common.Attributes.Converters
{
    /// <summary>
    /// Shows a float angle in radians as degrees.
    /// </summary>
    public class FloatRadianToDegreeConverter : IConverter
    {
        /// <summary>
        /// Converts radians to degrees.
        /// </summary>
        /// <param name="value">The angle in radians.</param>
        /// <returns>The angle in degrees.</returns>
        public object Convert(object value)
        {
            return MathHelper.ToDegrees((float)value);
        }

        /// <summary>
        /// Converts degrees to radians.
        /// </summary>
        /// <param name="value">The angle in degrees.</param>
        /// <returns>The angle in radians.</returns>
        public object ConvertBack(object value)
        {
            return MathHelper.ToRadians((float)value);
        }
    }
}
