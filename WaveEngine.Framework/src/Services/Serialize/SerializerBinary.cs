/*
 * Writes and reads objects as binary-encoded SOAP 1.2 messages through a DataContractSerializer
 * built for one root type. Instances come only from GetSerializer, which caches one per requested
 * type in a static dictionary until CleanCache empties it. Serialize wraps the object as a message
 * body and writes it with a binary encoder. Deserialize builds the same encoder, reads a message
 * and returns its body, so both sides must use the same message version.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;

namespace WaveEngine.Framework.Services.Serialize
{
    public class SerializerBinary : ISerializer
    {
        /// <summary>
        /// Keyed by the type argument T; repeated GetSerializer calls for one type return the same
        /// instance.
        /// </summary>
        private static Dictionary<Type, ISerializer> serializersCache = new Dictionary<Type, ISerializer>();

        private DataContractSerializer serializer;
        private Type type;

        private SerializerBinary(Type type)
        {
            this.type = type;

            var knownTypes = SerializationUtils.GetWaveEngineTypes();

            // Known engine types let members declared as a base type, such as ScriptModel's
            // Component field, hold derived types.
            this.serializer = new DataContractSerializer(type, knownTypes);
        }

        public static ISerializer GetSerializer<T>()
        {
            ISerializer serializer;
            if (!serializersCache.TryGetValue(typeof(T), out serializer))
            {
                serializer = new SerializerBinary(typeof(T));
                serializersCache.Add(typeof(T), serializer);
            }
            return serializer;
        }

        public static void CleanCache()
        {
            serializersCache.Clear();
        }

        public void Serialize(Stream stream, object obj)
        {
            // The action string is left empty; only the body matters when the message is read
            // back.
            MessageVersion messageVersion = MessageVersion.Soap12WSAddressing10;
            Message message = Message.CreateMessage(messageVersion, string.Empty, obj, serializer);
            MessageEncodingBindingElement messageEncodingBindingElement = new BinaryMessageEncodingBindingElement() { MessageVersion = messageVersion };
            MessageEncoderFactory messageEncoderFactory = messageEncodingBindingElement.CreateMessageEncoderFactory();
            MessageEncoder messageEncoder = messageEncoderFactory.Encoder;
            messageEncoder.WriteMessage(message, stream);
        }

        public object Deserialize(Stream stream)
        {
            MessageVersion messageVersion = MessageVersion.Soap12WSAddressing10;
            MessageEncodingBindingElement messageEncodingBindingElement = new BinaryMessageEncodingBindingElement() { MessageVersion = messageVersion };
            MessageEncoderFactory messageEncoderFactory = messageEncodingBindingElement.CreateMessageEncoderFactory();
            MessageEncoder messageEncoder = messageEncoderFactory.Encoder;
            // The second argument is the maximum header size, so int.MaxValue puts no practical
            // limit on the headers read.
            Message message = messageEncoder.ReadMessage(stream, int.MaxValue);
            return message.GetBody<object>(serializer);
        }
    }
}
