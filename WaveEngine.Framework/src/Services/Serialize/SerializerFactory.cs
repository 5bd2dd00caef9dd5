/*
 * Chooses one of the cached serializers by format. The parameterless GetSerializer uses the static
 * SerializationType, which the static constructor sets to DATACONTRACT. The overload maps each
 * enum value to its serializer class.
 */
using System.Xml.Serialization;
using System;
using System.Xml.Schema;

namespace WaveEngine.Framework.Services.Serialize
{
    public enum SerializationType
    {
        DATACONTRACT,
        XML,
        JSON,
        BINARY
    }

    public class SerializerFactory
    {
        public static SerializationType SerializationType { get; set; }

        static SerializerFactory()
        {
            SerializationType = SerializationType.DATACONTRACT;
        }

        public SerializerFactory()
        {
        }

        public static ISerializer GetSerializer<T>()
        {
            // A change to SerializationType affects only later calls; serializers already handed
            // out keep their format.
            return GetSerializer<T>(SerializationType);
        }

        /// <summary>
        /// Clean all serializers cache.
        /// </summary>
        public static void CleanAllCaches()
        {
            // Serializers are rebuilt on the next request, but their known types still come from
            // the SerializationUtils assembly cache unless SerializationUtils.CleanWaveTypesCache
            // is also called.
            SerializerXml.CleanCache();
            SerializerJson.CleanCache();
            SerializerDataContract.CleanCache();
        }

        public static ISerializer GetSerializer<T>(SerializationType serializationType)
        {
            switch (serializationType)
            {
                case SerializationType.BINARY:
                    // BINARY has no serializer class and always throws.
                    throw new NotSupportedException("Binary serialization is not supported.");
                case SerializationType.XML:
                    return SerializerXml.GetSerializer<T>();
                case SerializationType.JSON:
                    return SerializerJson.GetSerializer<T>();
                case SerializationType.DATACONTRACT:
                // Values outside the enum, such as a cast 7, fall through to the data contract
                // serializer.
                default:
                    return SerializerDataContract.GetSerializer<T>();
            }
        }
    }
}
