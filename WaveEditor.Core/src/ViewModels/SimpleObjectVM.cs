using System.Collections.Generic;

namespace WaveEditor.Core.ViewModels
{
    /// <summary>
    /// The container of any object shown in a property panel (a setting category, a material, an
    /// item of a list), with its properties built at once.
    /// </summary>
    public class SimpleObjectVM : BaseVM<object>, IPropertyContainer, IRootContent
    {
        private readonly IPropertyContainer rootContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleObjectVM"/> class.
        /// </summary>
        /// <param name="model">The object.</param>
        /// <param name="rootContainer">The root container of the content the object belongs to,
        /// or null when the object is the root.</param>
        public SimpleObjectVM(object model, IPropertyContainer rootContainer)
            : base(model)
        {
            this.rootContainer = rootContainer;
            this.InitializeProperties();
        }

        /// <summary>
        /// Gets the properties of the object.
        /// </summary>
        public Dictionary<string, PropertyVM> Properties { get; private set; }

        /// <summary>
        /// Gets or sets the object.
        /// </summary>
        public object Instance
        {
            get
            {
                return this.model;
            }

            set
            {
                this.model = value;
            }
        }

        /// <summary>
        /// Gets the root container of the content: the one given, or this one.
        /// </summary>
        public IPropertyContainer RootContainer
        {
            get
            {
                return this.rootContainer ?? this;
            }
        }

        /// <summary>
        /// Builds the properties of the object.
        /// </summary>
        public void InitializeProperties()
        {
            this.Properties = PropertyVM.CreatePropertyDictionary(this, null);
        }

        /// <summary>
        /// Lets the properties drop their references.
        /// </summary>
        public void OnRemoved()
        {
            foreach (var property in this.Properties.Values)
            {
                property.OnRemoved();
            }
        }
    }
}
