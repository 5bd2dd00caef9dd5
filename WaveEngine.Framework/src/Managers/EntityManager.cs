using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Diagnostic;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Helpers;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.UI;

namespace WaveEngine.Framework.Managers
{
    /// <summary>
    /// Entity manager class. Contains all entities on the current scene.
    /// </summary>
    public class EntityManager : Manager, IDisposable
    {
        private Scene scene;

        /// <summary>
        /// Root-level objects keyed by name. Each value is either an Entity or a BaseDecorator that
        /// wraps one, so every reader has to unwrap decorators before it can reach the entity.
        /// </summary>
        internal Dictionary<string, object> Entities;
        private bool disposed;

        internal List<Transform2D> AnchorList = new List<Transform2D>();

        /// <summary>
        /// Indicates if the current scene can manage static entities.
        /// </summary>
        public bool IsStaticEntitiesAllowed = true;

        /// <summary>
        /// Gets the number of entities contained on the entity manager.
        /// </summary>
        public int Count
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("EntityManager");
                }

                return this.Entities.Count;
            }
        }

        /// <summary>
        /// Gets an enumerable list with all the graph (entities and decorators).
        /// </summary>
        public IEnumerable<object> ObjectGraph
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("EntityManager");
                }

                return this.Entities.Values;
            }
        }

        /// <summary>
        /// Gets an enumerable list with all child graph.
        /// </summary>
        public IEnumerable<Entity> AllEntities
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("EntityManager");
                }

                // Walks each root's tree breadth-first, so a root comes before its children and
                // its children before its grandchildren. The queue is created per root, so roots
                // are visited in dictionary order.
                foreach (var objectGraph in this.Entities.Values)
                {
                    // Entity Graph
                    var entities = new Queue<Entity>();
                    Entity current;
                    if (objectGraph is BaseDecorator)
                    {
                        current = (objectGraph as BaseDecorator).Entity;
                    }
                    else
                    {
                        current = objectGraph as Entity;
                    }

                    entities.Enqueue(current);
                    while (entities.Count > 0)
                    {
                        Entity item = entities.Dequeue();
                        foreach (Entity child in item.ChildEntities)
                        {
                            entities.Enqueue(child);
                        }

                        // Children are enqueued before the item is yielded. A caller that changes
                        // ChildEntities while enumerating has therefore already had the old child
                        // list read for this item.
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Gets an enumerable list with all child graph.
        /// </summary>
        public IEnumerable<Entity> EntityGraph
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("EntityManager");
                }

                // Yields only the roots, unwrapping decorators; children are not visited. This is
                // what the plain-name form of Find searches.
                foreach (var objectGraph in this.Entities.Values)
                {
                    if (objectGraph is BaseDecorator)
                    {
                        yield return (objectGraph as BaseDecorator).Entity;
                    }
                    else
                    {
                        yield return objectGraph as Entity;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityManager"/> class.
        /// </summary>
        /// <param name="scene">Scene reference.</param>
        public EntityManager(Scene scene)
        {
            if (scene == null)
            {
                throw new ArgumentNullException("scene");
            }

            // Only claims the scene's slot when it is empty. A second manager built for the same
            // scene keeps its own scene reference but is not the scene's registered manager.
            if (scene.EntityManager == null)
            {
                scene.EntityManager = this;
            }

            this.scene = scene;
            this.Entities = new Dictionary<string, object>();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="EntityManager" /> class.
        /// </summary>
        ~EntityManager()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Add an entity to the manager. If the entity is a child entity then it is adding to its parent (entty with no parent).
        /// </summary>
        /// <param name="entity">Entity to add.</param>
        public void Add(Entity entity)
        {
            this.Add(entity, true);
        }

        /// <summary>
        /// Add entity list.
        /// </summary>
        /// <param name="entityList">Entity list to add.</param>
        public void Add(List<Entity> entityList)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (entityList == null)
            {
                throw new ArgumentNullException("entityList");
            }

            // First, add all entities
            for (int i = 0; i < entityList.Count; i++)
            {
                Entity entity = entityList[i];
                // A duplicate or already-parented entity throws here, part-way through the list.
                // The entries added before it stay registered and are not initialized.
                this.Add(entity, false);
            }

            if (this.scene.IsInitialized)
            {
                // Second, initialize the entities.
                for (int i = 0; i < entityList.Count; i++)
                {
                    Entity entity = entityList[i];
                    entity.Initialize(true);
                }
            }
        }

        /// <summary>
        /// Add a decorator to the manager.
        /// </summary>
        /// <param name="decorator">Decorator to add.</param>
        public void Add(BaseDecorator decorator)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (decorator == null)
            {
                throw new ArgumentNullException("decorator");
            }

            if (decorator.Entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (decorator.Entity.Parent != null)
            {
                throw new InvalidOperationException(
                    string.Format("Entity \"{0}\" has already been assigned to another entity.", decorator.Name));
            }

            // The duplicate check uses the wrapped entity's name, but the insert below uses
            // decorator.Name. The two are expected to be the same key.
            if (this.Entities.ContainsKey(decorator.Entity.Name))
            {
                throw new InvalidOperationException(
                    string.Format("Entity \"{0}\" is already contained on the entity manager.", decorator.Name));
            }

            decorator.Entity.Scene = this.scene;
            this.Entities.Add(decorator.Name, decorator);
            // Both handlers are needed on the wrapped entity. CheckValidName stops a rename onto a
            // taken root key, and NameChanged moves the dictionary entry to the new key.
            decorator.Entity.CheckValidName += this.OnCheckValidName;
            decorator.Entity.NameChanged += this.OnNameChanged;

            if (this.scene.IsInitialized)
            {
                decorator.Entity.Initialize(true);
            }
        }

        /// <summary>
        /// Instantiate a .wpref file and add him to the manager.
        /// </summary>
        /// <param name="prefabPath">Prefab path.</param>
        /// <returns>An entity reference.</returns>
        public Entity Instantiate(string prefabPath)
        {
            // Fails before the extension check when the path is null, empty or not found in
            // storage. The message then includes the raw path.
            if (string.IsNullOrEmpty(prefabPath) || !WaveServices.Storage.ExistsContentFile(prefabPath))
            {
                throw new ArgumentException(string.Format("Prefab file path {0} is empty or doesn't exist", prefabPath));
            }

            string extension = Path.GetExtension(prefabPath);
            if (extension != ".wpref")
            {
                throw new ArgumentException("The file must be a prefab asset.");
            }

            Entity entity = null;
            // Returns null without loading anything when there is no scene or it has no assets.
            // The instantiated entity is not added to this manager; the caller must Add it.
            if (this.scene != null && this.scene.Assets != null)
            {
                PrefabModel prefab = WaveServices.Assets.Global.LoadModel<PrefabModel>(prefabPath, true);
                entity = prefab.Instantiate().Entity;
            }

            return entity;
        }

        /// <summary>
        /// Verified if the entity has been adding to this entity manager directly.
        /// </summary>
        /// <param name="entity">Entity to check.</param>
        /// <returns>True if the entity has been added. False in other case.</returns>
        public bool Contains(Entity entity)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // Matches by name only, so an entity that merely shares a name with a registered root
            // also returns true. Children of roots are never matched.
            return this.Entities.ContainsKey(entity.Name);
        }

        /// <summary>
        /// Verified if the decorator has been adding to this entity manager directly.
        /// </summary>
        /// <param name="decorator">Decorator to check.</param>
        /// <returns>True if the decorator has been added. False in other case.</returns>
        public bool Contains(BaseDecorator decorator)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (decorator == null)
            {
                throw new ArgumentNullException("decorator");
            }

            return this.Entities.ContainsKey(decorator.Name);
        }

        /// <summary>
        /// Search a entiy by name in the full entity graph. If you want to search it inside an entity add the tag entity in the path
        /// </summary>
        /// <example>
        /// In order to find an entity "GrandSon" of the one named "Son" that is attached to another one "MyEntity" you would call:
        /// var grandSon = this.EntityManager.Find("MyEntity/Son/GrandSon");
        /// </example>
        /// <param name="name">Entity to search in full graph.</param>
        /// <param name="sourceEntity">If it is not null, it will search in this entity childs</param>
        /// <returns>The entity if has been found. Null in other case.</returns>
        public Entity Find(string name, Entity sourceEntity = null)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (sourceEntity != null)
            {
                // With a source entity, the lookup is delegated to that entity and the root graph
                // is not searched.
                return sourceEntity.Find(name);
            }

            // A name without a separator is compared only against roots. A nested entity needs a
            // path such as "MyEntity/Son/GrandSon".
            if (name.IndexOf(Entity.PathSeparatorString) < 0)
            {
                return this.EntityGraph.Where(e => e.Name == name).FirstOrDefault();
            }

            return EntityPathHelper.EntityFromPath(name, sourceEntity, this);
        }

        /// <summary>
        /// Find first component of type Type
        /// </summary>
        /// <param name="isExactType">If it is true, it get an instance of T type. Otherwise, it is possible that you get an instance of a subclass if exists.</param>
        /// <typeparam name="T">Type of component</typeparam>
        /// <returns>Component instance</returns>
        public T FindFirstComponentOfType<T>(bool isExactType = true)
            where T : Component
        {
            return this.FindComponentsOfType<T>(isExactType).FirstOrDefault();
        }

        /// <summary>
        /// Find all components of Type.
        /// </summary>
        /// <param name="isExactType">If it is true, it get an instance of T type. Otherwise, it is possible that you get an instance of a subclass if exists.</param>
        /// <typeparam name="T">Type of component</typeparam>
        /// <returns>Enumerator with the instance of components</returns>
        public IEnumerable<T> FindComponentsOfType<T>(bool isExactType = true)
            where T : Component
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            // Lazy and breadth-first over every root's whole tree. Each enumeration walks the
            // graph again.
            return this.AllEntities.SelectMany(e => e.FindComponents<T>(isExactType));
        }

        /// <summary>
        /// Find a first component from an entity path.
        /// </summary>
        /// <param name="entityPath">Entity path to search.</param>
        /// <param name="isExactType">If it is true, it get an instance of T type. Otherwise, it is possible that you get an instance of a subclass if exists.</param>
        /// <typeparam name="T">Type of component</typeparam>
        /// <returns>Component instance</returns>
        public T FindComponentFromEntityPath<T>(string entityPath, bool isExactType = true)
            where T : Component
        {
            T component = default(T);

            if (!string.IsNullOrEmpty(entityPath))
            {
                Entity entity = this.Find(entityPath, null);
                if (entity != null)
                {
                    component = entity.FindComponent<T>(isExactType);
                }
            }

            return component;
        }

        /// <summary>
        /// Find all components from an entity path.
        /// </summary>
        /// <param name="entityPath">Entity path to search.</param>
        /// <param name="isExactType">If it is true, it get an instance of T type. Otherwise, it is possible that you get an instance of a subclass if exists.</param>
        /// <typeparam name="T">Type of component</typeparam>
        /// <returns>Enumerator with the instance of components</returns>
        public IEnumerable<T> FindComponentsFromEntityPath<T>(string entityPath, bool isExactType = true)
            where T : Component
        {
            IEnumerable<T> componentList = null;

            if (!string.IsNullOrEmpty(entityPath))
            {
                Entity entity = this.Find(entityPath, null);
                if (entity != null)
                {
                    componentList = entity.FindComponents<T>(isExactType);
                }
            }

            // Returns null, not an empty sequence, when the path is empty or nothing is found.
            // Callers must check before enumerating.
            return componentList;
        }

        /// <summary>
        /// Search a entiy by name in the root graph. If you want to search in an entity child, use the method find
        /// </summary>
        /// <typeparam name="T">Type of the entity.</typeparam>
        /// <param name="name">Entity name to search in root graph.</param>
        /// <returns>The entity if it has been found. Null in other case.</returns>
        public T Find<T>(string name)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            object entity;
            // Looks up only the root-key dictionary. It returns the stored object itself, so
            // Find<BaseDecorator> can return the decorator and Find<Entity> gives default for a
            // decorated root.
            this.Entities.TryGetValue(name, out entity);

            if (entity is T)
            {
                return (T)entity;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Searches an entity by tag on the entity graph and the child graph. Is you want to find only on the root or on an child, use the method FindAllByTag.
        /// </summary>
        /// <param name="tag">Tag to search</param>
        /// <returns>An enumerator with all entities found</returns>
        public IEnumerable<object> FindAllByTag(string tag)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (string.IsNullOrEmpty(tag))
            {
                // For a decorated root, the decorator's Tag is tested and the decorator is
                // yielded, not the entity. Descendants are tested by their own Tag and yielded as
                // entities.
                throw new ArgumentNullException("name");
            }

            // One queue is shared across roots. It is always drained before the next root, so
            // results stay grouped by root.
            Queue<Entity> todo = new Queue<Entity>();

            foreach (var elem in this.Entities.Values)
            {
                Entity entityElement;
                if (elem is BaseDecorator)
                {
                    if ((elem as BaseDecorator).Tag == tag)
                    {
                        yield return elem;
                    }

                    entityElement = (elem as BaseDecorator).Entity;
                }
                else
                {
                    if ((elem as Entity).Tag == tag)
                    {
                        yield return elem;
                    }

                    entityElement = elem as Entity;
                }

                foreach (Entity child in entityElement.ChildEntities)
                {
                    todo.Enqueue(child);
                }

                while (todo.Count > 0)
                {
                    Entity item = todo.Dequeue();
                    foreach (Entity child in item.ChildEntities)
                    {
                        todo.Enqueue(child);
                    }

                    if (item.Tag == tag)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Remove a entity from the manager
        /// </summary>
        /// <param name="entityPath">Entity path to find the name</param>
        /// <returns>True if the entity removal is successfull. False in other case.</returns>
        public bool Remove(string entityPath)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (string.IsNullOrEmpty(entityPath))
            {
                throw new ArgumentNullException("name");
            }

            // Path lookup walks ChildEntities segment by segment from a root key. It differs from
            // Find, which uses EntityPathHelper for paths.
            Entity entity = this.FindByNamePath(entityPath);

            if (entity == null)
            {
                return false;
            }

            return this.Remove(entity);
        }

        /// <summary>
        /// Remove a entity from the manager.
        /// </summary>
        /// <param name="entity">Entity to remove.</param>
        /// <returns>True if the removal is successful. False in other case.</returns>
        public bool Remove(Entity entity)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            bool result;

            // A root is disposed and unhooked before its key is removed. It is disposed even when
            // it was not registered here, and the method then returns false.
            if (entity.Parent == null)
            {
                entity.Dispose();

                entity.CheckValidName -= this.OnCheckValidName;
                entity.NameChanged -= this.OnNameChanged;

                result = this.Entities.Remove(entity.Name);
            }
            else
            {
                // A child is removed through its parent by name. The parent is responsible for
                // disposing it, and the manager's dictionary is not touched.
                result = entity.Parent.RemoveChild(entity.Name) != null;
            }

            return result;
        }

        /// <summary>
        /// Remove a decorator from the manager.
        /// </summary>
        /// <param name="decorator">Decortor to remove.</param>
        /// <returns>True if the removal is successful. False in other case.</returns>
        public bool Remove(BaseDecorator decorator)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (decorator == null)
            {
                throw new ArgumentNullException("decorator");
            }

            // Only root-level decorators can be removed here. One whose entity has a parent
            // returns false rather than throwing.
            if (decorator.Entity == null || decorator.Entity.Parent != null)
            {
                return false;
            }

            bool result = this.Entities.Remove(decorator.Name);

            if (result)
            {
                // Disposed only once the key was actually present, so a decorator that was never
                // added is left intact.
                decorator.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Detach an entity without delete it from from the manager
        /// </summary>
        /// <param name="entityPath">Entity path to find the name</param>
        /// <returns>True if the entity detach is successfull. False in other case.</returns>
        public Entity Detach(string entityPath)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (string.IsNullOrEmpty(entityPath))
            {
                throw new ArgumentNullException("name");
            }

            Entity entity = this.FindByNamePath(entityPath);

            if (entity != null && this.Detach(entity))
            {
                return entity;
            }

            return null;
        }

        /// <summary>
        /// Detach an entity without delete it from from the manager
        /// </summary>
        /// <param name="entity">Entity to remove.</param>
        /// <returns>True if the entity detach is successfull. False in other case.</returns>
        public bool Detach(Entity entity)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            bool result;

            // Unlike Remove, nothing is disposed. Components are detached so the entity can be
            // re-added elsewhere later.
            if (entity.Parent == null)
            {
                result = this.Entities.Remove(entity.Name);

                entity.CheckValidName -= this.OnCheckValidName;
                entity.NameChanged -= this.OnNameChanged;

                entity.DetachComponents();
            }
            else
            {
                result = entity.Parent.DetachChild(entity) != null;
            }

            return result;
        }

        /// <summary>
        /// Add an entity to the manager. If the entity is a child entity then it is adding to its parent (entty with no parent).
        /// </summary>
        /// <param name="entity">Entity to add.</param>
        /// <param name="initializeEntity">Indicate if the entity needs to be initialzed.</param>
        public void Add(Entity entity, bool initializeEntity)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (entity.Parent != null)
            {
                throw new InvalidOperationException(
                    string.Format("Entity \"{0}\" has already been assigned to another entity.", entity.Name));
            }

            // Root names must be unique because they are dictionary keys. Renames are kept unique
            // by OnCheckValidName.
            if (this.Entities.ContainsKey(entity.Name))
            {
                throw new InvalidOperationException(
                    string.Format("Entity \"{0}\" is already contained on the entity manager.", entity.Name));
            }

            entity.Scene = this.scene;
            this.Entities.Add(entity.Name, entity);

            // Events must be wired after add entity into the manager
            entity.CheckValidName += this.OnCheckValidName;
            entity.NameChanged += this.OnNameChanged;

            // With initializeEntity false the caller must initialize later, as the list overload
            // does. Before the scene is initialized, the scene is expected to do it.
            if (this.scene.IsInitialized && initializeEntity)
            {
                entity.Initialize(true);
            }
        }

        /// <summary>
        /// Free all used managed resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Add a new component
        /// </summary>
        /// <param name="component">Behavior to add.</param>
        internal void AddComponent(Component component)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            // Every component is offered to the render manager first, whatever its kind. Behaviors
            // then go to the physics or behavior manager by family, and other Drawables to the
            // render manager.
            this.scene.RenderManager.AddIsRenderComponent(component);

            Behavior behavior = component as Behavior;
            if (behavior != null)
            {
                FamilyType behaviorType = behavior.Family;
                switch (behaviorType)
                {
                    case FamilyType.PhysicsBehavior:
                        this.scene.PhysicsManager.AddBehavior(behavior);
                        break;
                    default:
                        this.scene.BehaviorManager.AddBehavior(behavior);
                        break;
                }
            }
            else
            {
                Drawable drawable = component as Drawable;
                if (drawable != null)
                {
                    this.scene.RenderManager.AddDrawable(drawable);
                }
            }
        }

        /// <summary>
        /// Remove a component.
        /// </summary>
        /// <param name="component">Component to remove.</param>
        internal void RemoveComponent(Component component)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("EntityManager");
            }

            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            this.scene.RenderManager.RemoveIsRenderComponent(component);

            Behavior behavior = component as Behavior;
            if (behavior != null)
            {
                FamilyType behaviorType = behavior.Family;
                switch (behaviorType)
                {
                    case FamilyType.PhysicsBehavior:
                        this.scene.PhysicsManager.RemoveBehavior(behavior);
                        break;
                    default:
                        this.scene.BehaviorManager.RemoveBehavior(behavior);
                        break;
                }
            }
            else
            {
                Drawable drawable = component as Drawable;
                if (drawable != null)
                {
                    this.scene.RenderManager.RemoveDrawable(drawable);
                }
            }

            // The removal event fires only after the component has been taken out of every
            // manager.
            component.FireOnComponentRemoved();
        }

        private Entity FindByNamePath(string namePath)
        {
            Entity entity = null;

            // Find entity path
            string[] path = namePath.Split(Entity.PathSeparatorChar);

            // Find entity.
            for (int i = 0; i < path.Length; i++)
            {
                // The first segment must be a root key. A missing key breaks out with a null
                // entity. A missing later segment also yields null, because entity is reassigned
                // before the break.
                if (entity == null)
                {
                    object reference;
                    this.Entities.TryGetValue(path[i], out reference);
                    if (reference == null)
                    {
                        break;
                    }

                    if (reference is BaseDecorator)
                    {
                        entity = (reference as BaseDecorator).Entity;
                    }
                    else
                    {
                        entity = reference as Entity;
                    }
                }
                else
                {
                    entity = entity.Find(path[i]);
                    if (entity == null)
                    {
                        break;
                    }
                }
            }

            return entity;
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
        }

        /// <summary>
        /// Rekeys the root entry. It assumes the old name is present; otherwise the indexer throws
        /// KeyNotFoundException. The check handler is meant to have rejected new names that are
        /// already taken.
        /// </summary>
        private void OnNameChanged(object sender, NameEventArgs e)
        {
            // Change key
            object entity = this.Entities[e.OldName];
            this.Entities.Remove(e.OldName);

            if (entity is BaseDecorator)
            {
                this.Entities.Add(e.NewName, entity as BaseDecorator);
            }
            else
            {
                // Re-adds the sender rather than the stored value for plain entities, so the
                // sender must be that same root entity.
                this.Entities.Add(e.NewName, sender as Entity);
            }
        }

        private void OnCheckValidName(object sender, ValidNameEventArgs e)
        {
            if (this.Entities.ContainsKey(e.NewName))
            {
                e.Valid = false;
            }
        }

        /// <summary>
        /// Free all used managed resources.
        /// </summary>
        /// <param name="disposing">Indicates if it is disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Runs on every call, including the finalizer path and repeat disposes.
            this.AnchorList.Clear();

            if (!this.disposed)
            {
                if (disposing)
                {
                    // Only managed resources are released, and only when called from Dispose().
                    // The finalizer leaves the entities alone, since they may already have been
                    // collected.
                    foreach (var dispose in this.Entities)
                    {
                        if (dispose.Value is IDisposable)
                        {
                            (dispose.Value as IDisposable).Dispose();
                        }
                    }

                    this.Entities.Clear();
                }

                this.disposed = true;
            }
        }
    }
}
