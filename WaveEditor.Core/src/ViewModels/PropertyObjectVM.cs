using System.Collections.Generic;
using WaveEditor.Core.Shared.Helpers;

namespace WaveEditor.Core.ViewModels
{
    /// <summary>
    /// A property whose value is an object edited in place: it is also the container of that
    /// object's own properties, which follow the value when it is replaced.
    /// </summary>
    public class PropertyObjectVM : PropertyVM, IPropertyContainer, IRootContent
    {
        /// <summary>
        /// The object the properties were built for.
        /// </summary>
        private object propertiesInstance;

        private Dictionary<string, PropertyVM> properties;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyObjectVM"/> class.
        /// </summary>
        /// <param name="model">The member.</param>
        /// <param name="container">The container whose instance holds the member.</param>
        /// <param name="rootContainer">The root container of the content.</param>
        public PropertyObjectVM(IValueMember model, IPropertyContainer container, IPropertyContainer rootContainer)
            : base(model, container)
        {
            this.RootContainer = rootContainer;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the editor shows the object's properties open.
        /// </summary>
        public bool Opened { get; set; }

        /// <summary>
        /// Gets the root container of the content.
        /// </summary>
        public IPropertyContainer RootContainer { get; private set; }

        /// <summary>
        /// Gets the properties of the current value; null while the value is null.
        /// </summary>
        public Dictionary<string, PropertyVM> Properties
        {
            get
            {
                var instance = this.Value;
                if (instance == null)
                {
                    return null;
                }

                // A value type comes boxed anew on each read, and its properties read it through
                // this container each time, so only a new reference object needs new properties.
                if (this.properties == null || (!instance.GetType().IsValueType && !object.ReferenceEquals(instance, this.propertiesInstance)))
                {
                    this.InitializeProperties();
                }

                return this.properties;
            }
        }

        /// <summary>
        /// Gets or sets the edited object, which is the value of the property.
        /// </summary>
        public object Instance
        {
            get
            {
                return this.Value;
            }

            set
            {
                this.Value = value;
            }
        }

        /// <summary>
        /// Builds the properties of the current value.
        /// </summary>
        public void InitializeProperties()
        {
            this.propertiesInstance = this.Value;
            this.properties = CreatePropertyDictionary(this, null);
        }

        /// <summary>
        /// Lets the properties of the object drop their references.
        /// </summary>
        public override void OnRemoved()
        {
            if (this.properties != null)
            {
                foreach (var property in this.properties.Values)
                {
                    property.OnRemoved();
                }
            }
        }
    }
}
