/*
 * Turns a type's reflected fields and properties into IValueMember wrappers. GetValueMember wraps
 * a FieldInfo in ValueFieldInfo and a PropertyInfo in ValuePropertyInfo, and returns null for any
 * other kind of member. GetValueMembersFromType picks the fields and properties that match the
 * binding flags and can add private explicit interface properties. It returns the wrappers in the
 * order GetMembers lists them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace WaveEditor.Core.Shared.Helpers
{
    public static class ValueFieldFactory
    {
        /// <summary>
        /// Return a IValueMember instance from a MemberInfo type.
        /// </summary>
        /// <returns>IValue member instance.</returns>
        public static IValueMember GetValueMember(MemberInfo member)
        {
            if (member is FieldInfo)
            {
                return new ValueFieldInfo(member as FieldInfo);
            }

            if (member is PropertyInfo)
            {
                return new ValuePropertyInfo(member as PropertyInfo);
            }

            return null;
        }

        /// <summary>
        /// Return a Array of IValueMember from the bindflags.
        /// </summary>
        /// <param name="getProperties">Indicates if obtains the properties.</param>
        /// <param name="getFields">Indicates if obtains the fields.</param>
        /// <param name="getExplicitMembers">Indicates if obtains the explicit members.</param>
        /// <returns>IValue Array</returns>
        public static IValueMember[] GetValueMembersFromType(Type type, BindingFlags bindingFlags, bool getProperties = true, bool getFields = true, bool getExplicitMembers = true)
        {
            var properties = new PropertyInfo[] { };
            if (getProperties)
            {
                properties = type.GetProperties(bindingFlags);

                if (getExplicitMembers)
                {
                    // Explicit interface implementations have private, final accessors. This keeps
                    // declared non-public instance properties whose getter and setter are both
                    // private and final, then appends the flag-matched properties. An explicit
                    // property with only a getter is dropped.
                    properties = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                        .Select(prop => new { prop, getAccessor = prop.GetGetMethod(true) })
                        .Where(a => a.getAccessor != null && a.getAccessor.IsPrivate && a.getAccessor.IsFinal)
                        .Select(a => new { a.prop, setAccessor = a.prop.GetSetMethod(true) })
                        .Where(a => a.setAccessor != null && a.setAccessor.IsPrivate && a.setAccessor.IsFinal)
                        .Select(a => a.prop)
                        .Concat(properties)
                        .ToArray();
                }
            }

            var fields = new FieldInfo[] { };
            if (getFields)
            {
                fields = type.GetFields(bindingFlags);
            }
          
            // Get all MemberInfo of the type.
            var baseMembers = new List<MemberInfo>();
            // Members are read again with fixed flags and filtered by the chosen sets. The result
            // therefore follows GetMembers order rather than properties then fields. A member
            // these flags skip, such as a static one, is dropped even when bindingFlags matched
            // it.
            foreach (var member in type.GetMembers(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public))
            {
                if (member is PropertyInfo && properties.Contains(member as PropertyInfo))
                {
                    baseMembers.Add(member);
                }
                else if (member is FieldInfo && fields.Contains(member as FieldInfo))
                {
                    baseMembers.Add(member);
                }
            }

            return baseMembers.Select(m => GetValueMember(m)).ToArray();
        }
    }
}
