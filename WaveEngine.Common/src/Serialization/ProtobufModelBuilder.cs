using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf.Meta;

namespace WaveEngine.Common.Serialization
{
    /// <summary>
    /// Builds the protobuf-net model of the WaveEngine types. <see cref="Build"/> numbers the
    /// data members and the derived types of each data contract type; <see cref="SaveSchema"/>
    /// writes those numbers, and <see cref="BuildFromSchema"/> builds the same model from them,
    /// so data written with a model built from one set of types (the exporter's proxies) reads
    /// back with another (the engine's own types).
    /// </summary>
    /// <remarks>
    /// The schema is plain text, one entry a line: "type FullName" starts a type, followed by
    /// its "member Number Name" and "subtype Number FullName" lines.
    /// </remarks>
    public class ProtobufModelBuilder
    {
        /// <summary>
        /// The known types, by full name.
        /// </summary>
        private readonly Dictionary<string, Type> typesByName;

        /// <summary>
        /// The numbering of the model, in the order the types were added.
        /// </summary>
        private readonly List<SchemaType> schema;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtobufModelBuilder"/> class.
        /// </summary>
        /// <param name="knownTypes">The types the model can hold; only data contract types and
        /// interfaces are taken.</param>
        public ProtobufModelBuilder(IEnumerable<Type> knownTypes)
        {
            this.typesByName = new Dictionary<string, Type>();
            foreach (Type type in knownTypes)
            {
                if (SerializationUtils.IsValidWaveType(type, true) && !type.GetTypeInfo().IsEnum)
                {
                    this.typesByName[type.FullName] = type;
                }
            }

            this.schema = new List<SchemaType>();
        }

        /// <summary>
        /// Gets the runtime model, once built.
        /// </summary>
        public RuntimeTypeModel RuntimeModel { get; private set; }

        /// <summary>
        /// Builds the model from the known types. The data members of a type are numbered from 1
        /// in data contract order (Order, then name); its derived types take the next numbers,
        /// by full name. A class is a derived type of its nearest known base class, or of a known
        /// interface that data members hold (see <see cref="GetModelBase"/>).
        /// </summary>
        public void Build()
        {
            this.schema.Clear();
            var types = this.typesByName.Values.OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
            var heldTypes = new HashSet<Type>(types.SelectMany(this.GetDataMembers).SelectMany(m => GetValueTypes(GetMemberType(m))));
            var derivedTypes = types.ToLookup(t => this.GetModelBase(t, heldTypes));
            foreach (Type type in types)
            {
                var schemaType = new SchemaType(type);
                int fieldNumber = 0;
                foreach (MemberInfo member in this.GetDataMembers(type))
                {
                    schemaType.Members.Add(new KeyValuePair<int, string>(++fieldNumber, member.Name));
                }

                foreach (Type derived in derivedTypes[type])
                {
                    schemaType.SubTypes.Add(new KeyValuePair<int, Type>(++fieldNumber, derived));
                }

                this.schema.Add(schemaType);
            }

            this.CreateModel();
        }

        /// <summary>
        /// Builds the model from a schema written by <see cref="SaveSchema"/>. Types and members
        /// that are not known are skipped.
        /// </summary>
        /// <param name="stream">The schema stream; it is left open.</param>
        public void BuildFromSchema(Stream stream)
        {
            this.schema.Clear();
            SchemaType current = null;
            using (var reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Trim().Split(new[] { ' ' }, 3);
                    Type type;
                    if (parts[0] == "type")
                    {
                        current = this.typesByName.TryGetValue(parts[1], out type) ? new SchemaType(type) : null;
                        if (current != null)
                        {
                            this.schema.Add(current);
                        }
                    }
                    else if (parts[0] == "member" && current != null)
                    {
                        if (current.Type.GetTypeInfo().DeclaredMembers.Any(m => m.Name == parts[2] && (m is FieldInfo || m is PropertyInfo)))
                        {
                            current.Members.Add(new KeyValuePair<int, string>(int.Parse(parts[1]), parts[2]));
                        }
                    }
                    else if (parts[0] == "subtype" && current != null)
                    {
                        if (this.typesByName.TryGetValue(parts[2], out type))
                        {
                            current.SubTypes.Add(new KeyValuePair<int, Type>(int.Parse(parts[1]), type));
                        }
                    }
                }
            }

            this.CreateModel();
        }

        /// <summary>
        /// Writes the numbering of the built model.
        /// </summary>
        /// <param name="stream">The schema stream; it is left open.</param>
        public void SaveSchema(Stream stream)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                foreach (SchemaType schemaType in this.schema)
                {
                    writer.WriteLine("type " + schemaType.Type.FullName);
                    foreach (var member in schemaType.Members)
                    {
                        writer.WriteLine("member " + member.Key + " " + member.Value);
                    }

                    foreach (var subType in schemaType.SubTypes)
                    {
                        writer.WriteLine("subtype " + subType.Key + " " + subType.Value.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the runtime model from the numbering.
        /// </summary>
        private void CreateModel()
        {
            RuntimeTypeModel model = TypeModel.Create();
            foreach (SchemaType schemaType in this.schema)
            {
                MetaType metaType = model.Add(schemaType.Type, false);
                TypeInfo typeInfo = schemaType.Type.GetTypeInfo();
                if (!typeInfo.IsInterface && !typeInfo.IsValueType && !typeInfo.DeclaredConstructors.Any(c => !c.IsStatic && c.GetParameters().Length == 0))
                {
                    metaType.UseConstructor = false;
                }
            }

            foreach (SchemaType schemaType in this.schema)
            {
                MetaType metaType = model[schemaType.Type];
                foreach (var member in schemaType.Members)
                {
                    // The read collection replaces the one the constructor made (SceneSettings
                    // fills its categories), as with the data contract serializer, which runs no
                    // constructor; protobuf-net would otherwise add to it.
                    metaType.AddField(member.Key, member.Value).OverwriteList = true;
                }

                foreach (var subType in schemaType.SubTypes)
                {
                    metaType.AddSubType(subType.Key, subType.Value);
                }
            }

            this.RuntimeModel = model;
        }

        /// <summary>
        /// Gets the known type a type is numbered under as a derived type. protobuf-net gives a type
        /// one base only, so a class that implements a known interface which data members hold
        /// (and its nearest known base class does not implement) is numbered under that interface,
        /// the type those members write it as (the framework's ASettings.Categories holds ISettingCategory
        /// values that derive from SerializableObject); else under its nearest known base class,
        /// else under the first known interface (by full name) it implements.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="heldTypes">The types that data members hold.</param>
        private Type GetModelBase(Type type, ICollection<Type> heldTypes)
        {
            TypeInfo typeInfo = type.GetTypeInfo();
            if (typeInfo.IsInterface || typeInfo.IsValueType)
            {
                return null;
            }

            Type knownBase = null;
            for (Type ancestor = typeInfo.BaseType; ancestor != null && knownBase == null; ancestor = ancestor.GetTypeInfo().BaseType)
            {
                this.typesByName.TryGetValue(ancestor.FullName ?? string.Empty, out knownBase);
            }

            var interfaces = typeInfo.ImplementedInterfaces
                .Where(i => this.typesByName.ContainsKey(i.FullName ?? string.Empty) && (knownBase == null || !i.GetTypeInfo().IsAssignableFrom(knownBase.GetTypeInfo())))
                .OrderBy(i => i.FullName, StringComparer.Ordinal)
                .Select(i => this.typesByName[i.FullName])
                .ToList();
            return interfaces.FirstOrDefault(heldTypes.Contains) ?? knownBase ?? interfaces.FirstOrDefault();
        }

        /// <summary>
        /// Gets the data members that a type declares and the model can hold, in data contract
        /// order. Left out: a member that hides a base member of the same name (protobuf-net finds
        /// members by name), and a member with values that the model cannot hold (object, or a
        /// struct or class without data contract such as System.Version or
        /// SamplerStateDescription): protobuf-net has no serializer for them.
        /// </summary>
        private IEnumerable<MemberInfo> GetDataMembers(Type type)
        {
            TypeInfo typeInfo = type.GetTypeInfo();
            if (typeInfo.IsInterface)
            {
                return Enumerable.Empty<MemberInfo>();
            }

            const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return typeInfo.DeclaredMembers
                .Where(m => (m is FieldInfo || (m is PropertyInfo && ((PropertyInfo)m).GetIndexParameters().Length == 0)) && m.IsDefined(typeof(DataMemberAttribute)))
                .Where(m => type.GetMember(m.Name, Instance).Length == 1)
                .Where(m => GetValueTypes(GetMemberType(m)).All(this.CanHoldValue))
                .OrderBy(m => m.GetCustomAttribute<DataMemberAttribute>().Order)
                .ThenBy(m => m.Name, StringComparer.Ordinal);
        }

        /// <summary>
        /// Gets the type of a field or property.
        /// </summary>
        private static Type GetMemberType(MemberInfo member)
        {
            return member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
        }

        /// <summary>
        /// Gets the types of the values that a member type holds: the items of an array or list,
        /// the keys and values of a dictionary, else the type itself.
        /// </summary>
        private static IEnumerable<Type> GetValueTypes(Type type)
        {
            Type itemType = type.IsArray ? type.GetElementType() : type.GetTypeInfo().ImplementedInterfaces
                .Where(i => i.IsConstructedGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                .Select(i => i.GenericTypeArguments[0])
                .FirstOrDefault();
            if (itemType == null || type == typeof(string) || type == typeof(byte[]))
            {
                return new[] { type };
            }

            if (itemType.IsConstructedGenericType && itemType.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
            {
                return itemType.GenericTypeArguments;
            }

            return new[] { itemType };
        }

        /// <summary>
        /// Determines whether the model can hold a single value of a type: a protobuf primitive, an
        /// enum or a known type, or a nullable of them.
        /// </summary>
        private bool CanHoldValue(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            TypeInfo typeInfo = type.GetTypeInfo();
            Type known;
            return typeInfo.IsPrimitive || typeInfo.IsEnum || type == typeof(string) || type == typeof(byte[])
                || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
                || (this.typesByName.TryGetValue(type.FullName ?? string.Empty, out known) && known == type);
        }

        /// <summary>
        /// The numbering of one type.
        /// </summary>
        private class SchemaType
        {
            public SchemaType(Type type)
            {
                this.Type = type;
                this.Members = new List<KeyValuePair<int, string>>();
                this.SubTypes = new List<KeyValuePair<int, Type>>();
            }

            public Type Type { get; private set; }

            public List<KeyValuePair<int, string>> Members { get; private set; }

            public List<KeyValuePair<int, Type>> SubTypes { get; private set; }
        }
    }
}
