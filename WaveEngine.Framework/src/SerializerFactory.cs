/*
 * Maps a SerializationType to a serializer for a given type. Every GetSerializer overload funnels
 * into GetSerializer(Type, SerializationType), and the overloads that take no type argument use
 * DefaultSerializationType. The default starts as AUTO, which the switch rejects, so a concrete
 * value must be set before first use. CleanAllCaches clears the type cache and the cache of each
 * serializer family.
 */
using System;
using WaveEngine.Common.Serialization;

namespace WaveEngine.Framework
{
    public class SerializerFactory
    {
        /// <summary>
        /// AUTO is set here, before any member of the class is used.
        /// </summary>
        static SerializerFactory()
        {
            // The default
            DefaultSerializationType = SerializationType.AUTO;
        }

        public static SerializationType DefaultSerializationType { get; set; }

        public static ISerializer GetSerializer<T>()
        {
            return GetSerializer(typeof(T));
        }

        public static ISerializer GetSerializer<T>(SerializationType serializationType)
        {
            return GetSerializer(typeof(T), serializationType);
        }

        public static ISerializer GetSerializer(Type type)
        {
            return GetSerializer(type, DefaultSerializationType);
        }

        public static void CleanAllCaches()
        {
            SerializationUtils.CleanWaveTypesCache();
            SerializerXml.CleanCache();
            SerializerJson.CleanCache();
            SerializerDataContract.CleanCache();
            SerializerProtobuf.CleanCache();
        }

        public static ISerializer GetSerializer(Type type, SerializationType serializationType)
        {
            switch (serializationType)
            {
                case SerializationType.XML:
                    return SerializerXml.GetSerializer(type);
                case SerializationType.JSON:
                    return SerializerJson.GetSerializer(type);
                case SerializationType.PROTOBUF:
                    // PROTOBUF needs Game.Current with an application and adapter, because it
                    // reads the adapter's IO manager.
                    return SerializerProtobuf.GetSerializer(type, Game.Current.Application.Adapter.IOManager);
                case SerializationType.DATACONTRACT:
                    return SerializerDataContract.GetSerializer(type);
                // AUTO, and any other value not listed above, ends up here.
                default:
                    throw new InvalidOperationException(string.Format("The specified serialization type is not valid: {0}.", serializationType));
            }
        }
    }
}
