using System;
using SharpYaml;

namespace WaveEngine.Common.Serialization.YAML
{
    /// <summary>
    /// CustomYamlScalarSerializer for byte array serialization.
    /// </summary>
    public class ByteArraySerializer : CustomYamlScalarSerializer
    {
        /// <summary>
        /// Gets the main type for the serializer.
        /// </summary>
        /// <value>The type.</value>
        public override Type Type
        {
            get
            {
                return typeof(byte[]);
            }
        }

        /// <summary>
        /// Custom convert base64 string to byte array.
        /// </summary>
        /// <param name="value">String value to convert.</param>
        /// <returns>Object converter.</returns>
        public override object ConvertFromString(string value)
        {
            // An input that is not valid base64 throws a FormatException.
            return Convert.FromBase64String(value);
        }

        /// <summary>
        /// Custom convert of object to string.
        /// </summary>
        /// <param name="value">Object to convert in a string value.</param>
        /// <returns>String value converted.</returns>
        public override string ConvertToString(object value)
        {
            var byteArray = value as byte[];
            if (byteArray != null)
            {
                return Convert.ToBase64String(byteArray);
            }

            // Only byte arrays are accepted; a null value also lands here, which ConvertTo in the
            // base class would pass through.
            throw new YamlException(string.Format("Unable to serialize scalar [{0}] not supported", value));
        }
    }
}
