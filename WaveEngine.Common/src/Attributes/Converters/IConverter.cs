namespace WaveEngine.Common.Attributes.Converters
{
    /// <summary>
    /// Converts a property value to the form the property editor shows, and back.
    /// </summary>
    public interface IConverter
    {
        /// <summary>
        /// Converts the property value to the shown value.
        /// </summary>
        /// <param name="value">The property value.</param>
        /// <returns>The shown value.</returns>
        object Convert(object value);

        /// <summary>
        /// Converts the shown value back to the property value.
        /// </summary>
        /// <param name="value">The shown value.</param>
        /// <returns>The property value.</returns>
        object ConvertBack(object value);
    }
}
