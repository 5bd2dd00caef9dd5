namespace WaveEngine.Framework.Models.Entities
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Helpers;
    using WaveEngine.Common.IO;

    /// <summary>
    /// Base of the entity models: the saved form of an <see cref="Entity"/> in scenes and
    /// prefabs. Once the entity exists, the model works over it: its values are read from the
    /// entity and its changes go to the entity too.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Entities", Name = "BaseEntityModel")]
    public abstract class BaseEntityModel : SerializableObject
    {
        /// <summary>
        /// The entity name.
        /// </summary>
        [DataMember(Name = "Name")]
        protected string name;

        /// <summary>
        /// The entity tag.
        /// </summary>
        [DataMember(Name = "Tag")]
        protected string tag;

        /// <summary>
        /// Whether the entity is visible.
        /// </summary>
        [DataMember(Name = "IsVisible")]
        protected bool isVisible;

        /// <summary>
        /// Whether the entity is inactive. Saved as the inverse of <see cref="Entity.IsActive"/>,
        /// so a model without the value gives an active entity.
        /// </summary>
        [DataMember(Name = "IsDisabled")]
        protected bool isDisabled;

        /// <summary>
        /// Whether the entity is static.
        /// </summary>
        [DataMember(Name = "IsStatic")]
        protected bool isStatic;

        /// <summary>
        /// Whether the entity is saved with its scene.
        /// </summary>
        protected bool isSerializable;

        /// <summary>
        /// The entity of the model, once built.
        /// </summary>
        protected Entity entity;

        /// <summary>
        /// Gets or sets the entity name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.entity != null ? this.entity.Name : this.name;
            }

            set
            {
                if (this.entity != null)
                {
                    this.entity.Name = value;
                }

                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the entity tag.
        /// </summary>
        public string Tag
        {
            get
            {
                return this.entity != null ? this.entity.Tag : this.tag;
            }

            set
            {
                if (this.entity != null)
                {
                    this.entity.Tag = value;
                }

                this.tag = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is visible.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.entity != null ? this.entity.IsVisible : this.isVisible;
            }

            set
            {
                if (this.entity != null)
                {
                    this.entity.IsVisible = value;
                }

                this.isVisible = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this.entity != null ? this.entity.IsActive : !this.isDisabled;
            }

            set
            {
                if (this.entity != null)
                {
                    this.entity.IsActive = value;
                }

                this.isDisabled = !value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is static.
        /// </summary>
        public bool IsStatic
        {
            get
            {
                return this.entity != null ? this.entity.IsStatic : this.isStatic;
            }

            set
            {
                if (this.entity != null)
                {
                    this.entity.IsStatic = value;
                }

                this.isStatic = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entity is saved with its scene.
        /// </summary>
        public bool IsSerializable
        {
            get
            {
                return this.entity != null ? this.entity.IsSerializable : this.isSerializable;
            }
        }

        /// <summary>
        /// Gets the entity path, or null while the entity is not built.
        /// </summary>
        public string EntityPath
        {
            get
            {
                return this.entity != null ? this.entity.EntityPath : null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entity of the model has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return this.entity != null && this.entity.IsDisposed;
            }
        }

        /// <summary>
        /// Gets or sets the place of the entity among its siblings when saved; children are saved
        /// in this order.
        /// </summary>
        public int SerializationOrder { get; set; }

        /// <summary>
        /// Gets the entity of the model, built from the model on first access.
        /// </summary>
        public Entity Entity
        {
            get
            {
                if (this.entity == null)
                {
                    this.RecreateEntity();
                }

                return this.entity;
            }
        }

        /// <summary>
        /// Gets or sets the components.
        /// </summary>
        public virtual List<Component> Components
        {
            get { return this.SerializeComponents; }
            protected set { this.SerializeComponents = value; }
        }

        /// <summary>
        /// Gets or sets the children entity models.
        /// </summary>
        public virtual List<BaseEntityModel> Children { get; protected set; }

        /// <summary>
        /// Gets or sets the saved children, in <see cref="SerializationOrder"/>.
        /// </summary>
        [DataMember]
        public List<BaseEntityModel> SerializeChildrens
        {
            get
            {
                return this.Children?.OrderBy(c => c.SerializationOrder).ToList();
            }

            set
            {
                this.Children = value;
            }
        }

        /// <summary>
        /// Gets or sets the saved components.
        /// </summary>
        [DataMember]
        public List<Component> SerializeComponents { get; set; }

        /// <summary>
        /// Builds the entity again from the model. Derived models build it and then call this
        /// base, which adds nothing more.
        /// </summary>
        public virtual void RecreateEntity()
        {
        }

        /// <summary>
        /// Reads the model again from its entity: values, components and children.
        /// </summary>
        public void Refresh()
        {
            if (this.entity == null)
            {
                return;
            }

            this.name = this.entity.Name;
            this.tag = this.entity.Tag;
            this.isVisible = this.entity.IsVisible;
            this.isDisabled = !this.entity.IsActive;
            this.isStatic = this.entity.IsStatic;
            this.isSerializable = this.entity.IsSerializable;
            this.Components = this.entity.Components.ToList();

            // A child entity keeps its model when it has one, so prefab instances stay instances.
            var children = new List<BaseEntityModel>();
            foreach (Entity childEntity in this.entity.ChildEntities)
            {
                BaseEntityModel childModel = this.Children?.FirstOrDefault(c => c.entity == childEntity);
                if (childModel == null)
                {
                    childModel = new EntityModel(childEntity);
                }
                else
                {
                    childModel.Refresh();
                }

                children.Add(childModel);
            }

            this.Children = children;
        }

        /// <summary>
        /// Adds a component to the model and to its entity.
        /// </summary>
        /// <param name="component">The component.</param>
        public virtual void AddComponent(Component component)
        {
            this.Components.Add(component);
            if (this.entity != null)
            {
                this.entity.AddComponent(component);
            }
        }

        /// <summary>
        /// Removes a component from the model and from its entity.
        /// </summary>
        /// <param name="component">The component.</param>
        public virtual void RemoveComponent(Component component)
        {
            this.Components.Remove(component);
            if (this.entity != null)
            {
                this.entity.RemoveComponent(component);
            }
        }

        /// <summary>
        /// Adds a child model, and its entity to the entity of this model.
        /// </summary>
        /// <param name="child">The child model.</param>
        /// <param name="index">The position among the children.</param>
        public void AddChild(BaseEntityModel child, int index)
        {
            this.Children.Insert(index, child);
            if (this.entity != null)
            {
                this.entity.AddChild(child.Entity);
            }
        }

        /// <summary>
        /// Detaches a child by name from the model, and its entity from the entity of this model.
        /// </summary>
        /// <param name="childName">The child name.</param>
        public void DetachChild(string childName)
        {
            BaseEntityModel child = this.Children.Find(c => c.Name == childName);
            if (child != null)
            {
                this.Children.Remove(child);
            }

            if (this.entity != null)
            {
                this.entity.DetachChild(childName);
            }
        }

        /// <summary>
        /// Finds a descendant model by its path relative to this model: the first part is the
        /// name of this model, and each later part the name of a child.
        /// </summary>
        /// <param name="relativePath">The relative path; null or empty means this model.</param>
        /// <returns>The model found, or null.</returns>
        public BaseEntityModel FindChildByRelativePath(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return this;
            }

            string[] crumbs = relativePath.Split(Entity.PathSeparatorChar);
            if (crumbs[0] != this.Name)
            {
                return null;
            }

            BaseEntityModel result = this;
            for (int i = 1; i < crumbs.Length && result != null; i++)
            {
                result = result.Children?.Find(c => c.Name == crumbs[i]);
            }

            return result;
        }

        /// <summary>
        /// Sets a member of a component of the model by a path "Type#Member" or
        /// "Type#Index#Member", where Index counts the components of that type.
        /// </summary>
        /// <param name="propertyPath">The member path.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if the member was set.</returns>
        protected bool SetMemberByPath(string propertyPath, object value)
        {
            string[] path = propertyPath.Split('#');
            string componentName;
            string memberName;
            int index = 0;

            if (path.Length == 2)
            {
                componentName = path[0];
                memberName = path[1];
            }
            else if (path.Length == 3)
            {
                componentName = path[0];
                int.TryParse(path[1], out index);
                memberName = path[2];
            }
            else
            {
                return false;
            }

            Component component = this.Components.Where(c => c.GetType().FullName == componentName).ElementAtOrDefault(index);
            if (component == null || index < 0)
            {
                return false;
            }

            foreach (MemberInfo member in component.GetType().GetTypeInfo().GetAllMembers())
            {
                if (member.Name != memberName)
                {
                    continue;
                }

                var field = member as FieldInfo;
                var property = member as PropertyInfo;
                var memberType = field != null ? field.FieldType : property?.PropertyType;
                if (memberType == null)
                {
                    continue;
                }

                // A member of the same name but of another type is skipped, so a hidden base
                // member of the right type is found.
                if ((value != null && !ReflectionHelper.IsCastableFrom(memberType, value.GetType()))
                    || (value == null && ReflectionHelper.IsValueType(memberType)))
                {
                    continue;
                }

                try
                {
                    if (field != null)
                    {
                        field.SetValue(component, value);
                    }
                    else
                    {
                        property.SetValue(component, value);
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the values of a new model, and of a saved model before it is read.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.isVisible = true;
            this.isSerializable = true;
            this.Components = new List<Component>();
            this.Children = new List<BaseEntityModel>();
        }

        /// <summary>
        /// Takes the values of the entity before the model is saved.
        /// </summary>
        /// <param name="context">The streaming context.</param>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            if (this.entity != null)
            {
                this.name = this.entity.Name;
                this.tag = this.entity.Tag;
                this.isVisible = this.entity.IsVisible;
                this.isDisabled = !this.entity.IsActive;
                this.isStatic = this.entity.IsStatic;
            }
        }
    }
}
