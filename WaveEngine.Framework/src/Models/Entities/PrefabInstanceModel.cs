using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Helpers;
using WaveEngine.Common.Serialization;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Services;

namespace WaveEngine.Framework.Models.Entities
{
    /// <summary>
    /// <see cref="Entity"/> model.
    /// Represents an <see cref="Entity"/> that it's read from a prefab asset file and for bind the data to visualize/edit.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Entities", Name = "PrefabInstanceModel")]
    public class PrefabInstanceModel : BaseEntityModel
    {
        /// <summary>
        /// Gets the general prefabId. Used to instantiate multiple entities from the same prefab.
        /// </summary>
        [DataMember]
        public string PrefabId { get; private set; }

        /// <summary>
        /// Gets or sets the file asset where entity prefab is located
        /// </summary>
        [DataMember]
        [RenderPropertyAsAsset(AssetType.Prefabs)]
        public string PrefabPath { get; set; }

        /// <summary>
        /// Gets or sets the entity reference on prefab
        /// </summary>
        [DataMember]
        [RenderPropertyAsEntity(FromPrefab = true)]
        public string PrefabElem { get; set; }

        /// <summary>
        /// Gets the components
        /// </summary>
        public override List<Component> Components { get; protected set; }

        /// <summary>
        /// Gets the children entities
        /// </summary>
        public override List<BaseEntityModel> Children { get; protected set; }

        /// <summary>
        /// Generates a deep copy starting from the input <see cref="BaseEntityModel"/>. Only BaseEntityModel should be used as input parameter.
        /// </summary>
        /// <param name="prefabModel">Input entity model </param>
        /// <param name="contentPrefabPath">Path to the prefab from relative to _Content folder.</param>
        /// <returns>Copy os the input <see cref="BaseEntityModel"/>.</returns>
        public static PrefabInstanceModel Factory(PrefabModel prefabModel, string contentPrefabPath)
        {
            // A null prefab or a prefab without a root entity model gives no instance at all, so
            // callers must handle a null result.
            if (prefabModel == null || prefabModel.EntityModel == null)
            {
                return null;
            }

            BaseEntityModel entityModel = prefabModel.EntityModel;

            // The root's own name is the first relative path, so every descendant path starts with
            // it, for example "Root.Arm.Hand".
            return GeneratePrefabInstanceModel(prefabModel, prefabModel.Id, entityModel.Name, contentPrefabPath);
        }

        /// <summary>
        /// Generates a deep copy starting from the input <see cref="BaseEntityModel"/>. Only BaseEntityModel should be used as input parameter.
        /// </summary>
        /// <param name="prefabModel">Input entity model </param>
        /// <param name="id">PrefabId</param>
        /// <param name="relativeEntityPath">Relative name to the element in prefab.</param>
        /// <param name="prefabPath">Path to the prefab from relative to _Content folder.</param>
        /// <returns>Copy os the input <see cref="BaseEntityModel"/>.</returns>
        private static PrefabInstanceModel GeneratePrefabInstanceModel(PrefabModel prefabModel, string id, string relativeEntityPath, string prefabPath)
        {
            // The relative path is resolved again from the prefab root for each node, so each
            // instance records the path it can later be reloaded from through PrefabElem.
            var originalEntityModel = GetEntityModel(prefabModel, relativeEntityPath);
            var entityModel = new PrefabInstanceModel(originalEntityModel, id, relativeEntityPath, prefabPath);

            foreach (var child in originalEntityModel.Children)
            {
                // Child paths are built by joining names with a dot, which GetEntityModel then
                // splits on Entity.PathSeparatorChar; both must stay the same character for
                // lookups to match.
                var childRelativeName = $"{relativeEntityPath}.{child.Name}";
                // Every node in the tree shares the same prefab id and prefab path and differs
                // only in its relative path.
                var childModel = GeneratePrefabInstanceModel(prefabModel, id, childRelativeName, prefabPath);
                entityModel.Children.Add(childModel);
            }

            return entityModel;
        }

        /// <summary>
        /// Gets the <see cref="BaseEntityModel"/> element for the selected <paramref name="relativeEntityPath"/>
        /// </summary>
        /// <param name="prefabModel">Prefab model</param>
        /// <param name="relativeEntityPath">Entity relative path</param>
        /// <returns><see cref="BaseEntityModel"/> element </returns>
        private static BaseEntityModel GetEntityModel(PrefabModel prefabModel, string relativeEntityPath)
        {
            if (prefabModel == null && string.IsNullOrEmpty(relativeEntityPath))
            {
                return null;
            }

            BaseEntityModel entityModel = null;
            // The first path segment must match the prefab root name, and each later segment
            // selects a direct child by name. The first child with a matching name wins when names
            // repeat.
            var entityBreadCrumb = relativeEntityPath.Split(Entity.PathSeparatorChar);
            for (int i = 0; i < entityBreadCrumb.Length; i++)
            {
                if (entityModel == null)
                {
                    // Get the prefab entity by name.
                    BaseEntityModel bEntityModel = prefabModel.EntityModel;
                    if (bEntityModel.Name == entityBreadCrumb[i])
                    {
                        entityModel = bEntityModel;
                    }
                    else
                    {
                        // A root name mismatch returns null instead of searching deeper.
                        return null;
                    }
                }
                else
                {
                    // Get a Child by name.
                    entityModel = entityModel.Children.Find(e => e.Name == entityBreadCrumb[i]);
                    if (entityModel == null)
                    {
                        // A missing child ends the walk with null rather than continuing with
                        // later segments.
                        return entityModel;
                    }
                }
            }

            return entityModel;
        }

        /// <summary>
        /// Gets the SourceEntityModel
        /// </summary>
        private EntityModel SourceEntityModel
        {
            get
            {
                // The prefab is loaded and instantiated again on every read of this property, so
                // callers that use it more than once pay for a fresh copy each time.
                var prefab = WaveServices.Assets.Global.LoadModel<PrefabModel>(this.PrefabPath, true);

                if (prefab != null)
                {
                    var entityModel = prefab.Instantiate();
                    // PrefabElem selects the node inside the freshly instantiated prefab that this
                    // instance mirrors.
                    return entityModel.FindChildByRelativePath(this.PrefabElem) as EntityModel;
                }

                return null;
            }
        }

        #region Deserialized properties. Can't be null

        /// <summary>
        /// Added and edited componentes to the base prefab
        /// </summary>
        [DataMember]
        private Dictionary<string, object> modifiedProperties;

        /// <summary>
        /// Gets or sets the list of additional components.
        /// </summary>
        [DataMember]
        public List<Component> AdditionalComponents;

        /// <summary>
        /// Gets or sets the list of removed components.
        /// </summary>
        [DataMember]
        public List<string> RemovedComponents;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PrefabInstanceModel" /> class.
        /// Perfab instance model constructor.
        /// </summary>
        public PrefabInstanceModel()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrefabInstanceModel" /> class.
        /// Perfab instance model constructor.
        /// </summary>
        /// <param name="baseEntityModel">the prefab struct</param>
        /// <param name="prefabId">Prefab Id</param>
        /// <param name="prefabRelativePath">the relative path of the element in the prefab</param>
        /// <param name="prefabPath">the entity prefab file</param>
        public PrefabInstanceModel(BaseEntityModel baseEntityModel, string prefabId, string prefabRelativePath, string prefabPath)
        {
            // The instance copies only the entity flags and name from the template. Components are
            // not copied here and are rebuilt from the prefab in RecreateEntity.
            this.name = baseEntityModel.Name;
            this.tag = baseEntityModel.Tag;
            this.isVisible = baseEntityModel.IsVisible;
            // The model stores a disabled flag, which is the inverse of the entity's IsActive.
            this.isDisabled = !baseEntityModel.IsActive;
            this.isStatic = baseEntityModel.IsStatic;

            this.PrefabId = prefabId;
            this.PrefabPath = prefabPath;
            this.PrefabElem = prefabRelativePath;
            // The three change collections are created empty so that a freshly built instance
            // records no differences from its prefab.
            this.modifiedProperties = new Dictionary<string, object>();
            this.AdditionalComponents = new List<Component>();
            this.RemovedComponents = new List<string>();
        }
        #endregion

        /// <summary>
        /// Recreate this entity
        /// </summary>
        public override void RecreateEntity()
        {
            // If prefab path is not defined, model is incomplete and does not recreate the entity.
            if (string.IsNullOrEmpty(this.PrefabPath))
            {
                return;
            }

            EntityModel entityModel = this.SourceEntityModel;

            // When the prefab or the referenced node cannot be found, the live entity is dropped,
            // and nothing else is rebuilt.
            if (entityModel == null)
            {
                entity = null;
                return;
            }

            if (this.entity == null)
            {
                this.entity = new Entity(this.name);
            }
            else
            {
                // An existing entity is reused and stripped, so references to the same Entity
                // object stay valid across a rebuild.
                this.CleanEntity();
            }

            this.entity.IsActive = !this.isDisabled;
            this.entity.IsVisible = this.isVisible;
            this.entity.IsStatic = this.isStatic;
            this.entity.Tag = this.tag;
            this.entity.IsSerializable = this.isSerializable;

            // Prefab components are added through the base method so they are not recorded as
            // additional components.
            foreach (var c in entityModel.Components)
            {
                base.AddComponent(c);
            }

            if (this.modifiedProperties != null)
            {
                var invalidComponents = new List<string>();

                foreach (var data in this.modifiedProperties)
                {
                    // Overrides are applied only after the prefab components exist, because their
                    // keys address components by type and index.
                    if (!this.SetMemberByPath(data.Key, data.Value))
                    {
                        // Overrides whose target can no longer be set are collected and dropped
                        // afterwards, because the dictionary cannot change while it is being
                        // enumerated.
                        invalidComponents.Add(data.Key);
                    }
                }

                foreach (var invalid in invalidComponents)
                {
                    this.modifiedProperties.Remove(invalid);
                }
            }

            if (this.RemovedComponents?.Count > 0)
            {
                // Type names are mapped only from components now present, so a removed-component
                // entry whose type is absent resolves to a null type and matches nothing.
                var componentTypes = new Dictionary<string, Type>();
                foreach (var c in this.Components)
                {
                    Type cType = c.GetType();
                    if (!componentTypes.ContainsKey(cType.FullName))
                    {
                        componentTypes[cType.FullName] = cType;
                    }
                }
 
                foreach (var component in this.RemovedComponents)
                {
                    Type componentType;
                    int index;
                    // Each entry has the form "FullTypeName#index", where the index counts
                    // components of that type, for example "…MeshRenderer#1" is the second
                    // MeshRenderer.
                    ParseComponentString(componentTypes, component, out componentType, out index);
                    Component toBeRemoved = null;

                    var components = this.Components.Where(c => c.GetType() == componentType);
                    // An index past the number of components of that type is ignored instead of
                    // failing.
                    if (components.Count() > index)
                    {
                        toBeRemoved = components.ElementAt(index);
                    }
    
                    if (toBeRemoved != null)
                    {
                        // The component is removed from both the model list and the live entity,
                        // so the two stay in step.
                        this.Components.Remove(toBeRemoved);
                        this.entity.RemoveComponent(toBeRemoved);
                    }
                }
            }

            if (this.AdditionalComponents != null)
            {
                var toBeDeleted = new List<Component>();
                foreach (var component in this.AdditionalComponents)
                {
                    // Despite its name, oneInstance is true when the type allows multiple
                    // instances.
                    bool oneInstance = component.GetType().GetTypeInfo().GetCustomAttribute<AllowMultipleInstances>(true) != null;

                    if (!oneInstance)
                    {
                        // For a single-instance type already supplied by the prefab, the added
                        // copy is discarded and dropped from AdditionalComponents so it is not
                        // saved again.
                        Component existComponent = this.Components.Where(c => c.GetType() == component.GetType()).FirstOrDefault();
                        if (existComponent == null)
                        {
                            this.AddComponent(component);
                        }
                        else
                        {
                            toBeDeleted.Add(component);
                        }
                    }
                    else
                    {
                        this.AddComponent(component);
                    }
                }

                foreach (var c in toBeDeleted)
                {
                    this.AdditionalComponents.Remove(c);
                }
            }

            // Children whose entity could not be recreated are removed from the model after the
            // loop, so they are not attached or saved.
            if (this.Children != null)
            {
                var toBeDeleted = new List<BaseEntityModel>();
                foreach (var child in this.Children)
                {
                    if (child.Entity != null)
                    {
                        this.Entity.AddChild(child.Entity);
                    }
                    else
                    {
                        toBeDeleted.Add(child);
                    }
                }

                foreach (var c in toBeDeleted)
                {
                    this.Children.Remove(c);
                }
            }
            
            // The base rebuild runs last, after the entity, components and children have been
            // assembled here.
            base.RecreateEntity();
        }

        /// <summary>
        /// Clean the enttity
        /// </summary>
        private void CleanEntity()
        {
            // The model list is cleared first, and the entity's children and components are copied
            // into separate lists before detaching, because the entity's own collections cannot
            // change while they are being enumerated.
            this.Components.Clear();

            List<Entity> toBeDeleted = new List<Entity>();
            List<Component> components = new List<Component>();

            foreach (var child in this.entity.ChildEntities)
            {
                toBeDeleted.Add(child);
            }

            foreach (var child in toBeDeleted)
            {
                this.entity.DetachChild(child.Name);
            }

            foreach (var component in this.entity.Components)
            {
                components.Add(component);
            }

            foreach (var component in components)
            {
                // Components are removed by type, so removing one type takes away every component
                // of that type on the entity.
                this.entity.RemoveComponent(component.GetType(), true);
            }
        }

        /// <summary>
        /// Clean the entity
        /// </summary>
        private void Clean()
        {
            List<Entity> toBeDeleted = new List<Entity>();
            List<Component> components = new List<Component>();

            foreach (var child in this.entity.ChildEntities)
            {
                toBeDeleted.Add(child);
            }

            foreach (var component in this.entity.Components)
            {
                components.Add(component);
            }

            foreach (var child in toBeDeleted)
            {
                this.entity.DetachChild(child.Name);
            }

            foreach (var component in components)
            {
                this.entity.DetachComponents();
            }
        }

        /// <summary>
        /// Add a component to EntityModel
        /// </summary>
        /// <param name="c">The component to add</param>
        public override void AddComponent(Component c)
        {
            base.AddComponent(c);

            // The Contains check keeps a component from being listed twice when it is re-added,
            // for example while RecreateEntity replays AdditionalComponents.
            if (!this.AdditionalComponents.Contains(c))
            {
                this.AdditionalComponents.Add(c);
            }
        }

        /// <summary>
        /// Remove a component from EntityModel
        /// </summary>
        /// <param name="component">The component to remove</param>
        public override void RemoveComponent(Component component)
        {
            var componentType = component.GetType();
            int index = 0;
            bool exist = false;
            // The index counts only prefab-origin components of this type that come before the
            // target, skipping user-added ones, so it matches the position of that component in
            // the prefab.
            var components = this.Components.Where(c => c.GetType() == componentType);
            foreach (var c in components)
            {
                if (!this.AdditionalComponents.Contains(c))
                {
                    if (c == component)
                    {
                        exist = true;
                        break;
                    }

                    index++;
                }
            }

            base.RemoveComponent(component);

            // Removing a user-added component only drops it from the model and records no removal
            // entry, because the prefab never had it.
            if (exist)
            {
                string data = $"{componentType.FullName}#{index}";
                this.RemovedComponents.Add(data);
            }
        }

        /// <summary>
        /// Sets the property of component changes
        /// </summary>
        /// <param name="component">The properties owner</param>
        /// <param name="index">The component index</param>
        /// <param name="propertyName">The property name</param>
        /// <param name="value">The new property value</param>
        private void SetComponentProperty(Component component, int index, string propertyName, object value)
        {
            // Overrides are recorded only for prefab components still present. Added components
            // are saved whole in AdditionalComponents instead.
            if (component == null 
                || !this.Components.Contains(component) 
                || this.AdditionalComponents.Contains(component))
            {
                return;
            }

            // Override keys have the form "FullTypeName#index#member". Reset and RecreateEntity
            // depend on this three-part layout.
            string changeName = $"{component.GetType().FullName}{'#'}{index}{'#'}{propertyName}";

            // Entities can't be serialized as a property. Only the entity id property works 
            if (!(value is Entity))
            {
                this.modifiedProperties[changeName] = value;
            }
        }

        /// <summary>
        /// Before serializing
        /// </summary>
        /// <param name="context">The streaming context</param>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Make sure data is updated on serializing
            this.CheckInstanceChanges();
        }

        /// <summary>
        /// Parses a component string
        /// </summary>
        /// <param name="componentTypes">Dictionary of existent component types</param>
        /// <param name="componentString">String tha represents a component</param>
        /// <param name="componentType">The component type</param>
        /// <param name="index">The component index from the ones of the same type</param>
        private static void ParseComponentString(Dictionary<string, Type> componentTypes, string componentString, out Type componentType, out int index)
        {
            // Initizalize default values
            componentType = null;
            index = 0;

            try
            {
                // Check if it contains an index
                if (componentString.Contains<char>('#'))
                {
                    string[] data = componentString.Split('#');
                    componentTypes.TryGetValue(data[0], out componentType);

                    // A key with more than two parts still takes its type from the first part but
                    // keeps index 0.
                    if (data.Length == 2)
                    {
                        if (!int.TryParse(data[1], out index))
                        {
                            // If we couln't parse the index, we use the default value
                            index = 0;
                        }
                    }
                }
                else
                {
                    componentTypes.TryGetValue(componentString, out componentType);
                }
            }
            catch (Exception)
            {
                // Any parse failure results in no type and index 0, which the callers treat as "no
                // match".
                componentType = null;
                index = 0;
            }
        }

        /// <summary>
        /// Check if the entity has been modified from the source prefab
        /// </summary>
        private void CheckInstanceChanges()
        {
            if (this.entity == null)
            {
                return;
            }

            // Previous overrides are discarded and rebuilt from a fresh comparison with the
            // prefab.
            this.modifiedProperties.Clear();

            EntityModel originalEntityModel = this.SourceEntityModel;
            if (originalEntityModel != null)
            {
                // Initialize Dictionary by Component Type. Each dictionary component must be ordered in the same way.
                var entityDict = this.GetComponentsDictionary(this.entity.Components);
                var originalEntityDict = this.GetComponentsDictionary(originalEntityModel.Components);

                var componentTypes = originalEntityModel.Components.Select(c => c.GetType()).Distinct().ToDictionary(x => x.FullName, x => x);

                // Add null entries in removed components
                foreach (var component in this.RemovedComponents)
                {
                    Type componentType;
                    int index;
                    ParseComponentString(componentTypes, component, out componentType, out index);

                    Component toBeRemoved = null;

                    // Removed entries are parsed against the types of the source prefab, so a type
                    // whose every component was removed still resolves.
                    List<Component> originalComponentList;
                    if (componentType != null
                        && originalEntityDict.TryGetValue(componentType, out originalComponentList)
                        && originalComponentList.Count() > index)
                    {
                        toBeRemoved = originalComponentList.ElementAt(index);
                    }

                    if (toBeRemoved != null)
                    {
                        // A null placeholder is inserted where a removed prefab component was, so
                        // the remaining components line up with the prefab's order by index.
                        if (!entityDict.ContainsKey(componentType))
                        {
                            entityDict[componentType] = new List<Component>();
                        }

                        entityDict[componentType].Insert(index, null);
                    }
                }

                // Iterate over the Entity Dictionaries to check for differences
                foreach (var type in entityDict.Keys)
                {
                    var eComponents = entityDict[type];

                    if (originalEntityDict.ContainsKey(type))
                    {
                        var oeComponents = originalEntityDict[type];
                        int originaIindex = 0;

                        // The original index advances for prefab-origin components and removal
                        // placeholders, so user-added ones do not shift the pairing.
                        for (int i = 0; i < eComponents.Count; i++)
                        {
                            var c = eComponents[i];

                            if (c == null)
                            {
                                originaIindex++;
                            }
                            else if (!this.AdditionalComponents.Contains(c))
                            {
                                var oc = oeComponents[originaIindex];
                                this.CheckComponentChanges(c, oc, originaIindex);
                                originaIindex++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check component changes between component and its source
        /// </summary>
        /// <param name="component">The current component</param>
        /// <param name="sourceComponent">The original component</param>
        /// <param name="index">The component index</param>
        private void CheckComponentChanges(Component component, Component sourceComponent, int index)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            if (sourceComponent == null)
            {
                throw new ArgumentNullException("sourceComponent");
            }

            if (component.GetType() != sourceComponent.GetType())
            {
                throw new ArgumentException($"{nameof(component)} and {nameof(sourceComponent)} must be of the same type");
            }

            // Only members marked as data members are compared, because only those would be saved.
            var members = component.GetType()
                                   .GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                   .Where(m => m.GetCustomAttribute<DataMemberAttribute>(true) != null);

            foreach (var member in members)
            {
                object newValue = null;
                object originalValue = null;
                Type memberType = null;
                bool changed = false;

                if (member is FieldInfo)
                {
                    var field = member as FieldInfo;
                    newValue = field.GetValue(component);
                    originalValue = field.GetValue(sourceComponent);

                    memberType = field.FieldType;
                }
                else if (member is PropertyInfo)
                {
                    var property = member as PropertyInfo;
                    newValue = property.GetValue(component);
                    originalValue = property.GetValue(sourceComponent);

                    memberType = property.PropertyType;
                }

                if (memberType != null)
                {
                    // Primitive types and strings are compared by value. Other types are compared
                    // by their JSON text, so two distinct objects with the same serialized content
                    // count as unchanged.
                    if (ReflectionHelper.IsPrimitive(memberType) || memberType == typeof(string))
                    {
                        if (newValue == null)
                        {
                            changed = originalValue != null;
                        }
                        else
                        {
                            changed = !newValue.Equals(originalValue);
                        }
                    }
                    else
                    {
                        var serializer = SerializerFactory.GetSerializer(memberType, SerializationType.JSON);

                        string newSerializedValue;
                        using (var memoryStream = new MemoryStream())
                        {
                            serializer.Serialize(memoryStream, newValue);
                            // The stream is rewound before reading, because serialization leaves
                            // the position at the end.
                            memoryStream.Position = 0;
                            using (var reader = new StreamReader(memoryStream))
                            {
                                newSerializedValue = reader.ReadToEnd();
                            }
                        }

                        string originalSerializedValue;
                        using (var memoryStream = new MemoryStream())
                        {
                            serializer.Serialize(memoryStream, originalValue);
                            memoryStream.Position = 0;
                            using (var reader = new StreamReader(memoryStream))
                            {
                                originalSerializedValue = reader.ReadToEnd();
                            }
                        }

                        changed = newSerializedValue != originalSerializedValue;
                    }

                    if (changed)
                    {
                        this.SetComponentProperty(component, index, member.Name, newValue);
                    }
                }
            }
        }

        /// <summary>
        /// Get a dictionary by type of all components
        /// </summary>
        /// <param name="components">The components list</param>
        /// <returns>The dictionary</returns>
        private Dictionary<Type, List<Component>> GetComponentsDictionary(IEnumerable<Component> components)
        {
            // The lists keep the order in which components are enumerated, which is what lets the
            // index pairing against the prefab work.
            Dictionary<Type, List<Component>> result = new Dictionary<Type, List<Component>>();

            foreach (var c in components)
            {
                var type = c.GetType();

                if (!result.ContainsKey(type))
                {
                    result[type] = new List<Component>();
                }

                result[type].Add(c);
            }

            return result;
        }

        /// <summary>
        /// Reset all changes 
        /// </summary>
        public void Reset()
        {
            // Reset keeps only Transform2D and Transform3D overrides, so the instance keeps its
            // placement while every other change is undone.
            var newModifiedProperties = new Dictionary<string, object>();
            foreach (var mod in this.modifiedProperties)
            {
                string[] data = mod.Key.Split('#');
                // Keys that do not have exactly three '#'-separated parts are dropped.
                if (data.Length == 3)
                {
                    if (data[0] == typeof(Transform3D).FullName || data[0] == typeof(Transform2D).FullName)
                    {
                        newModifiedProperties[mod.Key] = mod.Value;
                    }
                }
            }

            this.modifiedProperties = newModifiedProperties;
            this.AdditionalComponents.Clear();
            this.RemovedComponents.Clear();
            // The entity is rebuilt straight away, so the live object reflects the cleared state.
            this.RecreateEntity();
        }
    }
}
