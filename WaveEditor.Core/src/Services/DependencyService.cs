using System;
using System.Collections.Generic;
using System.Linq;
using WaveEditor.Core.ViewModels;
using WaveEngine.Framework;

namespace WaveEditor.Core.Services
{
    /// <summary>
    /// Tells which components a component needs (its members marked
    /// <see cref="RequiredComponent"/>, as the engine's <see cref="DependencyResolver"/> reads
    /// them) and which components of an entity need a component.
    /// </summary>
    public class DependencyService
    {
        /// <summary>
        /// Gets the component types that a component type needs, directly or through the ones it
        /// needs, the deepest first, so that adding them in order satisfies each in turn.
        /// </summary>
        /// <param name="componentType">The component type.</param>
        /// <returns>The types needed, each once.</returns>
        public List<Type> GetRecursiveDependencyTypes(Type componentType)
        {
            var result = new List<Type>();
            this.AddDependencyTypes(componentType, result, new HashSet<Type> { componentType });
            return result;
        }

        /// <summary>
        /// Gets the types of the components, among the given ones, that need a component of the
        /// type, directly or through another of them.
        /// </summary>
        /// <param name="type">The component type.</param>
        /// <param name="components">The components of the entity.</param>
        /// <returns>The types of the dependent components, each once.</returns>
        public List<Type> FindDependencies(Type type, List<ComponentVM> components)
        {
            var result = new List<Type>();
            var pending = new Queue<Type>();
            pending.Enqueue(type);
            while (pending.Count > 0)
            {
                var needed = pending.Dequeue();
                foreach (var component in components)
                {
                    if (component.Type != type && !result.Contains(component.Type) && Needs(component.Type, needed))
                    {
                        result.Add(component.Type);
                        pending.Enqueue(component.Type);
                    }
                }
            }

            return result;
        }

        private static bool Needs(Type componentType, Type candidate)
        {
            // An array member needs components of its element type.
            return DependencyResolver.Instance.GetRequiredComponents(componentType)
                .Select(r => new { Type = r.Key.IsArray ? r.Key.GetElementType() : r.Key, IsExactType = r.Value })
                .Any(r => r.Type == candidate || (!r.IsExactType && r.Type.IsAssignableFrom(candidate)));
        }

        private void AddDependencyTypes(Type componentType, List<Type> result, HashSet<Type> visited)
        {
            foreach (var required in DependencyResolver.Instance.GetRequiredComponents(componentType).Keys)
            {
                if (visited.Add(required))
                {
                    this.AddDependencyTypes(required, result, visited);
                    result.Add(required);
                }
            }
        }
    }
}
