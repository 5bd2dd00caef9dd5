/*
 * Maps data-contract names to CLR types by searching the loaded assemblies for a matching full
 * name. Resolving names tries this lookup first, while resolving types asks the known-type
 * resolver first and uses the lookup only as a fallback.
 */
using System;
using System.Linq;
using System.Xml;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Reflection;

namespace WaveEngine.Framework.Services.Serialize
{
    class CustomDataContractResolver : DataContractResolver
    {
        public CustomDataContractResolver()
        {
        }

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {

            // The lookup joins namespace and name, so ScriptModel's contract (namespace
            // WaveEngine.Framework.Models.Assets, name Script) finds no CLR type here and falls
            // through to the known-type resolver.
            var type = this.FindType(typeNamespace + "." + typeName);
            if (type != null) return type;

            return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
        }

        private Type FindType(string fullName)
        {
            // Scans every type of every non-dynamic loaded assembly on each call and returns the
            // first exact full-name match, or null.
            return AppDomain.CurrentDomain.GetAssemblies()
                        .Where(a => !a.IsDynamic)
                        .SelectMany(a => a.GetTypes())
                        .FirstOrDefault(t => t.FullName.Equals(fullName));
        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            // Known types keep their contract names; only types it cannot resolve get the CLR-name
            // fallback below.
            var solved = knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);

            if (!solved)
            {
                var realType = this.FindType(type.FullName);

                // Names are filled in even when the type is not found, but returning false tells
                // the serializer not to use them.
                XmlDictionary dictionary = new XmlDictionary();
                typeName = dictionary.Add(type.Name);
                typeNamespace = dictionary.Add(type.Namespace);

                if (realType != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return solved;
            }
        }
    }
}
