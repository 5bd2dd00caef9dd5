using System.Runtime.Serialization;

namespace WaveEngine.Common.IO
{
    /// <summary>
    /// Base class of the serializable objects. <see cref="DefaultValues"/> runs when an instance
    /// is constructed and also before it is deserialized, since the serializer does not call a
    /// constructor.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Common.IO")]
    public abstract class SerializableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableObject"/> class.
        /// </summary>
        protected SerializableObject()
        {
            this.DefaultValues();
        }

        /// <summary>
        /// Sets the default values of the instance.
        /// </summary>
        protected virtual void DefaultValues()
        {
        }

        /// <summary>
        /// Sets the default values before the serialized values are read.
        /// </summary>
        /// <param name="context">The streaming context.</param>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.DefaultValues();
        }
    }
}
