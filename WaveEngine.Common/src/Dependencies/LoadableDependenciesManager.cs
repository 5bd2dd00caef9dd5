using System;
using System.Reflection;

namespace WaveEngine.Common.Dependencies
{
    /// <summary>
    /// Manage all LoadableDependencyLink instances of a dependency object 
    /// that depends on a ILoadable instance.
    /// </summary>
    public class LoadableDependenciesManager
    {
        /// <summary>
        /// Registers a dependency-link between a dependency-object (source) and ILoadable object (target).
        /// When de ILoadable object has loaded, this dependency link calls a update method of the source.
        /// </summary>
        /// <param name="source">The source dependency object</param>
        /// <param name="target">The target ILoadable object</param>
        /// <param name="updateMethodName">The source object's update method</param>
        /// <param name="parameters">The update method's parameters</param>
        public static void RegisterDelegateDependencyLink<T>(IDependencyObject source, T target, string updateMethodName, params object[] parameters) where T : class, ILoadable, IDependencyObject
        {
            // if ILoadable object isn't defined, removes the dependency link 
            if (target == null)
            {
                // A null target means "no target", so any link already registered for this source,
                // method and parameters is dropped. Lookup needs only typeof(T), not the target
                // instance, so a null target is fine here.
                UnregisterDelegateDependencyLink(source, target, updateMethodName, parameters);
                return;
            }

            // if dependency link exists, updates the ILoadable object (It's very usefull when list dependencies are used)
            LoadableDependencyLink<T> dependency = FindILoadableDependencyLink<T>(source, updateMethodName, parameters);
            // Reusing the existing link swaps its target rather than registering a second link for
            // the same source, method and parameters.
            if (dependency != null)
            {
                dependency.SetTarget(target);
                return;
            }

            // if dependency link doesnt' exist, creates and registers a new 
            MethodInfo updateMethod = GetMethod<T>(source, updateMethodName, parameters);
            LoadableDependencyLink<T> newDependency = new LoadableDependencyLink<T>(source, target, updateMethod, parameters);
            newDependency.Register();
        }

        /// <summary>
        /// The signature searched for is (T, runtime type of each parameter, in order). Every
        /// parameter must be non-null, because its runtime type is read.
        /// </summary>
        private static MethodInfo GetMethod<T>(IDependencyObject source, string updateMethodName, object[] parameters) where T : class, ILoadable, IDependencyObject
        {
            Type[] types = new Type[parameters.Length + 1];
            types[0] = typeof(T);
            for (int i = 0; i < parameters.Length; i++)
            {
                types[i + 1] = parameters[i].GetType();
            }

            // Public and non-public, instance and static methods are all accepted, so private
            // update methods on the source are found. Type.GetMethod returns null when nothing
            // matches.
            var bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            
            MethodInfo updateMethod = source.GetType().GetMethod(updateMethodName, bindingFlags, Type.DefaultBinder, types, null);

            return updateMethod;
        }

        /// <summary>
        /// Registers a dependency-link between a dependency-object (source) and ILoadable object (target).
        /// Then ILoadable object has loaded, this dependency link calls a update method of the source.
        /// </summary>
        /// <param name="source">The source dependency object</param>
        /// <param name="propertyName">The source object's set property method</param>
        public static LoadableDependencyLink<T> RegisterPropertyDependencyLink<T>(IDependencyObject source, string propertyName) where T : class, ILoadable, IDependencyObject
        {
            // GetSetMethod() with no arguments returns only a public setter, so the property must
            // exist and have one. The link starts with a null target.
            MethodInfo updateMethod = source.GetType().GetProperty(propertyName).GetSetMethod();
            LoadableDependencyLink<T> newDependency = new LoadableDependencyLink<T>(source, null, updateMethod, new object[] { });
            newDependency.Register();

            return newDependency;
        }

        /// <summary>
        /// Unregisters a dependency-link between a dependency-object (source) and ILoadable object (target).
        /// </summary>
        /// <param name="source">The source dependency object</param>
        /// <param name="target">The target ILoadable object</param>
        /// <param name="updateMethodName">The source object's update method</param>
        /// <param name="parameters">The update method's parameters</param>
        public static void UnregisterDelegateDependencyLink<T>(IDependencyObject source, T target, string updateMethodName, params object[] parameters) where T : class, ILoadable, IDependencyObject
        {
            LoadableDependencyLink<T> dependency = FindILoadableDependencyLink<T>(source, updateMethodName, parameters);
            if (dependency != null)
            {
                dependency.Unregister(source);
            }
        }

        /// <summary>
        /// Unregisters all dependency-links.
        /// </summary>
        /// <param name="loadable">Defines the dependency-object to unregister</param>
        public static void Unregister<T>(T loadable) where T : IDependencyObject
        {
            // Checking IsValueCreated first avoids creating the dependency list just to find it
            // empty.
            if (loadable.Dependencies.IsValueCreated)
            {
                // Iterates over a copy, so the loop stays valid if unregistering removes the link
                // from the list.
                foreach (var dependency in loadable.Dependencies.Value.ToArray())
                {
                    dependency.Unregister(loadable);
                }
            }
        }

        /// <summary>
        /// Gets the dependency link information.
        /// </summary>
        /// <param name="source">The source dependency object</param>
        /// <param name="updateMethodName">The source object's update method</param>
        /// <param name="parameters">The update method's parameters</param>
        private static LoadableDependencyLink<T> FindILoadableDependencyLink<T>(IDependencyObject source, string updateMethodName, params object[] parameters) where T : class, ILoadable, IDependencyObject
        {
            MethodInfo updateMethod = GetMethod<T>(source, updateMethodName, parameters);
            // Reading Value creates the list when it does not exist yet. Only links of the same T
            // are compared, by source, method and parameters.
            int index = source.Dependencies.Value.FindIndex((x) => 
            {
                LoadableDependencyLink<T> dependency = x as LoadableDependencyLink<T>;
                if (dependency != null)
                {
                    return dependency.IsTheSameLink(source, updateMethod, parameters);
                }

                return false;
            });

            if (index != -1)
            {
                LoadableDependencyLink<T> result = source.Dependencies.Value[index] as LoadableDependencyLink<T>;
                return result;
            }

            return null;
        }
    }
}
