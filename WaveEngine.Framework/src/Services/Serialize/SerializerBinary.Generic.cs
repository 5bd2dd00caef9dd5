using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;

namespace WaveEngine.Framework.Services.Serialize
{
    /// <summary>
    /// Contains a binary serializer that allows serializing Wave Engine entities.
    /// </summary>
    /// <typeparam name="T">Serialization type</typeparam>
    public class SerializerBinary<T> : ISerializer
    {
        /// <summary>
        /// DataContractSerializer
        /// </summary>
        private DataContractSerializer serializer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializerBinary{T}" /> class.
        /// </summary>
        public SerializerBinary()
        {
            // Registering the engine's known types lets derived objects stored in a field of a
            // base type be written with their concrete type and read back as that type.
            List<System.Type> types = SerializationUtils.GetWaveEngineTypes();

            this.serializer = new DataContractSerializer(typeof(T), types);
        }

        /// <summary>
        /// Gets the serializer type.
        /// </summary>
        /// <value>
        /// The serializer type.
        /// </value>
        public System.Type SerializerType
        {
            get
            {
                return typeof(T);
            }
        }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="stream">The stream where the object will be serialized</param>
        /// <param name="obj">The object to be serialized</param>
        public void Serialize(Stream stream, object obj)
        {
            // Serialize and Deserialize must use the same message version; a stream written under
            // one version cannot be read by an encoder set to another.
            MessageVersion version = MessageVersion.Soap12WSAddressing10;
            // The message action is left empty because the message is only a container for the
            // body and is never sent to a service.
            Message writeMsg = Message.CreateMessage(version, string.Empty, obj, this.serializer);

            // The binary encoder writes the SOAP envelope in WCF's compact binary XML form rather
            // than text, so the output is only readable by a binary encoder.
            MessageEncodingBindingElement encoder = new BinaryMessageEncodingBindingElement();
            encoder.MessageVersion = version;
            MessageEncoderFactory encoderFactory = encoder.CreateMessageEncoderFactory();
            MessageEncoder messageEncoder = encoderFactory.Encoder;

            messageEncoder.WriteMessage(writeMsg, stream);
        }

        /// <summary>
        /// Deserializes the specified stream
        /// </summary>
        /// <param name="stream">The stream where the object is serialized</param>
        /// <returns>
        /// The deserialized object
        /// </returns>
        public object Deserialize(Stream stream)
        {
            MessageVersion version = MessageVersion.Soap12WSAddressing10;

            MessageEncodingBindingElement encoder = new BinaryMessageEncodingBindingElement();
            encoder.MessageVersion = version;
            MessageEncoderFactory encoderFactory = encoder.CreateMessageEncoderFactory();
            MessageEncoder messageEncoder = encoderFactory.Encoder;

            // int.MaxValue is the limit on headers read from the message, so effectively no header
            // limit is applied.
            Message readMsg = messageEncoder.ReadMessage(stream, int.MaxValue);
            // The body is read with the same serializer and known types used to write it; an
            // object written by a serializer of another T may fail to read.
            return readMsg.GetBody<T>(this.serializer);
        }
    }
}
