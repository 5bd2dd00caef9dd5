/*
 * Fills a component's members marked RequiredService or RequiredComponent with matching services
 * from WaveServices and matching components from its owner entity, and DeleteDependencies sets
 * those component members back to null. Each component type is scanned by reflection on first use,
 * and its marked fields and properties are cached per type in the single static instance.
 * Resolution writes services first, then component fields, then component properties, and records
 * every component it finds in the component's Dependencies list, which AllDependenciesInitialized
 * later checks. A missing service or component throws InvalidOperationException, which
 * Component.BaseResolveDependencies hands to CaptureComponentException.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WaveEngine.Common.Helpers;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework
{
    /// <summary>
    /// This class solves the dependencies of a component between dependency properties.
    /// </summary>
    public class DependencyResolver
    {
        /// <summary>
        /// The dependency resolver instance.
        /// </summary>
        private static readonly DependencyResolver resolver;

        /// <summary>
        /// This cache stores component fields.
        /// </summary>
        private Dictionary<Type, Lazy<Dictionary<FieldInfo, RequiredComponent>>> fieldComponentsCache;

        /// <summary>
        /// This cache stores component properties.
        /// </summary>
        private Dictionary<Type, Lazy<Dictionary<PropertyInfo, RequiredComponent>>> propertyComponentsCache;

        /// <summary>
        /// This cache stores services fields.
        /// </summary>
        private Dictionary<Type, Lazy<List<FieldInfo>>> fieldServicesCache;

        /// <summary>
        /// This cache stores services properties.
        /// </summary>
        private Dictionary<Type, Lazy<List<PropertyInfo>>> propertyServicesCache;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static DependencyResolver Instance
        {
            get
            {
                return resolver;
            }
        }

        /// <summary>
        /// Initializes the <see cref="DependencyResolver"/> class.
        /// </summary>
        static DependencyResolver()
        {
            // The only instance, created by the static constructor; the instance constructor is
            // private.
            resolver = new DependencyResolver();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyResolver"/> class.
        /// </summary>
        private DependencyResolver()
        {
            // Each cache maps a component type to a Lazy collection, which is created empty the
            // first time a marked member is added or a caller reads Value.
            this.fieldComponentsCache = new Dictionary<Type, Lazy<Dictionary<FieldInfo, RequiredComponent>>>();
            this.propertyComponentsCache = new Dictionary<Type, Lazy<Dictionary<PropertyInfo, RequiredComponent>>>();
            this.fieldServicesCache = new Dictionary<Type, Lazy<List<FieldInfo>>>();
            this.propertyServicesCache = new Dictionary<Type, Lazy<List<PropertyInfo>>>();
        }

        /// <summary>
        /// Resolves the dependencies of a component.
        /// </summary>
        /// <param name="component">The component.</param>
        public void ResolveDependencies(Component component)
        {
            // Clearing keeps the same list object; if it is null, SetDependencyComponent creates
            // it when the type has component members.
            if (component.Dependencies != null)
            {
                component.Dependencies.Clear();
            }

            Type type = component.GetType();

            Lazy<List<FieldInfo>> serviceFields;
            Lazy<Dictionary<FieldInfo, RequiredComponent>> fieldComponents;
            // After the first scan of a type, later calls for it cost only dictionary lookups.
            this.AnalizeFields(type, out serviceFields, out fieldComponents);

            Lazy<List<PropertyInfo>> serviceProperties;
            Lazy<Dictionary<PropertyInfo, RequiredComponent>> propertyComponents;
            this.AnalizeProperties(type, out serviceProperties, out propertyComponents);

            // Reading Value here creates an empty list when the scan found no marked member, which
            // leaves the loop with nothing to do.
            foreach (FieldInfo field in serviceFields.Value)
            {
                this.SetDependencyService(component, field.GetCustomAttributes(true), field.FieldType, (reference) =>
                {
                    field.SetValue(component, reference);
                });
            }

            foreach (PropertyInfo property in serviceProperties.Value)
            {
                this.SetDependencyService(component, property.GetCustomAttributes(true), property.PropertyType, (reference) =>
                {
                    property.SetValue(component, reference, null);
                });
            }

            // Components are resolved after services, so a member carrying both attributes holds
            // the component once both steps succeed.
            foreach (FieldInfo field in fieldComponents.Value.Keys)
            {
                this.SetDependencyComponent(component, field.GetCustomAttributes(true), field.FieldType, (reference) =>
                {
                    field.SetValue(component, reference);
                });
            }

            // Property members are resolved last and append to the same Dependencies list.
            foreach (PropertyInfo property in propertyComponents.Value.Keys)
            {
                this.SetDependencyComponent(component, property.GetCustomAttributes(true), property.PropertyType, (reference) =>
                {
                    property.SetValue(component, reference, null);
                });
            }
        }

        /// <summary>
        /// Gets the component types that a component type requires (its members marked
        /// <see cref="RequiredComponent"/>), each with whether it must be the exact type.
        /// </summary>
        /// <param name="type">The component type.</param>
        /// <returns>The required types, by member type.</returns>
        public Dictionary<Type, bool> GetRequiredComponents(Type type)
        {
            // Scans or reuses the same caches as ResolveDependencies, so asking about a type also
            // primes it for later resolution.
            Lazy<List<FieldInfo>> serviceFields;
            Lazy<Dictionary<FieldInfo, RequiredComponent>> fieldComponents;
            this.AnalizeFields(type, out serviceFields, out fieldComponents);

            Lazy<List<PropertyInfo>> serviceProperties;
            Lazy<Dictionary<PropertyInfo, RequiredComponent>> propertyComponents;
            this.AnalizeProperties(type, out serviceProperties, out propertyComponents);

            var result = new Dictionary<Type, bool>();
            // Keyed by member type, so repeats overwrite: if a field and a property both have type
            // T, the property's IsExactType wins because properties are read last.
            foreach (var field in fieldComponents.Value)
            {
                result[field.Key.FieldType] = field.Value.IsExactType;
            }

            foreach (var property in propertyComponents.Value)
            {
                result[property.Key.PropertyType] = property.Value.IsExactType;
            }

            return result;
        }

        /// <summary>
        /// Deletes the dependencies.
        /// </summary>
        /// <param name="component">The component.</param>
        public void DeleteDependencies(Component component)
        {
            // Only consults the caches, so a type never analysed leaves the component untouched;
            // RequiredService members are never cleared here.
            var type = component.GetType();

            Lazy<Dictionary<FieldInfo, RequiredComponent>> componentFields;
            this.fieldComponentsCache.TryGetValue(type, out componentFields);

            Lazy<Dictionary<PropertyInfo, RequiredComponent>> componentProperties;
            // An uncreated Lazy would only yield an empty dictionary, so skipping it loses
            // nothing.
            if (componentFields != null && componentFields.IsValueCreated)
            {
                foreach (FieldInfo field in componentFields.Value.Keys)
                {
                    field.SetValue(component, null);
                }
            }

            this.propertyComponentsCache.TryGetValue(type, out componentProperties);
            if (componentProperties != null && componentProperties.IsValueCreated)
            {
                foreach (PropertyInfo property in componentProperties.Value.Keys)
                {
                    property.SetValue(component, null);
                }
            }
        }

        /// <summary>
        /// Analizes a type's fields to obtain its properties with DependencyProperty attribute.
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="serviceFields">The component's service fields</param>
        /// <param name="componentFields">The component's fields</param>
        private void AnalizeFields(Type type, out Lazy<List<FieldInfo>> serviceFields, out Lazy<Dictionary<FieldInfo, RequiredComponent>> componentFields)
        {
            // A miss in either cache triggers a full rescan that overwrites both entries for this
            // type.
            if (!this.fieldServicesCache.TryGetValue(type, out serviceFields) || !this.fieldComponentsCache.TryGetValue(type, out componentFields))
            {
                Type requiredServiceType = typeof(RequiredService);
                Type requiredComponentType = typeof(RequiredComponent);

                var fields = type.GetTypeInfo().GetAllFields();
                serviceFields = new Lazy<List<FieldInfo>>();
                componentFields = new Lazy<Dictionary<FieldInfo, RequiredComponent>>();

                foreach (FieldInfo field in fields)
                {
                    // A field may pass both checks and then appear in both collections.
                    if (field.IsDefined(requiredServiceType))
                    {
                        serviceFields.Value.Add(field);
                    }

                    if (field.IsDefined(requiredComponentType))
                    {
                        // The attribute instance is kept so GetRequiredComponents can read its
                        // IsExactType without another lookup.
                        componentFields.Value.Add(field, field.GetCustomAttribute<RequiredComponent>());
                    }
                }

                // Indexer assignment rather than Add, so a rescan replaces an existing entry
                // instead of throwing.
                this.fieldServicesCache[type] = serviceFields;
                this.fieldComponentsCache[type] = componentFields;
            }
        }

        /// <summary>
        /// Analizes a type's properties to obtain its properties with DependencyProperty attribute.
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="serviceProperties">The component's service properties</param>
        /// <param name="componentProperties">The component's properties</param>
        private void AnalizeProperties(Type type, out Lazy<List<PropertyInfo>> serviceProperties, out Lazy<Dictionary<PropertyInfo, RequiredComponent>> componentProperties)
        {
            // Same two-cache check and overwrite as AnalizeFields, applied to properties.
            if (!this.propertyServicesCache.TryGetValue(type, out serviceProperties) || !this.propertyComponentsCache.TryGetValue(type, out componentProperties))
            {
                Type requiredServiceType = typeof(RequiredService);
                Type requiredComponentType = typeof(RequiredComponent);

                var properties = type.GetTypeInfo().GetAllProperties();
                serviceProperties = new Lazy<List<PropertyInfo>>();
                componentProperties = new Lazy<Dictionary<PropertyInfo, RequiredComponent>>();

                foreach (PropertyInfo property in properties)
                {
                    if (property.IsDefined(requiredServiceType))
                    {
                        serviceProperties.Value.Add(property);
                    }

                    if (property.IsDefined(requiredComponentType))
                    {
                        componentProperties.Value.Add(property, property.GetCustomAttribute<RequiredComponent>());
                    }
                }

                this.propertyServicesCache[type] = serviceProperties;
                this.propertyComponentsCache[type] = componentProperties;
            }
        }

        /// <summary>
        /// Resolves a required service attribute.
        /// </summary>
        /// <param name="component">The component</param>
        /// <param name="attributes">The component's fields attributes</param>
        /// <param name="service">The required service type</param>
        /// <param name="action">The action which to modify the reference</param>
        private void SetDependencyService(Component component, IEnumerable<object> attributes, Type service, Action<object> action)
        {
            var dependency = attributes.OfType<RequiredService>().FirstOrDefault();

            // The attribute's IsExactType is passed through to WaveServices.GetService.
            var serviceReference = WaveServices.GetService(service, dependency.IsExactType);
            // A missing service throws; the message names the owner's entity path when the
            // component already has an owner.
            if (serviceReference == null)
            {
                string errorMessage = string.Empty;
                if (component.Owner != null)
                {
                    errorMessage = string.Format("{0} component of {1} needs a {2} service.", component.GetType().Name, component.Owner.EntityPath, service.Name);
                }
                else
                {
                    errorMessage = string.Format("{0} component needs a {1} service.", component.GetType().Name, service.Name);
                }

                throw new InvalidOperationException(errorMessage);
            }

            action(serviceReference);
        }

        /// <summary>
        /// Resolves a required component attribute.
        /// </summary>
        /// <param name="component">The component</param>
        /// <param name="attributes">The component's fields attributes</param>
        /// <param name="type">The required component type</param>
        /// <param name="action">The action which to modify the reference</param>
        private void SetDependencyComponent(Component component, IEnumerable<object> attributes, Type type, Action<object> action)
        {
            // The list may be null for a fresh component or after ClearDependencies, so it is
            // created before any component is recorded.
            if (component.Dependencies == null)
            {
                component.Dependencies = new List<Component>();
            }

            var dependency = attributes.OfType<RequiredComponent>().FirstOrDefault();
            if (dependency != null)
            {
                // A single member gets one component from the owner; an array member gets every
                // matching component.
                if (!type.IsArray)
                {
                    // Owner is dereferenced here, so component resolution needs the component to
                    // be attached to an entity.
                    var compReference = component.Owner.FindComponent(type, dependency.IsExactType);
                    if (compReference == null)
                    {
                        // PrintError throws, so a missing component stops resolution here and the
                        // null is never stored.
                        this.PrintError(type, component);
                    }

                    // Recording the reference makes AllDependenciesInitialized report false until
                    // the found component is initialized.
                    component.Dependencies.Add(compReference);
                    action(compReference);
                }
                else
                {
                    Type innerType = type.GetElementType();
                    var references = component.Owner.FindComponents(innerType, dependency.IsExactType).ToArray();

                    // An empty result throws through PrintError; the result of ToArray is never
                    // null, so only the length check can trigger.
                    if (references == null || references.Length == 0)
                    {
                        this.PrintError(type, component);
                    }

                    // A new array of the member's own element type is filled so it can be assigned
                    // to a member declared as an array of a specific component type; three matches
                    // give a three-element array.
                    Array array = Array.CreateInstance(innerType, references.Length);
                    for (int i = 0; i < references.Length; i++)
                    {
                        array.SetValue(references[i], i);
                    }

                    // Every element is recorded, so all of them must be initialized before
                    // AllDependenciesInitialized returns true.
                    component.Dependencies.AddRange(references);
                    action(array);
                }
            }
        }

        /// <summary>
        /// Prints an error related with a component attribute.
        /// </summary>
        /// <param name="type">The type</param>
        /// <param name="component">The component</param>
        private void PrintError(Type type, Component component)
        {
            // Always ends by throwing InvalidOperationException; the message includes the owner's
            // EntityPath when there is an owner.
            string errorMessage = string.Empty;
            if (component.Owner != null)
            {
                errorMessage = string.Format("{0} component of {1} needs a {2} component.", component.GetType().Name, component.Owner.EntityPath, type.Name);
            }
            else
            {
                errorMessage = string.Format("{0} component needs a {1} component.", component.GetType().Name, type.Name);
            }

            throw new InvalidOperationException(errorMessage);
        }
    }
}
