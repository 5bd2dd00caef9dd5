/*
 * Builds one shared SharpYaml serializer set up for the engine and hands it out to every caller.
 * GetSerializer creates it lazily on first use, and CleanCache drops it so the next call rebuilds
 * the settings and rescans the assemblies. While being built, the serializer installs an alias
 * generator that names each IdentifiableObject by its Id and remaps engine attributes to their
 * YAML equivalents. It then creates and registers every concrete custom scalar, object and
 * collection serializer found in the two engine assemblies. Serialize, Deserialize and
 * DeserializeInto all pass straight through to that configured serializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Serialization.YAML;
using SharpYaml;
using SharpYaml.Serialization;

namespace WaveEngine.Common.Serialization
{
    /// <summary>
    /// Serializer to YAML.
    /// </summary>
    public class SerializerYaml : ISerializer
    {
        /// <summary>
        /// AttributeRemap returns these shared instances for ignored members and for members
        /// without an order, so those cases allocate nothing per call.
        /// </summary>
        private static readonly YamlIgnoreAttribute ignoreAttribute = new YamlIgnoreAttribute();
        private static readonly YamlMemberAttribute memberAttribute = new YamlMemberAttribute();

        /// <summary>
        /// The serializer.
        /// </summary>
        private Serializer serializer;
        /// <summary>
        /// The single instance handed out for every type; it is null before the first GetSerializer
        /// call and again after CleanCache.
        /// </summary>
        private static SerializerYaml defaultSerializer;

        /// <summary>
        /// Gets the serializer to use.
        /// </summary>
        /// <typeparam name="T">Type to work.</typeparam>
        /// <returns>ISerializer implementation.</returns>
        public static ISerializer GetSerializer<T>()
        {
            return GetSerializer(typeof(T));
        }

        /// <summary>
        /// Gets the serializer to use.
        /// </summary>
        /// <param name="type">Type to work.</param>
        /// <returns>ISerializer implementation.</returns>
        public static SerializerYaml GetSerializer(Type type)
        {
            // The type argument is not consulted, so every type receives the same instance and
            // settings.
            if (defaultSerializer == null)
            {
                defaultSerializer = new SerializerYaml();
            }

            return defaultSerializer;
        }

        /// <summary>
        /// CleanCache
        /// </summary>
        public static void CleanCache()
        {
            defaultSerializer = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEngine.Common.Serialization.SerializerYaml"/> class.
        /// </summary>
        private SerializerYaml()
        {
            var settings = new SerializerSettings
            {
                EmitShortTypeName = true,
                EmitAlias = true,
                ResetAlias = true,
                IgnoreGetters = true,
                AllowErrors = true,
                AliasGenerator = this.CustomAliasGenerator
            };

            // AttributeRemap is applied to the attributes SharpYaml reads from the serialized
            // types, which is how WaveMember and WaveIgnore take effect.
            settings.Attributes.AttributeRemap = this.AttributeRemap;

            var customTypes = new List<Type>();
            // If the framework assembly cannot be loaded or its types cannot be read, the
            // exception is swallowed and only the common assembly's serializers are registered.
            try
            {
                customTypes.AddRange(Assembly.Load(new AssemblyName("WaveEngine.Framework")).GetTypes());
            }
            catch
            {
            }

            customTypes.AddRange(Assembly.Load(new AssemblyName("WaveEngine.Common")).GetTypes());

            // Activator needs a public parameterless constructor on each concrete subclass. When
            // IsFactory is true, the instance is registered as a factory whose TryCreate accepts
            // any type assignable to its Type. Otherwise it is registered against its Type alone.
            foreach (var type in customTypes.Where(x => !x.IsAbstract && ReflectionHelper.IsAssignableFrom(typeof(CustomYamlScalarSerializer), x)))
            {
                var instance = Activator.CreateInstance(type) as CustomYamlScalarSerializer;
                if (instance.IsFactory)
                {
                    settings.RegisterSerializerFactory(instance);
                }
                else
                {
                    settings.RegisterSerializer(instance.Type, instance);
                }
            }

            // Object serializers are registered the same way as scalar serializers.
            foreach (var type in customTypes.Where(x => !x.IsAbstract && ReflectionHelper.IsAssignableFrom(typeof(CustomYamlObjectSerializer), x)))
            {
                var instance = Activator.CreateInstance(type) as CustomYamlObjectSerializer;
                if (instance.IsFactory)
                {
                    settings.RegisterSerializerFactory(instance);
                }
                else
                {
                    settings.RegisterSerializer(instance.Type, instance);
                }
            }

            // Collection serializers are registered the same way; they force AllowErrors on while
            // reading.
            foreach (var type in customTypes.Where(x => !x.IsAbstract && ReflectionHelper.IsAssignableFrom(typeof(CustomYamlCollectionSerializer), x)))
            {
                var instance = Activator.CreateInstance(type) as CustomYamlCollectionSerializer;
                if (instance.IsFactory)
                {
                    settings.RegisterSerializerFactory(instance);
                }
                else
                {
                    settings.RegisterSerializer(instance.Type, instance);
                }
            }

            this.serializer = new Serializer(settings);
        }

        /// <summary>
        /// For an IdentifiableObject the alias is its Id in "N" format (32 hex digits, no hyphens),
        /// so anchors follow the object's identity rather than a running count. Any other instance
        /// gets no custom alias.
        /// </summary>
        private bool CustomAliasGenerator(object instance, int anchorCount, out string alias)
        {
            var p = instance as IdentifiableObject;
            if (p != null)
            {
                alias = p.Id.ToString("N");
                return true;
            }

            alias = null;
            return false;
        }

        /// <summary>
        /// WaveIgnore becomes YamlIgnore, and WaveMember becomes YamlMember, carrying its Order
        /// when one is set. For example, WaveMember(0) on IdentifiableObject.Id yields
        /// YamlMember(0). Any other attribute is returned unchanged.
        /// </summary>
        private Attribute AttributeRemap(Attribute arg)
        {
            if (arg is WaveIgnoreAttribute)
            {
                return ignoreAttribute;
            }

            WaveMemberAttribute member = arg as WaveMemberAttribute;
            if (member != null)
            {
                if (!member.Order.HasValue)
                {
                    return memberAttribute;
                }

                return new YamlMemberAttribute(member.Order.Value);
            }

            return arg;
        }

        /// <summary>
        /// Serializes the specified object.
        /// </summary>
        /// <param name="stream">Destination stream of serialization.</param>
        /// <param name="obj">Object to serialize.</param>
        public void Serialize(Stream stream, object obj)
        {
            this.serializer.Serialize(stream, obj);
            // Flushing pushes any buffered output to the stream before the caller reads or closes
            // it.
            stream.Flush();
        }

        /// <summary>
        /// Deserializes the specified object.
        /// </summary>
        /// <param name="stream">Stream to deserialize.</param>
        /// <returns>Deserialized object.</returns>
        public object Deserialize(Stream stream)
        {
            return this.serializer.Deserialize(stream);
        }

        /// <summary>
        /// deserializes de stream into existing object.
        /// </summary>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <param name="stream">Stream to deserialize.</param>
        /// <param name="existingObject">The existing object.</param>
        /// <returns>The deserialized object updated.</returns>
        public T DeserializeInto<T>(Stream stream, T existingObject)
        {
            // The StreamReader is not disposed here, so the caller's stream stays open after
            // reading.
            EventReader evtReader = new EventReader(new Parser(new StreamReader(stream)));
            return this.serializer.DeserializeInto<T>(evtReader, existingObject);
        }
    }
}
