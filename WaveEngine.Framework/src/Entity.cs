using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using WaveEngine.Framework.Helpers;
using WaveEngine.Framework.Models.Entities;

namespace WaveEngine.Framework
{
    /// <summary>
    /// An object of a scene: a named node of the entity tree that holds components.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework")]
    public class Entity : IDisposable
    {
        /// <summary>
        /// The character that separates the names of an entity path.
        /// </summary>
        public const char PathSeparatorChar = '.';

        /// <summary>
        /// The separator of an entity path, as a string.
        /// </summary>
        public const string PathSeparatorString = ".";

        /// <summary>
        /// The path element that stands for the entity itself.
        /// </summary>
        public const string PathSelf = "[this]";

        /// <summary>
        /// The path element that stands for the parent entity.
        /// </summary>
        public const string PathParent = "[parent]";

        /// <summary>
        /// Instances counter, used for the default names.
        /// </summary>
        private static int instances;

        /// <summary>
        /// The entity name.
        /// </summary>
        [DataMember(Name = "Name")]
        private string name;

        /// <summary>
        /// The components, in the order they were added.
        /// </summary>
        [DataMember(Name = "Components")]
        private List<Component> components;

        /// <summary>
        /// The child entities, in the order they were added.
        /// </summary>
        [DataMember(Name = "Children")]
        private List<Entity> children;

        /// <summary>
        /// Whether the entity is visible.
        /// </summary>
        [DataMember(Name = "IsVisible")]
        private bool isVisible;

        /// <summary>
        /// Whether the entity is active.
        /// </summary>
        [DataMember(Name = "IsActive")]
        private bool isActive;

        /// <summary>
        /// The scene of the entity.
        /// </summary>
        private Scene scene;

        /// <summary>
        /// The components registered in the scene managers.
        /// </summary>
        private List<Component> registeredComponents;

        /// <summary>
        /// Occurs when the entity and its components have been initialized.
        /// </summary>
        public event EventHandler EntityInitialized;

        /// <summary>
        /// Occurs after the entity name changed.
        /// </summary>
        public event EventHandler<NameEventArgs> NameChanged;

        /// <summary>
        /// Occurs before the entity name changes; a handler rejects the name by clearing Valid.
        /// </summary>
        public event EventHandler<ValidNameEventArgs> CheckValidName;

        /// <summary>
        /// Initializes a new instance of the <see cref="Entity"/> class with a generated name.
        /// </summary>
        public Entity()
            : this("entity" + instances)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Entity"/> class.
        /// </summary>
        /// <param name="name">The entity name.</param>
        public Entity(string name)
        {
            instances++;
            this.name = name;
            this.components = new List<Component>();
            this.children = new List<Entity>();
            this.registeredComponents = new List<Component>();
            this.isVisible = true;
            this.isActive = true;
            this.IsSerializable = true;
        }

        /// <summary>
        /// Gets or sets the entity name. A name taken by a sibling, or by another root entity of the
        /// scene, is rejected.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                if (this.name == value)
                {
                    return;
                }

                if (this.CheckValidName != null)
                {
                    var args = new ValidNameEventArgs(value);
                    this.CheckValidName(this, args);
                    if (!args.Valid)
                    {
                        throw new InvalidOperationException(string.Format("The name \"{0}\" is already in use.", value));
                    }
                }

                string oldName = this.name;
                this.name = value;

                if (this.NameChanged != null)
                {
                    this.NameChanged(this, new NameEventArgs(oldName, value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the entity tag.
        /// </summary>
        [DataMember]
        public string Tag { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is visible. An entity draws only when
        /// it and every ancestor are visible.
        /// </summary>
        public bool IsVisible
        {
            get { return this.isVisible; }
            set { this.isVisible = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is active. An entity's behaviors
        /// update only when it and every ancestor are active; a change is notified to the
        /// behaviors of the entity tree.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this.isActive;
            }

            set
            {
                if (this.isActive != value)
                {
                    this.isActive = value;
                    this.NotifyActive(this.IsActiveInTree);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is static.
        /// </summary>
        [DataMember]
        public bool IsStatic { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is saved with its scene.
        /// </summary>
        public bool IsSerializable { get; set; }

        /// <summary>
        /// Gets a value indicating whether the entity has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the entity and its components are initialized.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Gets or sets the parent entity.
        /// </summary>
        public Entity Parent { get; set; }

        /// <summary>
        /// Gets the scene of the entity. Setting it sets the scene of the children too.
        /// </summary>
        public Scene Scene
        {
            get
            {
                return this.scene;
            }

            internal set
            {
                this.scene = value;

                for (int i = 0; i < this.children.Count; i++)
                {
                    this.children[i].Scene = value;
                }
            }
        }

        /// <summary>
        /// Gets the path of the entity, from its root entity.
        /// </summary>
        public string EntityPath
        {
            get { return EntityPathHelper.PathFromEntity(this); }
        }

        /// <summary>
        /// Gets the child entities.
        /// </summary>
        public IEnumerable<Entity> ChildEntities
        {
            get { return this.children; }
        }

        /// <summary>
        /// Gets the components.
        /// </summary>
        public IEnumerable<Component> Components
        {
            get { return this.components; }
        }

        /// <summary>
        /// Gets a value indicating whether the entity and every ancestor are active.
        /// </summary>
        internal bool IsActiveInTree
        {
            get { return this.isActive && (this.Parent == null || this.Parent.IsActiveInTree); }
        }

        /// <summary>
        /// Gets a value indicating whether the entity and every ancestor are visible.
        /// </summary>
        internal bool IsVisibleInTree
        {
            get { return this.isVisible && (this.Parent == null || this.Parent.IsVisibleInTree); }
        }

        /// <summary>
        /// Checks whether a name can be given to an entity: not empty, without the path
        /// separator and not one of the path markers.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>True if the name is valid.</returns>
        public static bool IsValidName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOf(PathSeparatorChar) < 0
                && name != PathSelf
                && name != PathParent;
        }

        /// <summary>
        /// Adds a component. On an initialized entity the component is initialized at once.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <returns>This entity.</returns>
        public Entity AddComponent(Component component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            component.Owner = this;
            this.components.Add(component);

            if (this.IsInitialized && this.scene != null)
            {
                component.InitializeServices();
                component.BaseResolveDependencies();
                component.BaseInitialize();
                this.RegisterComponent(component);
            }

            return this;
        }

        /// <summary>
        /// Removes a component.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <returns>This entity.</returns>
        public Entity RemoveComponent(Component component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            if (this.components.Remove(component))
            {
                this.UnregisterComponent(component);
                component.BaseDeleteDependencies();
                component.ClearDependencies();
                component.Owner = null;
            }

            return this;
        }

        /// <summary>
        /// Removes the components of a type, derived ones included unless exact is asked
        /// (removing the MeshComponent removes the sphere or cube mesh that derives from it).
        /// </summary>
        /// <typeparam name="T">The component type.</typeparam>
        /// <param name="isExactType">If true, only components of exactly that type; otherwise also derived ones.</param>
        /// <returns>This entity.</returns>
        public Entity RemoveComponent<T>(bool isExactType = false)
            where T : Component
        {
            return this.RemoveComponent(typeof(T), isExactType);
        }

        /// <summary>
        /// Removes the components of a type.
        /// </summary>
        /// <param name="type">The component type.</param>
        /// <param name="isExactType">If true, only components of exactly that type; otherwise also derived ones.</param>
        /// <returns>This entity.</returns>
        public Entity RemoveComponent(Type type, bool isExactType = true)
        {
            foreach (Component component in this.FindComponents(type, isExactType).ToArray())
            {
                this.RemoveComponent(component);
            }

            return this;
        }

        /// <summary>
        /// Finds the first component of a type.
        /// </summary>
        /// <typeparam name="T">The component type.</typeparam>
        /// <param name="isExactType">If true, only a component of exactly that type; otherwise also a derived one.</param>
        /// <returns>The component, or null.</returns>
        public T FindComponent<T>(bool isExactType = true)
            where T : Component
        {
            return (T)this.FindComponent(typeof(T), isExactType);
        }

        /// <summary>
        /// Finds the first component of a type.
        /// </summary>
        /// <param name="type">The component type.</param>
        /// <param name="isExactType">If true, only a component of exactly that type; otherwise also a derived one.</param>
        /// <returns>The component, or null.</returns>
        public Component FindComponent(Type type, bool isExactType = true)
        {
            return this.FindComponents(type, isExactType).FirstOrDefault();
        }

        /// <summary>
        /// Finds the components of a type.
        /// </summary>
        /// <typeparam name="T">The component type.</typeparam>
        /// <param name="isExactType">If true, only components of exactly that type; otherwise also derived ones.</param>
        /// <returns>The components, in the order they were added.</returns>
        public IEnumerable<T> FindComponents<T>(bool isExactType = true)
            where T : Component
        {
            return this.FindComponents(typeof(T), isExactType).Cast<T>();
        }

        /// <summary>
        /// Finds the components of a type.
        /// </summary>
        /// <param name="type">The component type.</param>
        /// <param name="isExactType">If true, only components of exactly that type; otherwise also derived ones.</param>
        /// <returns>The components, in the order they were added.</returns>
        public IEnumerable<Component> FindComponents(Type type, bool isExactType = true)
        {
            return this.components.Where(c => isExactType ? c.GetType() == type : type.IsInstanceOfType(c));
        }

        /// <summary>
        /// Finds the first component of a type on this entity or, depth first, on its descendants.
        /// </summary>
        /// <typeparam name="T">The component type.</typeparam>
        /// <param name="isExactType">If true, only a component of exactly that type; otherwise also a derived one.</param>
        /// <returns>The component, or null.</returns>
        public T FindComponentInChildren<T>(bool isExactType = true)
            where T : Component
        {
            T component = this.FindComponent<T>(isExactType);

            for (int i = 0; component == null && i < this.children.Count; i++)
            {
                component = this.children[i].FindComponentInChildren<T>(isExactType);
            }

            return component;
        }

        /// <summary>
        /// Adds a child entity. Child names are unique among siblings. On an initialized entity
        /// the child is initialized at once.
        /// </summary>
        /// <param name="entity">The child entity.</param>
        /// <returns>This entity.</returns>
        public Entity AddChild(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (entity.Parent != null)
            {
                throw new InvalidOperationException(string.Format("Entity \"{0}\" has already been assigned to another entity.", entity.Name));
            }

            if (this.FindChild(entity.Name) != null)
            {
                throw new InvalidOperationException(string.Format("Entity \"{0}\" already has a child named \"{1}\".", this.name, entity.Name));
            }

            entity.Parent = this;
            this.children.Add(entity);
            entity.CheckValidName += this.OnChildCheckValidName;
            entity.Scene = this.scene;

            if (this.IsInitialized && this.scene != null)
            {
                entity.Initialize(true);
            }

            return this;
        }

        /// <summary>
        /// Removes a child entity by name and disposes it.
        /// </summary>
        /// <param name="name">The child name.</param>
        /// <returns>The removed child, or null when there is no such child.</returns>
        public Entity RemoveChild(string name)
        {
            Entity child = this.FindChild(name);

            if (child != null)
            {
                child.Dispose();
                this.ReleaseChild(child);
            }

            return child;
        }

        /// <summary>
        /// Detaches a child entity by name without disposing it.
        /// </summary>
        /// <param name="name">The child name.</param>
        /// <returns>The detached child, or null when there is no such child.</returns>
        public Entity DetachChild(string name)
        {
            return this.DetachChild(this.FindChild(name));
        }

        /// <summary>
        /// Detaches a child entity without disposing it. Its components leave the scene managers,
        /// so it can be added again elsewhere.
        /// </summary>
        /// <param name="entity">The child entity.</param>
        /// <returns>The detached child, or null when it is not a child of this entity.</returns>
        public Entity DetachChild(Entity entity)
        {
            if (entity == null || !this.children.Contains(entity))
            {
                return null;
            }

            entity.DetachComponents();
            this.ReleaseChild(entity);
            return entity;
        }

        /// <summary>
        /// Finds a child entity by name.
        /// </summary>
        /// <param name="name">The child name.</param>
        /// <param name="isRecursive">If true, the descendants are searched too, depth first.</param>
        /// <returns>The entity, or null.</returns>
        public Entity FindChild(string name, bool isRecursive = false)
        {
            for (int i = 0; i < this.children.Count; i++)
            {
                if (this.children[i].Name == name)
                {
                    return this.children[i];
                }
            }

            if (isRecursive)
            {
                for (int i = 0; i < this.children.Count; i++)
                {
                    Entity found = this.children[i].FindChild(name, true);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds an entity by path. A path that starts with the name of a child, with
        /// <see cref="PathSelf"/>, <see cref="PathParent"/> or with the separator is relative to this
        /// entity; any other path starts at a root entity of the scene.
        /// </summary>
        /// <param name="path">The entity path.</param>
        /// <returns>The entity, or null.</returns>
        public Entity Find(string path)
        {
            int separator = path.IndexOf(PathSeparatorChar);
            string first = separator < 0 ? path : path.Substring(0, separator);
            if (first.Length > 0 && first != PathSelf && first != PathParent && this.FindChild(first) != null)
            {
                path = PathSelf + PathSeparatorString + path;
            }

            return EntityPathHelper.EntityFromPath(path, this, this.scene != null ? this.scene.EntityManager : null);
        }

        /// <summary>
        /// Resolves again the dependencies of the components of an initialized entity.
        /// </summary>
        public void RefreshDependencies()
        {
            if (!this.IsInitialized)
            {
                return;
            }

            for (int i = 0; i < this.components.Count; i++)
            {
                this.components[i].BaseResolveDependencies();
            }
        }

        /// <summary>
        /// Sets a component member that points to another entity, from an entity pointer whose
        /// source is this entity.
        /// </summary>
        /// <param name="entityPointer">The entity pointer.</param>
        public void RefreshEntityPointer(EntityPointer entityPointer)
        {
            if (entityPointer.ComponentIndex < 0 || entityPointer.ComponentIndex >= this.components.Count)
            {
                return;
            }

            Component component = this.components[entityPointer.ComponentIndex];
            Entity target = string.IsNullOrEmpty(entityPointer.PointerPath) ? null : this.Find(entityPointer.PointerPath);

            Type type = component.GetType();
            PropertyInfo property = type.GetProperty(entityPointer.Property);
            if (property != null && property.CanWrite)
            {
                property.SetValue(component, target, null);
            }
            else
            {
                FieldInfo field = type.GetField(entityPointer.Property);
                if (field != null)
                {
                    field.SetValue(component, target);
                }
            }
        }

        /// <summary>
        /// Takes the components of this entity and of its descendants out of the scene managers,
        /// keeping them on the entities, so the tree can be added to a scene again.
        /// </summary>
        public void DetachComponents()
        {
            for (int i = 0; i < this.components.Count; i++)
            {
                Component component = this.components[i];
                this.UnregisterComponent(component);
                component.BaseDeleteDependencies();
                component.ClearDependencies();
            }

            for (int i = 0; i < this.children.Count; i++)
            {
                this.children[i].DetachComponents();
            }

            this.IsInitialized = false;
        }

        /// <summary>
        /// Disposes the children and the components, and marks the entity disposed.
        /// </summary>
        public void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            foreach (Entity child in this.children.ToArray())
            {
                child.Dispose();
            }

            foreach (Component component in this.components.ToArray())
            {
                this.UnregisterComponent(component);
                component.BaseDeleteDependencies();

                IDisposable disposable = component as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            this.IsDisposed = true;
        }

        /// <summary>
        /// Returns the entity path.
        /// </summary>
        /// <returns>The entity path.</returns>
        public override string ToString()
        {
            return this.EntityPath;
        }

        /// <summary>
        /// Initializes the components and then the children. A component is initialized after the
        /// components it requires; the components are then registered in the scene managers.
        /// </summary>
        /// <param name="fireInitializedEvent">Whether <see cref="EntityInitialized"/> is raised on the tree afterwards.</param>
        internal void Initialize(bool fireInitializedEvent)
        {
            if (this.IsInitialized)
            {
                return;
            }

            var pending = new List<Component>(this.components);

            for (int i = 0; i < pending.Count; i++)
            {
                pending[i].InitializeServices();
                pending[i].BaseResolveDependencies();
            }

            while (pending.Count > 0)
            {
                // Each pass initializes the components whose dependencies are ready. A pass with
                // no progress means the remaining ones depend on each other, and they are
                // initialized in the order they were added.
                var ready = pending.Where(c => c.AllDependenciesInitialized()).ToList();
                if (ready.Count == 0)
                {
                    ready = pending.ToList();
                }

                foreach (Component component in ready)
                {
                    component.BaseInitialize();
                    pending.Remove(component);
                }
            }

            for (int i = 0; i < this.components.Count; i++)
            {
                this.RegisterComponent(this.components[i]);
            }

            for (int i = 0; i < this.children.Count; i++)
            {
                Entity child = this.children[i];
                child.Scene = this.scene;
                child.Initialize(false);
            }

            this.IsInitialized = true;

            if (fireInitializedEvent)
            {
                this.FireInitializedEvent();
            }
        }

        /// <summary>
        /// Raises <see cref="EntityInitialized"/> on this entity and then on its descendants.
        /// </summary>
        internal void FireInitializedEvent()
        {
            if (this.EntityInitialized != null)
            {
                this.EntityInitialized(this, EventArgs.Empty);
            }

            for (int i = 0; i < this.children.Count; i++)
            {
                this.children[i].FireInitializedEvent();
            }
        }

        /// <summary>
        /// Registers a component in the scene managers.
        /// </summary>
        /// <param name="component">The component.</param>
        private void RegisterComponent(Component component)
        {
            if (this.scene != null && !this.registeredComponents.Contains(component))
            {
                this.registeredComponents.Add(component);
                this.scene.EntityManager.AddComponent(component);
            }
        }

        /// <summary>
        /// Takes a component out of the scene managers, which raises its removal.
        /// </summary>
        /// <param name="component">The component.</param>
        private void UnregisterComponent(Component component)
        {
            if (this.registeredComponents.Remove(component) && this.scene != null && !this.scene.IsDisposed)
            {
                this.scene.EntityManager.RemoveComponent(component);
            }
        }

        /// <summary>
        /// Unlinks a child from this entity.
        /// </summary>
        /// <param name="child">The child.</param>
        private void ReleaseChild(Entity child)
        {
            this.children.Remove(child);
            child.CheckValidName -= this.OnChildCheckValidName;
            child.Parent = null;
            child.Scene = null;
        }

        /// <summary>
        /// Notifies the behaviors of the tree of an activity change.
        /// </summary>
        /// <param name="active">The activity of this entity in its tree.</param>
        private void NotifyActive(bool active)
        {
            for (int i = 0; i < this.components.Count; i++)
            {
                Behavior behavior = this.components[i] as Behavior;
                if (behavior != null)
                {
                    behavior.ActiveNotification(active);
                }
            }

            for (int i = 0; i < this.children.Count; i++)
            {
                Entity child = this.children[i];
                child.NotifyActive(active && child.isActive);
            }
        }

        /// <summary>
        /// Rejects the rename of a child onto a sibling's name.
        /// </summary>
        private void OnChildCheckValidName(object sender, ValidNameEventArgs e)
        {
            if (this.FindChild(e.NewName) != null)
            {
                e.Valid = false;
            }
        }

        /// <summary>
        /// Prepares the lists after deserialization, which does not run the constructor.
        /// </summary>
        /// <param name="context">The streaming context.</param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.components = this.components ?? new List<Component>();
            this.children = this.children ?? new List<Entity>();
            this.registeredComponents = new List<Component>();
            this.IsSerializable = true;

            for (int i = 0; i < this.components.Count; i++)
            {
                this.components[i].Owner = this;
            }

            for (int i = 0; i < this.children.Count; i++)
            {
                Entity child = this.children[i];
                child.Parent = this;
                child.CheckValidName += this.OnChildCheckValidName;
            }
        }
    }
}
