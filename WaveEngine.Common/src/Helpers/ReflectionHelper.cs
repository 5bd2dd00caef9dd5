using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// Reflection helper methods.
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// Gets the assembly that defines a type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The assembly.</returns>
        public static Assembly GetTypeAssembly(Type type)
        {
            return type.GetTypeInfo().Assembly;
        }

        /// <summary>
        /// Gets the assembly that defines the type of an object.
        /// </summary>
        /// <param name="member">The object.</param>
        /// <returns>The assembly.</returns>
        public static Assembly GetMemberAssembly(object member)
        {
            return GetTypeAssembly(member.GetType());
        }

        /// <summary>
        /// Gets the type name of an object, without its namespace.
        /// </summary>
        /// <param name="instance">The object.</param>
        /// <returns>The type name.</returns>
        public static string GetTypeName(object instance)
        {
            return instance.GetType().GetTypeInfo().Name;
        }

        /// <summary>
        /// Determines whether a value of type <paramref name="from"/> can be assigned to <paramref name="to"/>.
        /// </summary>
        /// <param name="to">The target type.</param>
        /// <param name="from">The source type.</param>
        /// <returns><c>true</c> if it can be assigned; otherwise, <c>false</c>.</returns>
        public static bool IsAssignableFrom(Type to, Type from)
        {
            return to.GetTypeInfo().IsAssignableFrom(from.GetTypeInfo());
        }

        /// <summary>
        /// Determines whether a value of type <paramref name="from"/> can be assigned to
        /// <paramref name="to"/>, directly or through an implicit conversion operator.
        /// </summary>
        /// <param name="to">The target type.</param>
        /// <param name="from">The source type.</param>
        /// <returns><c>true</c> if it can be cast; otherwise, <c>false</c>.</returns>
        public static bool IsCastableFrom(Type to, Type from)
        {
            if (IsAssignableFrom(to, from))
            {
                return true;
            }

            return from.GetTypeInfo().DeclaredMethods.Concat(to.GetTypeInfo().DeclaredMethods)
                .Any(m => m.IsStatic && m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType == from);
        }

        /// <summary>
        /// Determines whether a type is generic.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> if the type is generic; otherwise, <c>false</c>.</returns>
        public static bool IsGenericType(Type type)
        {
            return type.GetTypeInfo().IsGenericType;
        }

        /// <summary>
        /// Determines whether a type is primitive.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> if the type is primitive; otherwise, <c>false</c>.</returns>
        public static bool IsPrimitive(Type type)
        {
            return type.GetTypeInfo().IsPrimitive;
        }

        /// <summary>
        /// Determines whether a type is a value type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> if the type is a value type; otherwise, <c>false</c>.</returns>
        public static bool IsValueType(Type type)
        {
            return type.GetTypeInfo().IsValueType;
        }

        /// <summary>
        /// Gets the fields declared by a type and by its base types, private ones included.
        /// </summary>
        /// <param name="typeInfo">The type.</param>
        /// <returns>The fields.</returns>
        public static IEnumerable<FieldInfo> GetAllFields(this TypeInfo typeInfo)
        {
            return Hierarchy(typeInfo).SelectMany(t => t.DeclaredFields);
        }

        /// <summary>
        /// Gets the properties declared by a type and by its base types, private ones included.
        /// </summary>
        /// <param name="typeInfo">The type.</param>
        /// <returns>The properties.</returns>
        public static IEnumerable<PropertyInfo> GetAllProperties(this TypeInfo typeInfo)
        {
            return Hierarchy(typeInfo).SelectMany(t => t.DeclaredProperties);
        }

        /// <summary>
        /// Gets the members declared by a type and by its base types, private ones included.
        /// </summary>
        /// <param name="typeInfo">The type.</param>
        /// <returns>The members.</returns>
        public static IEnumerable<MemberInfo> GetAllMembers(this TypeInfo typeInfo)
        {
            return Hierarchy(typeInfo).SelectMany(t => t.DeclaredMembers);
        }

        /// <summary>
        /// Walks from a type up to its last base type.
        /// </summary>
        private static IEnumerable<TypeInfo> Hierarchy(TypeInfo typeInfo)
        {
            while (typeInfo != null)
            {
                yield return typeInfo;
                typeInfo = typeInfo.BaseType?.GetTypeInfo();
            }
        }
    }
}
