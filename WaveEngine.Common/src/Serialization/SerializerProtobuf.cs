using ProtoBuf.Meta;
using System;
using System.IO;
using WaveEngine.Common.IO;

namespace WaveEngine.Common.Serialization
{
    /// <summary>
    /// Unlike the other serializers, every call returns a new instance, but all of them share one
    /// lazily built protobuf-net model.
    /// </summary>
    public class SerializerProtobuf : ISerializer
    {
        public static readonly string ProtoSchemaFileName = "proto.wschema";

        private static readonly string ProtoSchemaDefaultPath = "Content/" + ProtoSchemaFileName;

        private static Lazy<RuntimeTypeModel> runtimeModel;

        private Type serializerType;

        private RuntimeTypeModel serializerRuntimeModel;

        private static object createLock = new object();

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <returns>The ISerializer instance</returns>
        public static ISerializer GetSerializer<T>()
        {
            return SerializerProtobuf.GetSerializer(typeof(T));
        }

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <typeparam name="T">THe object type</typeparam>
        /// <param name="ioManager">The IOManager used to read the 'proto.wschema' file</param>
        /// <returns>The ISerializer instance</returns>
        public static ISerializer GetSerializer<T>(IIOManager ioManager)
        {
            return SerializerProtobuf.GetSerializer(typeof(T), ioManager);
        }

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <param name="type">The object type.</param>
        /// <returns>The ISerializer instance</returns>
        public static ISerializer GetSerializer(Type type)
        {
            return SerializerProtobuf.GetSerializer(type, null);
        }

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <param name="type">The object type.</param>
        /// <param name="ioManager">The IOManaer used to read the 'proto.wschema' file</param>
        /// <returns>The ISerializer instance</returns>
        public static ISerializer GetSerializer(Type type, IIOManager ioManager)
        {
            // Only the first call creates the Lazy, so the ioManager of that first call decides
            // whether the schema file is used; later ioManager arguments are ignored until
            // CleanCache.
            if (runtimeModel == null)
            {
                lock (SerializerProtobuf.createLock)
                {
                    if (runtimeModel == null)
                    {
                        runtimeModel = new Lazy<RuntimeTypeModel>(() =>
                        {
                            // The model is built on first use of Value, which happens in the
                            // constructor just below, so schema loading errors surface from
                            // GetSerializer.
                            return BuildRuntimeModel(ioManager);
                        });
                    }
                }
            }

            return new SerializerProtobuf(type);
        }

        /// <summary>
        /// Cleans the cache.
        /// </summary>
        public static void CleanCache()
        {
            // Instances already created keep the old model; only serializers obtained after this
            // call see a rebuilt one.
            runtimeModel = null;
        }

        public static bool ExistProtoSchemaFile(IIOManager ioManager)
        {
            // The schema is always looked up at "Content/proto.wschema".
            return ioManager.ExistsContentFile(SerializerProtobuf.ProtoSchemaDefaultPath);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializerProtobuf" /> class.
        /// </summary>
        /// <param name="type">The object type.</param>
        private SerializerProtobuf(Type type)
        {
            this.serializerType = type;
            // Reading Value here forces the shared model to be built before the instance is
            // returned.
            this.serializerRuntimeModel = runtimeModel.Value;
        }

        /// <summary>
        /// Builds the runtime model.
        /// </summary>
        /// <param name="ioManager">The IOManager used to read the 'proto.wschema' file.</param>
        /// <returns>A RuntimeTypeModel with the WaveEngine types related to serialization</returns>
        private static RuntimeTypeModel BuildRuntimeModel(IIOManager ioManager)
        {
            ProtobufModelBuilder modelBuilder = new ProtobufModelBuilder(SerializationUtils.WaveEngineTypesAndInterfaces);

            // A null ioManager skips the schema check and falls back to building the model from
            // the engine types alone.
            bool existSchemaFile = ioManager != null && SerializerProtobuf.ExistProtoSchemaFile(ioManager);

            if (existSchemaFile)
            {
                using (Stream stream = ioManager.OpenContentFile(SerializerProtobuf.ProtoSchemaDefaultPath))
                {
                    // Returning inside the using still disposes the schema stream before the model
                    // is handed back.
                    modelBuilder.BuildFromSchema(stream);
                    return modelBuilder.RuntimeModel;
                }
            }

            modelBuilder.Build();
            return modelBuilder.RuntimeModel;
        }

        /// <summary>
        /// Serializes the specific type stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="obj">The object instance</param>
        public void Serialize(Stream stream, object obj)
        {
            this.serializerRuntimeModel.Serialize(stream, obj);
        }

        /// <summary>
        /// Deserializes the stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The object</returns>
        public object Deserialize(Stream stream)
        {
            // The stored type tells protobuf-net what to create, because the binary data carries
            // no type name.
            return this.serializerRuntimeModel.Deserialize(stream, null, this.serializerType);
        }
    }
}
