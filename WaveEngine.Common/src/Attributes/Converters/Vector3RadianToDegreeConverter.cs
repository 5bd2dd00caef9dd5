using WaveEngine.Common.Math;

namespace WaveEngine.Common.Attributes.Converters
{
    /// <summary>
    /// Shows a Vector3 of angles in radians as degrees.
    /// </summary>
    public class Vector3RadianToDegreeConverter : IConverter
    {
        /// <summary>
        /// Converts each component from radians to degrees.
        /// </summary>
        /// <param name="value">The angles in radians.</param>
        /// <returns>The angles in degrees.</returns>
        public object Convert(object value)
        {
            Vector3 radians = (Vector3)value;
            return new Vector3(MathHelper.ToDegrees(radians.X), MathHelper.ToDegrees(radians.Y), MathHelper.ToDegrees(radians.Z));
        }

        /// <summary>
        /// Converts each component from degrees to radians.
        /// </summary>
        /// <param name="value">The angles in degrees.</param>
        /// <returns>The angles in radians.</returns>
        public object ConvertBack(object value)
        {
            Vector3 degrees = (Vector3)value;
            return new Vector3(MathHelper.ToRadians(degrees.X), MathHelper.ToRadians(degrees.Y), MathHelper.ToRadians(degrees.Z));
        }
    }
}
