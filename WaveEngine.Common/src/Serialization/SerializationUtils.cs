using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WaveEngine.Common.Attributes;

namespace WaveEngine.Common.Serialization
{
    /// <summary>
    /// Serialization utility methods.
    /// </summary>
    public static class SerializationUtils
    {
        internal static Assembly UserProjectAssembly { get; private set; }

        public static List<Assembly> AdditionalAssemblies;

        public static List<Assembly> ExcludeAssemblies;

        /// <summary>
        /// When true, the references of the candidate assemblies are not followed.
        /// </summary>
        public static bool SkipReferencedAssemblies;

        private static List<Type> waveEngineTypes;

        private static List<Type> waveEngineTypesAndInterfaces;

        internal static List<Assembly> UserAdditionalRegisteredAssembly { get; private set; }

        /// <summary>
        /// Keyed by assembly full name; an entry is filled once per assembly and is never
        /// refreshed, so types added to an already cached assembly are not seen until this
        /// dictionary is cleared.
        /// </summary>
        public static Dictionary<String, List<Type>> AssemblyCache = new Dictionary<string, List<Type>>();

        /// <summary>
        /// Gets the data contract types of the WaveEngine assemblies, gathered once until
        /// <see cref="CleanWaveTypesCache"/>.
        /// </summary>
        public static IEnumerable<Type> WaveEngineTypes
        {
            get
            {
                if (waveEngineTypes == null)
                {
                    waveEngineTypes = GetWaveEngineTypes();
                }

                return waveEngineTypes;
            }
        }

        /// <summary>
        /// Gets the data contract types and the interfaces of the WaveEngine assemblies, gathered
        /// once until <see cref="CleanWaveTypesCache"/>.
        /// </summary>
        public static IEnumerable<Type> WaveEngineTypesAndInterfaces
        {
            get
            {
                if (waveEngineTypesAndInterfaces == null)
                {
                    waveEngineTypesAndInterfaces = GetWaveEngineTypes(true);
                }

                return waveEngineTypesAndInterfaces;
            }
        }

        /// <summary>
        /// Forgets the gathered types, so the next use scans the assemblies again.
        /// </summary>
        public static void CleanWaveTypesCache()
        {
            waveEngineTypes = null;
            waveEngineTypesAndInterfaces = null;
            AssemblyCache.Clear();
        }

        /// <summary>
        /// Determines whether a type is a WaveEngine type: a non-generic data contract type, or
        /// an interface when <paramref name="includeInterfaces"/> is set.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="includeInterfaces">if set to <c>true</c> interfaces count as well.</param>
        /// <returns><c>true</c> if it is a WaveEngine type; otherwise, <c>false</c>.</returns>
        public static bool IsValidWaveType(Type type, bool includeInterfaces)
        {
            TypeInfo typeInfo = type.GetTypeInfo();
            if (typeInfo.IsGenericType)
            {
                return false;
            }

            return typeInfo.IsDefined(typeof(global::System.Runtime.Serialization.DataContractAttribute)) || (includeInterfaces && typeInfo.IsInterface);
        }

        /// <summary>
        /// Gets the public concrete types derived from a base type, with a public parameterless
        /// constructor, in the WaveEngine assemblies whose usage covers <paramref name="usage"/>.
        /// An assembly without the <see cref="WaveEngineAssembly"/> attribute is not filtered out.
        /// </summary>
        /// <param name="baseType">The base type.</param>
        /// <param name="usage">The usage the assembly must allow.</param>
        /// <returns>The types.</returns>
        public static List<Type> GetFilteredTypes(Type baseType, WaveAssemblyUsage usage)
        {
            List<Type> types = new List<Type>();
            foreach (var assembly in GetAssemblyList())
            {
                var waveAssembly = assembly.GetCustomAttribute<WaveEngineAssembly>();
                if (assembly.IsDynamic || (waveAssembly != null && (waveAssembly.Usage & usage) != usage))
                {
                    continue;
                }

                foreach (var typeInfo in assembly.DefinedTypes)
                {
                    if (typeInfo.IsPublic && !typeInfo.IsAbstract && !typeInfo.IsGenericTypeDefinition
                        && baseType.GetTypeInfo().IsAssignableFrom(typeInfo)
                        && typeInfo.DeclaredConstructors.Any(c => c.IsPublic && !c.IsStatic && c.GetParameters().Length == 0))
                    {
                        types.Add(typeInfo.AsType());
                    }
                }
            }

            return types;
        }

        /// <summary>
        /// Searches the name of the wave engine type.
        /// </summary>
        /// <param name="typeFullName">Full name of the type.</param>
        /// <returns>Type</returns>
        public static Type SearchWaveEngineType(string typeFullName)
        {
            // Scans every candidate assembly on each call; returns null when no data contract type
            // has that full name.
            return GetWaveEngineTypes().FirstOrDefault(x => x.FullName == typeFullName);
        }

        /// <summary>
        /// Get all wave engine types.
        /// </summary>
        /// <returns>List of Wave Engine Types</returns>
        public static List<Type> GetWaveEngineTypes()
        {
            return GetWaveEngineTypes(false);
        }

        /// <summary>
        /// Gets the wave engine types, with the interfaces when <paramref name="includeInterfaces"/> is set.
        /// </summary>
        private static List<Type> GetWaveEngineTypes(bool includeInterfaces)
        {
            List<Type> types = new List<Type>();
            // Dynamic assemblies are skipped below, so their types are never returned or cached.
            Assembly[] assemblies = GetAssemblyList().ToArray();
            foreach (var assembly in assemblies)
            {
                if (!assembly.IsDynamic)
                {
                    List<Type> assemblyTypes = new List<Type>();
                    string asmName = assembly.FullName;
                    if (AssemblyCache.ContainsKey(asmName))
                    {
                        assemblyTypes.AddRange(AssemblyCache[asmName].Where(t => IsValidWaveType(t, includeInterfaces)));
                    }
                    else
                    {
                        List<TypeInfo> definedTypes = assembly.DefinedTypes.ToList();
                        List<Type> cachedTypes = new List<Type>();
                        foreach (var item in definedTypes)
                        {
                            // Only non-generic types marked with DataContractAttribute, and
                            // interfaces, are collected; open generic definitions cannot be passed
                            // as known types.
                            if (IsValidWaveType(item.AsType(), true))
                            {
                                cachedTypes.Add(item.AsType());
                            }
                        }

                        // An assembly with no matching types still gets an empty entry, so it is
                        // not scanned again.
                        AssemblyCache.Add(asmName, cachedTypes);
                        assemblyTypes.AddRange(cachedTypes.Where(t => IsValidWaveType(t, includeInterfaces)));
                    }

                    types.AddRange(assemblyTypes);
                }
            }

            return types;
        }

        /// <summary>
        /// Builds the candidate assemblies keyed by full name, so each assembly appears once
        /// whatever its source.
        /// </summary>
        private static List<Assembly> GetAssemblyList()
        {
            Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();
            AddWaveAssemblies(assemblies);

            if (UserProjectAssembly != null)
            {
                // The indexer overwrites rather than throws when the user project is also an
                // engine assembly.
                assemblies[UserProjectAssembly.FullName] = UserProjectAssembly;
            }

            if (UserAdditionalRegisteredAssembly != null)
            {
                foreach (var assembly in UserAdditionalRegisteredAssembly)
                {
                    // Registered assemblies count only when marked with WaveEngineAssembly;
                    // duplicates are ignored.
                    if (assembly.GetCustomAttribute<WaveEngineAssembly>() != null && !assemblies.ContainsKey(assembly.FullName))
                    {
                        assemblies.Add(assembly.FullName, assembly);
                    }
                }
            }

            // Exclusions run after the user and registered assemblies but before
            // AdditionalAssemblies, so an excluded assembly listed there comes back.
            if (ExcludeAssemblies != null)
            {
                foreach (var assembly in ExcludeAssemblies)
                {
                        assemblies.Remove(assembly.FullName);
                }
            }

            if (AdditionalAssemblies != null)
            {
                foreach (var assembly in AdditionalAssemblies)
                {
                    if (assembly.GetCustomAttribute<WaveEngineAssembly>() != null && !assemblies.ContainsKey(assembly.FullName))
                    {
                        assemblies.Add(assembly.FullName, assembly);
                    }
                }
            }

            // Iterates a snapshot because the loop below adds entries to the
            // dictionary.
            var assembliesToIterate = SkipReferencedAssemblies ? new List<Assembly>() : assemblies.Values.ToList();
            foreach (var assembly in assembliesToIterate)
            {
                // Only direct references of the snapshot are followed; references of newly added
                // assemblies are not walked.
                AssemblyName[] references = assembly.GetReferencedAssemblies();
                for (int j = 0; j < references.Length; j++)
                {
                    try
                    {
                        Assembly referenceAssembly = Assembly.Load(references[j]);
                        if (referenceAssembly.GetCustomAttribute<WaveEngineAssembly>() != null && !assemblies.ContainsKey(referenceAssembly.FullName))
                        {
                            assemblies.Add(referenceAssembly.FullName, referenceAssembly);
                        }
                    }
                    catch (Exception)
                    {
                        // A reference that fails to load is skipped; the referencing assembly
                        // and its other references are kept.
                        continue;
                    }
                }
            }

            return assemblies.Values.ToList();
        }

        /// <summary>
        /// Sets the user project assembly.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        internal static void SetUserAssembly(Assembly assembly)
        {
            UserProjectAssembly = assembly;
        }
        
        /// <summary>
        /// Registered assemblies are only used by later scans; serializers already cached keep
        /// their old known types.
        /// </summary>
        public static void RegisterAditionalAssembly(Assembly assembly)
        {
            if (UserAdditionalRegisteredAssembly == null)
            {
                UserAdditionalRegisteredAssembly = new List<Assembly>();
            }

            UserAdditionalRegisteredAssembly.Add(assembly);
        }

        private static void AddWaveAssemblies(Dictionary<string, Assembly> assemblies)
        {
            AddWaveAssembly(assemblies, "Framework");
            AddWaveAssembly(assemblies, "Components");
            AddWaveAssembly(assemblies, "Common");
            AddWaveAssembly(assemblies, "Materials");
            AddWaveAssembly(assemblies, "Physics");
            AddWaveAssembly(assemblies, "Analytics");
            AddWaveAssembly(assemblies, "ImageEffects");
            AddWaveAssembly(assemblies, "Kinect");
            AddWaveAssembly(assemblies, "Networking");
            AddWaveAssembly(assemblies, "Spine");
            AddWaveAssembly(assemblies, "TiledMap");
            AddWaveAssembly(assemblies, "Social");
            AddWaveAssembly(assemblies, "OculusRift");
            AddWaveAssembly(assemblies, "LeapMotion");
            AddWaveAssembly(assemblies, "Cardboard");
            AddWaveAssembly(assemblies, "Vuforia");
            AddWaveAssembly(assemblies, "HoloLens");
            AddWaveAssembly(assemblies, "Dolby");
        }

        /// <summary>
        /// A module that cannot be loaded is silently skipped, so a missing optional engine module
        /// causes no error.
        /// </summary>
        private static void AddWaveAssembly(Dictionary<string, Assembly> assemblies, string waveName)
        {
            try
            {
                // For example "Physics" becomes the simple name "WaveEngine.Physics".
                var asmName = new AssemblyName(string.Format("WaveEngine.{0}", waveName));
                var asm = Assembly.Load(asmName);

                if (asm != null)
                {
                    assemblies[asm.FullName] = asm;
                }
            }
            catch
            {
            }
        }
    }
}
