using System;
using SharpYaml.Serialization;
using SharpYaml.Serialization.Serializers;

namespace WaveEngine.Common.Serialization.YAML
{
    /// <summary>
    /// CustomYamlCollectionSerializer.
    /// </summary>
    public abstract class CustomYamlCollectionSerializer : CollectionSerializer, IYamlSerializable, IYamlSerializableFactory
    {
        /// <summary>
        /// Gets the main type for the serializer.
        /// </summary>
        /// <value>The type.</value>
        public abstract Type Type { get; }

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
        /// Read from (Deserializing) a YAML to an in-memory object. This method is called before the conversion of the node Tag because
        /// the node Tag may specify generic data.
        /// </summary>
        /// <param name="objectContext">A read context</param>
        /// <returns>The object created from YAML.</returns>
        public override object ReadYaml(ref ObjectContext objectContext)
        {
            // Errors are allowed for the whole of the shared serializer context from this point
            // on, not only for this collection.
            objectContext.SerializerContext.AllowErrors = true;
            return base.ReadYaml(ref objectContext);
        }

        /// <summary>
        /// Tries the create.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="typeDescriptor">The type descriptor.</param>
        /// <returns>A serializer or null if not handled</returns>
        public override IYamlSerializable TryCreate(SerializerContext context, ITypeDescriptor typeDescriptor)
        {
            // Handles the declared Type and anything that derives from it, for example List<int>
            // when Type is IList.
            if (!this.Type.IsAssignableFrom(typeDescriptor.Type))
            {
                return null;
            }

            return base.TryCreate(context, typeDescriptor);
        }
    }
}
