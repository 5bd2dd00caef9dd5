using System;
using SharpYaml;
using SharpYaml.Events;
using SharpYaml.Serialization;
using SharpYaml.Serialization.Serializers;

namespace WaveEngine.Common.Serialization.YAML
{
    /// <summary>
    /// CustomYamlScalarSerializer.
    /// </summary>
    public abstract class CustomYamlScalarSerializer : ScalarSerializerBase, IYamlSerializable, IYamlSerializableFactory
    {
        /// <summary>
        /// Gets the main type for the serializer.
        /// </summary>
        /// <value>The type.</value>
        public abstract Type Type { get; }

        /// <summary>
        /// Custom convert from string.
        /// </summary>
        /// <param name="value">String value to convert.</param>
        /// <returns>Converted object.</returns>
        public abstract object ConvertFromString(string value);

        /// <summary>
        /// Custom convert to string.
        /// </summary>
        /// <param name="value">Object to convert.</param>
        /// <returns>Object converted.</returns>
        public abstract string ConvertToString(object value);

        /// <summary>
        /// Gets the IsFactory.
        /// </summary>
        /// <value>is factory.</value>
        public virtual bool IsFactory
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the create.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="typeDescriptor">The type descriptor.</param>
        /// <returns>A ScalarSerializer or null if not handled</returns>
        public IYamlSerializable TryCreate(SerializerContext context, ITypeDescriptor typeDescriptor)
        {
            // This instance itself is the serializer for every matching type, so subclasses must
            // not keep any state that belongs to one type.
            if (!this.Type.IsAssignableFrom(typeDescriptor.Type))
            {
                return null;
            }

            return this;
        }

        /// <summary>
        /// Convert a <see cref="Scalar" /> node to an instance of <see cref="object.Type" />.
        /// </summary>
        /// <param name="context">A read context</param>
        /// <param name="fromScalar">The scalar to convert from.</param>
        /// <returns>The instance of the object created from the scalar node.</returns>
        public override object ConvertFrom(ref ObjectContext context, Scalar fromScalar)
        {
            return this.ConvertFromString(fromScalar.Value);
        }

        /// <summary>
        /// Convert an instance of <see cref="object.Type" /> to a <see cref="Scalar" /> node.
        /// </summary>
        /// <param name="objectContext">A write context</param>
        /// <returns>The scalar node with a value from the specified object.</returns>
        public override string ConvertTo(ref ObjectContext objectContext)
        {
            var value = objectContext.Instance;
            // Null is passed on to ConvertToString, so a subclass must handle null or throw.
            if (value == null || this.Type.IsAssignableFrom(value.GetType()))
            {
                // Clearing the anchor and tag writes a plain scalar, without an alias or a type
                // tag.
                objectContext.Anchor = null;
                objectContext.Tag = null;
                return this.ConvertToString(value);
            }

            throw new YamlException(string.Format("Unable to serialize scalar [{0}] not supported", value));
        }
    }
}
