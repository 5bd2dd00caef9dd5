/*
 * Wraps an engine entity model as an editor view model, mirroring its components as ComponentVM
 * objects and its serializable children as nested EntityVM objects, which the constructor builds
 * recursively. Structural edits (adding, detaching, removing and reordering children and
 * components) update both the model and these mirror lists. They keep each child's
 * SerializationOrder as a consecutive sequence, which is used to sort the children list.
 * RefreshFromModel rebuilds the mirror after the model changes, matching existing child view
 * models by name. Prefab instances get a property dictionary whose change handler either recreates
 * the entity or turns the instance into a plain entity model, and removal cascades through
 * children, components and prefab properties via OnRemoved.
 */
namespace WaveEditor.Core.ViewModels {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Models.Entities;
    using WaveEngine.Components.Graphics2D;
    using WaveEngine.Components.Particles;
    using WaveEngine.Components.UI;
    using WaveEngine.Framework.Sound;
    using WaveEngine.Framework.Physics3D;
    using WaveEngine.Framework.Helpers;
    using System.Reflection;
    using WaveEditor.Core.Messages;
    using WaveEditor.Core.Messages.Entities;

    public class EntityVM : DependencyEntityVM, INamedItem, IPropertyContainer {
        /// <summary>
        /// Category worked out from the entity's components by GetEntityType; UI is the fallback
        /// when no other category matches.
        /// </summary>
        public enum EntityTypes {
            Camera,
            PointLight,
            DirectionalLight,
            SpotLight,
            Model,
            UI,
            Sprite,
            Sound,
            ParticleSystem,
            Trigger
        }

        /// <summary>
        /// Mirror of the model's components, built in the order the model lists them; each entry's
        /// Owner points back to this view model.
        /// </summary>
        private List<ComponentVM> componentsVM;
        /// <summary>
        /// Mirror of the child models; ReorderChild keeps it sorted by SerializationOrder.
        /// </summary>
        private List<EntityVM> childrenVM;
        /// <summary>
        /// Set directly by the constructor, AddChild, DetachChild and RefreshChildren; going
        /// through the Parent property with null would also tear this view model down.
        /// </summary>
        private EntityVM parent;
        private SceneVM scene;

        #region Properties

        public SceneVM Scene {
            get {
                return this.scene;
            }

            // Pushes the scene reference down the whole subtree, so a branch moved under a new
            // parent shares that parent's scene.
            set {
                this.scene = value;
                foreach (EntityVM child in this.childrenVM) {
                    child.Scene = value;
                }
            }
        }

        /// <summary>
        /// Follows parent links recursively; an entity with no parent is its own root.
        /// </summary>
        public EntityVM RootParent {
            get {
                if (this.parent != null) {
                    return this.parent.RootParent;
                }

                return this;
            }
        }

        public string Name {
            get {
                return this.model.Name;
            }

            set {
                this.model.Name = value;
                // Re-runs the property refresh on this entity and its direct children so that
                // views showing the name pick up the change.
                this.Refresh();
            }
        }

        public bool IsVisible {
            get {
                return this.model.IsVisible;
            }

            set {
                this.model.IsVisible = value;
            }
        }

        public bool IsActive {
            get {
                return this.model.IsActive;
            }

            set {
                this.model.IsActive = value;
            }
        }

        public bool IsStatic {
            get {
                return this.model.IsStatic;
            }

            set {
                this.model.IsStatic = value;
            }
        }

        public string Tag {
            get {
                return this.model.Tag;
            }

            set {
                this.model.Tag = value;
            }
        }

        public bool IsPrefabInstance {
            get {
                return this.model is PrefabInstanceModel;
            }
        }

        public string EntityPath {
            get {
                return this.model.EntityPath;
            }
        }

        public bool IsDisposed {
            get {
                return this.model.IsDisposed;
            }
        }

        public List<ComponentVM> ComponentsVM {
            get {
                return this.componentsVM;
            }
        }

        public List<EntityVM> ChildrenVM {
            get {
                return this.childrenVM;
            }
        }

        public EntityTypes EntityType {
            get {
                return GetEntityType(this.model.Entity);
            }
        }

        public EntityVM Parent {
            get {
                return this.parent;
            }

            // Assigning null detaches the engine entity from its parent (skipped when it is
            // missing or disposed) and then calls OnRemoved, which tears down the whole subtree. A
            // non-null value is only stored and does not touch the model.
            set {
                this.parent = value;
                if (value == null) {
                    if (this.model.Entity != null && !this.model.Entity.IsDisposed) {
                        this.model.Entity.Parent = null;
                    }

                    this.OnRemoved();
                }
            }
        }

        public int SerializationOrder {
            get {
                return this.model.SerializationOrder;
            }

            set {
                this.model.SerializationOrder = value;
            }
        }

        public Dictionary<string, PropertyVM> Properties { get; private set; }

        /// <summary>
        /// The property container's target is the wrapped model; the setter ignores any assigned
        /// value.
        /// </summary>
        public object Instance {
            get {
                return this.model;
            }

            set {
            }
        }

        public override BaseEntityModel Model {
            get {
                return base.Model;
            }
            set {
                base.Model = value;
                // Replacing the model rebuilds the component and child view models so that the
                // mirror matches the new model.
                this.RefreshFromModel();
            }
        }


        /// <summary>
        /// True if this entity or any direct child is a prefab instance; grandchildren are not
        /// inspected.
        /// </summary>
        public bool ContainPrefabs {
            get {
                if (this.IsPrefabInstance) {
                    return true;
                }

                return this.childrenVM.Any(c => c.IsPrefabInstance);
            }
        }

        #endregion Properties

        #region Initialize

        /// <summary>
        /// Throws on a null model. With addChildren true, a child view model is built recursively
        /// for every serializable child model. With false, the model's children are detached
        /// instead, leaving a childless entity. Component view models are created here without
        /// initializing their properties; InitializeProperties does that later.
        /// </summary>
        public EntityVM(BaseEntityModel baseEntityModel, SceneVM scene, bool addChildren = true) : base(baseEntityModel) {
            if (baseEntityModel == null) {
                throw new ArgumentNullException("baseEntityModel");
            }

            this.scene = scene;
            if (this.IsPrefabInstance) {
                // Prefab instances expose only the PrefabPath and PrefabElem properties; the first
                // dictionary value is then treated as the prefab path property.
                this.Properties = PropertyVM.CreatePropertyDictionary(this, "PrefabPath", "PrefabElem");

                var prefabPathProperty = this.Properties.Values.First();

                // Remove the event if it had already been attached to avoid duplicated notification
                prefabPathProperty.ValueChanged -= this.OnPrefabChanged;
                prefabPathProperty.ValueChanged += this.OnPrefabChanged;
            }

            this.childrenVM = new List<EntityVM>();

            if (addChildren) {
                foreach (BaseEntityModel child in this.model.Children) {
                    if (child.IsSerializable) {
                        EntityVM childVM = new EntityVM(child, scene, true);
                        this.childrenVM.Add(childVM);
                        // The parent field is set directly rather than through Parent, whose
                        // setter has removal side effects only for null but is kept out of
                        // construction.
                        childVM.parent = this;
                    }
                }
            } else {
                // Children are copied to a separate list first, because detaching them while
                // enumerating model.Children could change the collection being iterated.
                List<BaseEntityModel> children = new List<BaseEntityModel>();
                foreach (BaseEntityModel child in this.model.Children) {
                    children.Add(child);
                }

                // We remove the children from the model so it doesn't get serialized
                foreach (BaseEntityModel child in children) {
                    this.model.DetachChild(child.Name);
                }
            }

            this.componentsVM = new List<ComponentVM>();
            foreach (Component component in this.model.Components) {
                ComponentVM cvm = new ComponentVM(component);
                this.componentsVM.Add(cvm);
                cvm.Owner = this;
            }
        }

        /// <summary>
        /// Moves the entity to the origin, preferring a Transform3D; a Transform2D is used only
        /// when no 3D transform exists, and an entity with neither is left unchanged.
        /// </summary>
        public void Center() {
            Transform3D model3D = this.model.Components.Where(c => c is Transform3D).FirstOrDefault() as Transform3D;
            if (model3D != null) {
                model3D.Position = WaveEngine.Common.Math.Vector3.Zero;
            } else {
                Transform2D model2D = this.model.Components.Where(c => c is Transform2D).FirstOrDefault() as Transform2D;
                if (model2D != null) {
                    model2D.Position = WaveEngine.Common.Math.Vector2.Zero;
                }
            }
        }

        /// <summary>
        /// Initializes property view models for every component, then recursively for every child
        /// subtree.
        /// </summary>
        public void InitializeProperties() {
            foreach (ComponentVM cvm in this.componentsVM) {
                cvm.InitializeProperties();
            }

            foreach (EntityVM evm in this.childrenVM) {
                evm.InitializeProperties();
            }
        }

        #endregion Initialize

        #region Refresh

        /// <summary>
        /// Refreshes the model itself first so that RefreshFromModel reads its updated components
        /// and children.
        /// </summary>
        public void RefreshModelAndView() {
            this.model.Refresh();
            this.RefreshFromModel();
        }

        public void RefreshFromModel() {
            this.RefreshComponents();
            this.RefreshChildren();
        }
        
        /// <summary>
        /// Discards all component view models and recreates them from the model. Since the model
        /// already holds each component, AddComponent only links it without adding it again, so its
        /// properties are initialized here beforehand.
        /// </summary>
        private void RefreshComponents() {
            this.componentsVM.Clear();
            foreach (Component component in this.model.Components) {
                ComponentVM cvm = new ComponentVM(component);
                cvm.InitializeProperties();
                this.AddComponent(cvm);
            }
        }
        
        /// <summary>
        /// Reconciles children by name. An existing view model whose name still appears gets the
        /// new child model, which rebuilds its own subtree. Unknown names get new, initialized view
        /// models, and leftovers are removed with RemoveChild. SerializationOrder is reassigned in
        /// model order, e.g. model children A, B, C get 0, 1, 2 whatever their previous values
        /// were.
        /// </summary>
        private void RefreshChildren() {
            var childrenToRemove = new List<EntityVM>();
            var childrenToAdd = new List<EntityVM>();

            // Every current child starts out marked for removal; each one matched below is taken
            // off this list.
            foreach (var child in this.childrenVM) {
                childrenToRemove.Add(child);
            }

            int currentIndex = 0;
            foreach (var childModel in this.model.Children) {
                EntityVM childVM = this.FindChild(childModel.Name);

                if (childVM != null) {
                    childVM.Model = childModel;
                    childrenToRemove.Remove(childVM);
                } else {
                    childVM = new EntityVM(childModel, this.scene);
                    childVM.InitializeProperties();
                    childrenToAdd.Add(childVM);
                    childVM.parent = this;
                }

                childVM.SerializationOrder = currentIndex++;
            }

            foreach (EntityVM childVM in childrenToRemove) {
                this.RemoveChild(childVM);
            }

            foreach (EntityVM childVM in childrenToAdd) {
                this.childrenVM.Add(childVM);
            }
        }

        /// <summary>
        /// Refreshes the property views of this entity and of its direct children only, not of
        /// deeper descendants.
        /// </summary>
        private void Refresh() {
            this.RefreshProperties();
            foreach (EntityVM evm in this.childrenVM) {
                evm.RefreshProperties();
            }
        }

        private void Clear() {
            this.childrenVM.Clear();
            this.componentsVM.Clear();
        }

        #endregion Refresh

        #region Conversions

        /// <summary>
        /// Reacts to prefab property changes. A string value is taken as a new prefab path: the
        /// entity is recreated and detached if that yields no entity, otherwise its component view
        /// models are rebuilt. Any other value converts this instance into a plain entity model,
        /// without converting its children.
        /// </summary>
        private void OnPrefabChanged(object sender, PropertyVM property) {
            if (!this.IsPrefabInstance) {
                return;
            }

            // If we modified the PrefabPath then we need to update the underlying model
            if (property.Value is string) {
                this.model.RecreateEntity();
                if (this.model.Entity == null) {
                    this.Detach();
                    return;
                }

                this.RefreshComponents();
            } else {
                this.ConvertToEntityModel(false);
            }
        }

        /// <summary>
        /// Replaces a prefab instance with a plain EntityModel wrapping the same engine entity.
        /// Prefab property handlers are unbound and this view model is detached. A new view model,
        /// built without children, is added under the parent found by path, or at scene level.
        /// Returns null for a non-prefab entity or when there is no scene; with recursive set, each
        /// child is converted as well. Finally the scene link is cleared and OnRemoved tears this
        /// view model down.
        /// </summary>
        public EntityVM ConvertToEntityModel(bool recursive = true) {
            if (!this.IsPrefabInstance) {
                return null;
            }

            // Scene, parent and entity are captured before Detach, because detaching clears the
            // parent link.
            var curScene = this.scene;
            var curParent = this.parent;
            var curEntity = this.model.Entity;

            foreach (var p in this.Properties.Values) {
                // Unbind events etc
                p.OnRemoved();
            }

            this.Properties.Clear();

            this.Detach();

            EntityVM evm = null;
            if (curScene != null) {
                evm = new EntityVM(new EntityModel(curEntity), curScene, false);
                evm.InitializeProperties();
                if (curParent != null) {
                    var parentVM = this.scene.FindEntity(curParent.EntityPath);
                    if (parentVM != null) {
                        parentVM.AddChild(evm, -1);
                    }
                } else {
                    curScene.AddEntity(evm, -1, -1);
                }

                // Convert children
                if (recursive) {
                    // ToArray takes a snapshot because converting a child detaches it from this
                    // list while the loop is running.
                    foreach (var child in this.childrenVM.ToArray()) {
                        child.ConvertToEntityModel();
                    }
                }
            }

            this.scene = null;

            this.OnRemoved();

            return evm;
        }

        /// <summary>
        /// For a prefab instance, a serialize-then-deserialize round trip produces a separate
        /// entity, which is wrapped in a new EntityModel. For other entities the model is returned
        /// as it is, or null if it isn't an EntityModel.
        /// </summary>
        public EntityModel GetEntityModel() {
            EntityModel model;
            if (this.IsPrefabInstance) {
                string entitySerialized = WaveEditorServices.SerializationService.SerializeEntity(this.model);
                var tmpEntityModel = WaveEditorServices.SerializationService.DeserializeEntity(entitySerialized);
                model = new EntityModel(tmpEntityModel.Entity);
            } else {
                model = this.model as EntityModel;
            }

            return model;
        }

        #endregion Conversions

        #region Children management

        /// <summary>
        /// Removes this view model from its parent, or from the scene if it has no parent; does
        /// nothing when it has neither.
        /// </summary>
        private void Detach() {
            if (this.Parent != null) {
                this.Parent.DetachChild(this);
            } else if (this.Scene != null) {
                this.Scene.RemoveEntity(this);
            }
        }

        /// <summary>
        /// Throws ArgumentException for a name the engine rejects; otherwise returns the first
        /// direct child with exactly that name, or null.
        /// </summary>
        public EntityVM FindChild(string name) {
            if (!Entity.IsValidName(name)) {
                throw new ArgumentException(string.Format("'{0}' is an invalid entity name", name), "name");
            }

            return this.childrenVM.Where(e => e.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// Resolves a path relative to this entity. An empty first segment (the path starts with
        /// the separator) or a leading self or parent marker starts from this entity. Any other
        /// first segment is a scene-level name, looked up in the scene or, without a scene, through
        /// FindOrphanEntity. Later segments step to the parent or into a named child, and any
        /// missing step returns null, e.g. parent marker then "A" reaches the parent's child A.
        /// </summary>
        public EntityVM FindEntity(string entityPath) {
            string[] subentities = entityPath.Split(Entity.PathSeparatorChar);
            EntityVM referenceEntity = this;
            string firstSubentity = subentities.Length > 0 ? subentities[0] : null;
            if (firstSubentity == string.Empty) {
                subentities[0] = Entity.PathSelf;
            } else if (firstSubentity != Entity.PathParent && firstSubentity != Entity.PathSelf) {
                // Null marks that the first name has to be resolved from the scene rather than
                // from this entity.
                referenceEntity = null;
            }

            for (int i = 0; i < subentities.Length; i++) {
                string subentity = subentities[i];

                if (subentity == Entity.PathSelf) {
                    // Nothing
                    if (referenceEntity == null) {
                        return null;
                    }
                } else if (subentity == Entity.PathParent) {
                    if (referenceEntity == null) {
                        return null;
                    }

                    referenceEntity = referenceEntity.Parent;
                } else if (referenceEntity == null) {
                    if (!string.IsNullOrEmpty(subentity)) {
                        if (this.scene != null) {
                            referenceEntity = this.scene.FindEntity(subentity);
                        } else {
                            // Without a scene, the whole original path is passed on and the loop
                            // ends here.
                            return FindOrphanEntity(entityPath);
                        }
                    } else {
                        return null;
                    }
                } else {
                    var child = referenceEntity.FindChild(subentity);
                    if (child != null) {
                        referenceEntity = child;
                    } else {
                        return null;
                    }
                }
            }

            return referenceEntity;
        }

        /// <summary>
        /// Moves the child here from any previous parent, adds its model to this model and appends
        /// it to the mirror list. A non-negative index then reorders it into that slot. The child
        /// inherits this scene and gets its properties initialized, and an AddedEntityMessage is
        /// sent; a null child is ignored.
        /// </summary>
        public void AddChild(EntityVM child, int index = -1) {
            if (child == null) {
                return;
            }

            if (child.parent != null) {
                child.parent.DetachChild(child);
            }

            this.model.AddChild(child.model, 0);
            this.childrenVM.Add(child);
            if (index >= 0) {
                this.ReorderChild(child, index, -1);
            }

            child.parent = this;
            child.Scene = this.scene;
            child.InitializeProperties();
            WaveEditorServices.MessengerService.Send(new AddedEntityMessage(child));
        }

        /// <summary>
        /// Detaches without tearing down: the model child is removed by name and the view model
        /// unlinked, but OnRemoved is not called, so the child can be added elsewhere. Later
        /// siblings move down by one to close the gap, e.g. removing order 1 from 0, 1, 2 leaves 0,
        /// 1.
        /// </summary>
        public void DetachChild(EntityVM child) {
            this.model.DetachChild(child.model.Name);
            this.childrenVM.Remove(child);
            child.parent = null;
            foreach (EntityVM childVM in this.childrenVM) {
                if (childVM.Name != child.Name && childVM.SerializationOrder > child.SerializationOrder) {
                    childVM.SerializationOrder--;
                }
            }
        }

        /// <summary>
        /// Like DetachChild, but the child and its subtree are torn down through OnRemoved before
        /// the model child is detached.
        /// </summary>
        public void RemoveChild(EntityVM child) {
            this.childrenVM.Remove(child);
            child.OnRemoved();
            this.model.DetachChild(child.Name);
            foreach (EntityVM childVM in this.childrenVM) {
                if (childVM.Name != child.Name && childVM.SerializationOrder > child.SerializationOrder) {
                    childVM.SerializationOrder--;
                }
            }
        }

        /// <summary>
        /// Moves childVM to index and shifts siblings to make room, then re-sorts childrenVM. A
        /// lastIndex of -1 means the child is newly added: it takes index and every sibling at or
        /// after that slot moves up. For a move further down the list, the target is reduced by one
        /// because the old slot disappears. E.g. A0, B1, C2, D3 with A moved from lastIndex 0 to
        /// index 3: adjusted is 2, B and C drop to 0 and 1, giving B0, C1, A2, D3.
        /// </summary>
        public void ReorderChild(EntityVM childVM, int index, int lastIndex) {
            // Identical non-negative start and target means there is nothing to move.
            if (index >= 0 && lastIndex >= 0 && index == lastIndex) {
                return;
            }

            var adjustedIndex = (lastIndex >= 0 && index > lastIndex) ? index - 1 : index;

            childVM.SerializationOrder = adjustedIndex;

            if (lastIndex == -1 || lastIndex > adjustedIndex) {
                foreach (var child in this.ChildrenVM) {
                    if (child.Name != childVM.Name && child.SerializationOrder >= adjustedIndex) {
                        child.SerializationOrder++;
                    }
                }
            } else {
                foreach (var child in this.ChildrenVM) {
                    if (child.Name != childVM.Name && child.SerializationOrder >= lastIndex && child.SerializationOrder <= adjustedIndex) {
                        child.SerializationOrder--;
                    }
                }
            }

            this.childrenVM.Sort((x, y) => x.SerializationOrder.CompareTo(y.SerializationOrder));
        }

        #endregion Children management

        #region Entity Type

        /// <summary>
        /// Checks components in a fixed priority order and returns the first match, so an entity
        /// with both a camera and a light counts as a Camera. Sprites, billboards and atlases all
        /// map to Sprite, and either particle system maps to ParticleSystem.
        /// </summary>
        public static EntityTypes GetEntityType(Entity entity) {
            if (entity.FindComponent<Camera>(false) != null) {
                return EntityTypes.Camera;
            }

            if (entity.FindComponent<PointLightProperties>(true) != null) {
                return EntityTypes.PointLight;
            }

            if (entity.FindComponent<DirectionalLightProperties>(true) != null) {
                return EntityTypes.DirectionalLight;
            }

            if (entity.FindComponent<SpotLightProperties>(true) != null) {
                return EntityTypes.SpotLight;
            }

            var billboard = entity.FindComponent<Billboard>(true);
            var sprite = entity.FindComponent<Sprite>(true);
            var spriteAtlas = entity.FindComponent<SpriteAtlas>(true);
            if ((billboard != null) || (sprite != null) || (spriteAtlas != null)) {
                return EntityTypes.Sprite;
            }

            if (entity.FindComponent<SoundEmitter3D>(true) != null) {
                return EntityTypes.Sound;
            }

            if (entity.FindComponent<TriggerVolume3D>(true) != null) {
                return EntityTypes.Trigger;
            }

            if (entity.FindComponent<BaseModel>(false) != null) {
                return EntityTypes.Model;
            }

            var particleSystem3D = entity.FindComponent<ParticleSystem3D>(true);
            var particleSystem2D = entity.FindComponent<ParticleSystem2D>(true);
            if ((particleSystem3D != null) || (particleSystem2D != null)) {
                return EntityTypes.ParticleSystem;
            }

            // Default type, including widgets and other types of projections
            return EntityTypes.UI;
        }

        #endregion Entity Type

        #region Removal

        /// <summary>
        /// Tears down this view model and its whole subtree: prefab property bindings first, then
        /// each child recursively, then each component, and finally Delete on this view model.
        /// </summary>
        private void OnRemoved() {
            if (this.IsPrefabInstance) {
                foreach (var p in this.Properties.Values) {
                    p.OnRemoved();
                }
            }

            foreach (EntityVM child in this.childrenVM) {
                child.OnRemoved();
            }

            foreach (ComponentVM cvm in this.componentsVM) {
                cvm.OnRemoved();
            }

            this.Delete();
        }

        #endregion Removal

        #region Components management

        /// <summary>
        /// With isExactType, matches the component type exactly; otherwise returns the first
        /// component whose type is assignable to the given type.
        /// </summary>
        public ComponentVM FindComponent(Type componentType, bool isExactType) {
            return isExactType ? this.componentsVM.Where(c => c.Type == componentType).FirstOrDefault()
                : this.componentsVM.Where(c => componentType.IsAssignableFrom(c.Type)).FirstOrDefault();
        }

        /// <summary>
        /// The component stars its life cycle
        /// </summary>
        /// <param name="componentVM">Component instance</param>
        public void AddComponent(ComponentVM componentVM) {
            // A type marked with AllowMultipleInstances (inherited attributes included) may appear
            // more than once; adding any other type that is already present throws
            // ArgumentException.
            var attributes = componentVM.Type.GetTypeInfo().GetCustomAttributes(typeof(AllowMultipleInstances), true);

            if (attributes.Count() == 0 && this.FindComponent(componentVM.Type, true) != null) {
                throw new ArgumentException("Entity already has a component of type " + componentVM.Type);
            }

            this.ComponentsVM.Add(componentVM);
            componentVM.Owner = this;

            // The model changes only when it doesn't already hold this component; in
            // RefreshComponents it always does, so the caller initializes properties there itself.
            if (!this.model.Components.Contains(componentVM.Model)) {
                this.model.AddComponent(componentVM.Model);
                this.RefreshDependencies();

                // Initialize at last to avoid loosing properties like Surface which may overwriting default values
                componentVM.InitializeProperties();
            }
        }

        public void RefreshDependencies() {
            this.model.Entity.RefreshDependencies();
        }

        public List<ComponentVM> FindComponents(Type type) {
            return this.ComponentsVM.Where(c => c.Type == type).ToList();
        }

        /// <summary>
        /// Appends an EntityPointer for each non-null Entity-valued property of every component in
        /// this subtree, recording the component's index in its entity's list and the target's path
        /// relative to the owner entity.
        /// </summary>
        public void GetEntityPointers(List<EntityPointer> pointers) {
            for (int i = 0; i < this.ComponentsVM.Count; i++) {
                var component = this.ComponentsVM[i];
                this.GetPointersFromComponent(pointers, i, component);
            }

            foreach (EntityVM child in this.ChildrenVM) {
                child.GetEntityPointers(pointers);
            }
        }

        /// <summary>
        /// Only PropertyEntityVM properties whose type is exactly Entity and whose value is
        /// non-null produce a pointer.
        /// </summary>
        private void GetPointersFromComponent(List<EntityPointer> pointers, int componentIndex, ComponentVM component) {
            if (component != null && component.Properties != null && component.Properties.Values != null) {
                foreach (PropertyVM property in component.Properties.Values) {
                    if (property is PropertyEntityVM && property.Type == typeof(Entity)) {
                        Entity entity = property.Value as Entity;
                        if (entity != null) {
                            pointers.Add(new EntityPointer() { SourcePath = component.Owner.EntityPath, ComponentIndex = componentIndex, Property = property.Name, PointerPath = EntityPathHelper.RelativePathFromEntity(entity, component.Owner.Model.Entity) });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null argument skips the removal, but dependencies are still refreshed and null is
        /// returned.
        /// </summary>
        public ComponentVM RemoveComponent(ComponentVM componentToRemove) {
            if (componentToRemove != null) {
                this.componentsVM.Remove(componentToRemove);
                this.model.RemoveComponent(componentToRemove.Model);
                componentToRemove.OnRemoved();
            }

            this.RefreshDependencies();

            return componentToRemove;
        }

        /// <summary>
        /// Removes every component of exactly this type (derived types are not matched) and returns
        /// them; an empty result still triggers a dependency refresh.
        /// </summary>
        public List<ComponentVM> RemoveComponents(Type type) {
            List<ComponentVM> list = this.FindComponents(type);
            foreach (ComponentVM c in list) {
                if (c != null) {
                    this.componentsVM.Remove(c);
                    this.model.RemoveComponent(c.Model);
                    c.OnRemoved();
                }
            }

            this.RefreshDependencies();

            return list;
        }

        #endregion Components management

        #region Prefabs

        /// <summary>
        /// Sends a revert request for the prefab instance and then rebuilds the component view
        /// models from the model; non-prefab entities are left alone.
        /// </summary>
        public void Reset() {
            if (this.IsPrefabInstance) {
                WaveEditorServices.MessengerService.Send(new RevertPrefabMessage(this.model as PrefabInstanceModel));
                this.RefreshComponents();
            }
        }

        #endregion Prefabs

        #region Helpers

        /// <summary>
        /// Searches an entity which does not belong to any scene, its path may or may not start with the agnostic
        /// path '%', the function will only search entities attached to the same root parent. We need a method alike
        /// because scenes get disposed when loading other scene, but we want to revive them when returning to the
        /// scene to which they belong.
        /// The format should be agentic path separator followed by sets of names separated by the entity path
        /// separator and ending in the path separator leading to the entity we want to search i.e. "%*/MyScene/Entity"
        /// </summary>
        /// <param name="path">The entity path, it may or may not start with the agnostic entity path</param>
        /// <returns>The entity if found, null otherwise</returns>
        private EntityVM FindOrphanEntity(string path) {
            // Splits at the first separator. The part before it must equal the root entity's name,
            // and the remainder (separator included) is resolved from the root, e.g. "Root/A/B"
            // goes to the root's child A, then to B. A path without a separator that matches the
            // root name returns the root itself.
            var pathComps = path.IndexOf(Entity.PathSeparatorChar);
            var scenePath = path;
            var subEntityPath = Entity.PathSelf;
            if (pathComps >= 0) {
                scenePath = path.Substring(0, pathComps);
                subEntityPath = path.Substring(pathComps);
            }

            var root = this.RootParent;
            if (scenePath == root.Name) {
                return root.FindEntity(subEntityPath);
            }

            return null;
        }

        #endregion Helpers
    }
}
