using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WaveEditor.Core.Shared.Helpers;
using WaveEngine.Common.Attributes;

namespace WaveEditor.Core.ViewModels
{
    /// <summary>
    /// One editable member (field or property) of the instance that a container edits: its value
    /// is read from and written to the container's current instance.
    /// </summary>
    public class PropertyVM : BaseVM<IValueMember>
    {
        /// <summary>
        /// Set while the property takes a value pushed from the asset or entity it refers to, so
        /// the setters of the derived properties do not look that reference up again.
        /// </summary>
        protected bool isRefreshing;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyVM"/> class.
        /// </summary>
        /// <param name="model">The member.</param>
        /// <param name="container">The container whose instance holds the member.</param>
        public PropertyVM(IValueMember model, IPropertyContainer container)
            : base(model)
        {
            this.Container = container;
        }

        /// <summary>
        /// Raised after a new value has been written.
        /// </summary>
        public event EventHandler<PropertyVM> ValueChanged;

        /// <summary>
        /// Gets the container whose instance holds the member.
        /// </summary>
        public IPropertyContainer Container { get; private set; }

        /// <summary>
        /// Gets the member name.
        /// </summary>
        public string Name
        {
            get { return this.model.Name; }
        }

        /// <summary>
        /// Gets the member type.
        /// </summary>
        public Type Type
        {
            get { return this.model.PropertyType; }
        }

        /// <summary>
        /// Gets a value indicating whether the member can be written.
        /// </summary>
        public bool CanWrite
        {
            get { return this.model.CanWrite; }
        }

        /// <summary>
        /// Gets a value indicating whether the editor shows the member: a public, readable member
        /// not marked <see cref="DontRenderPropertyAttribute"/>.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.model.IsPublic && this.model.CanRead && this.model.GetCustomAttribute<DontRenderPropertyAttribute>(true) == null;
            }
        }

        /// <summary>
        /// Gets the attribute that says how the member is shown, or null.
        /// </summary>
        public RenderProperty Attribute
        {
            get { return this.model.GetCustomAttributes<RenderProperty>(true).FirstOrDefault(); }
        }

        /// <summary>
        /// Gets or sets the value of the member in the container's instance. A value equal to the
        /// current one is not written again. The instance is handed back to the container after
        /// the write, so a value-type instance takes the change.
        /// </summary>
        public virtual object Value
        {
            get
            {
                return this.model.GetValue(this.Container.Instance);
            }

            set
            {
                object instance = this.Container.Instance;
                if (object.Equals(this.model.GetValue(instance), value))
                {
                    return;
                }

                this.model.SetValue(ref instance, value);
                this.Container.Instance = instance;

                this.ValueChanged?.Invoke(this, this);
            }
        }

        /// <summary>
        /// Builds the properties of a container's instance, by member name: all its public members,
        /// or only the named ones in the order given. A member shown as an asset, an entity, a
        /// render layer, a list or an object, or holding a dictionary, gets the property kind that
        /// handles it.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="propertyNames">The member names; null for all.</param>
        /// <returns>The properties by name.</returns>
        public static Dictionary<string, PropertyVM> CreatePropertyDictionary(IPropertyContainer container, params string[] propertyNames)
        {
            var properties = new Dictionary<string, PropertyVM>();
            var instance = container.Instance;
            if (instance == null)
            {
                return properties;
            }

            var type = instance.GetType();
            var members = ValueFieldFactory.GetValueMembersFromType(type, BindingFlags.Public | BindingFlags.Instance);
            if (propertyNames != null)
            {
                members = propertyNames.Select(n => members.FirstOrDefault(m => m.Name == n)).Where(m => m != null).ToArray();
            }

            // Lists and objects inside nested content keep the root container of that content.
            var rootContainer = (container as IRootContent)?.RootContainer ?? container;

            // Indexers and write-only properties have no single value to show.
            var indexers = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length > 0).Select(p => p.Name).ToList();
            foreach (var member in members)
            {
                if (!member.CanRead || properties.ContainsKey(member.Name) || indexers.Contains(member.Name))
                {
                    continue;
                }

                properties.Add(member.Name, Create(member, container, rootContainer));
            }

            return properties;
        }

        /// <summary>
        /// Called when the property leaves the editor, so it can drop its references.
        /// </summary>
        public virtual void OnRemoved()
        {
        }

        private static PropertyVM Create(IValueMember member, IPropertyContainer container, IPropertyContainer rootContainer)
        {
            var attribute = member.GetCustomAttributes<RenderProperty>(true).FirstOrDefault();
            if (attribute is RenderPropertyAsAsset)
            {
                return new PropertyAssetVM(member, container);
            }

            if (attribute is RenderPropertyAsEntity)
            {
                return new PropertyEntityVM(member, container);
            }

            if (attribute is RenderPropertyAsLayer)
            {
                return new PropertyRenderLayerVM(member, container);
            }

            if (attribute is RenderPropertyAsList)
            {
                return new PropertyListVM(member, container, rootContainer);
            }

            if (attribute is RenderPropertyAsObject)
            {
                return new PropertyObjectVM(member, container, rootContainer);
            }

            var type = member.PropertyType;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                return new PropertyDictionaryVM(member, container);
            }

            return new PropertyVM(member, container);
        }

        /// <summary>
        /// Orders properties by name.
        /// </summary>
        public class PropertyNameCompare : IComparer<PropertyVM>
        {
            /// <summary>
            /// Compares two properties by name.
            /// </summary>
            /// <param name="x">The first property.</param>
            /// <param name="y">The second property.</param>
            /// <returns>The order of the names.</returns>
            public int Compare(PropertyVM x, PropertyVM y)
            {
                return string.CompareOrdinal(x?.Name, y?.Name);
            }
        }
    }
}
