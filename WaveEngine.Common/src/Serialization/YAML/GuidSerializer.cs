using System;

namespace WaveEngine.Common.Serialization.YAML
{
    /// <summary>
    /// CustomYamlScalarSerializer for Guid serialization.
    /// </summary>
    public class GuidSerializer : CustomYamlScalarSerializer
    {
        /// <summary>
        /// Gets the main type for the serializer.
        /// </summary>
        /// <value>The type.</value>
        public override Type Type
        {
            get
            {
                return typeof(Guid);
            }
        }

        /// <summary>
        /// Custom convert string to Guid.
        /// </summary>
        /// <param name="value">String value to convert.</param>
        /// <returns>Object converter.</returns>
        public override object ConvertFromString(string value)
        {
            // Guid.Parse accepts the usual Guid text formats and throws a FormatException on
            // anything else.
            return Guid.Parse(value);
        }

        /// <summary>
        /// Custom convert of object to string.
        /// </summary>
        /// <param name="value">Object to convert in a string value.</param>
        /// <returns>String value converted.</returns>
        public override string ConvertToString(object value)
        {
            // Guid.ToString gives the dashed D format, which Guid.Parse reads back; a null value
            // throws here.
            return value.ToString();
        }
    }
}
