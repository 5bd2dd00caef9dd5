/*
 * Wraps an engine component for property editing, recording its runtime type and building its
 * property view models only when first asked for.
 */
using System;
using System.Collections.Generic;
using WaveEngine.Framework;

namespace WaveEditor.Core.ViewModels
{
    public class ComponentVM : BaseVM<Component>, IPropertyContainer
    {
        private Type type;
        public Type Type
        {
            get
            {
                return this.type;
            }
        }

        public string Name
        {
            get
            {
                return this.model.Name;
            }
        }

        public Dictionary<string, PropertyVM> Properties { get; private set; }

        public object Instance
        {
            get
            {
                return this.model;
            }
            // Assignments are ignored; the wrapped component is fixed at construction.
            set { }
        }

        public EntityVM Owner { get; set; }

        public bool Collapsed { get; set; }

        /// <summary>
        /// The type needs a parameterless constructor, since the instance is created through
        /// Activator.
        /// </summary>
        public ComponentVM(Type type)
            : this((Component)Activator.CreateInstance(type))
        {
        }

        public ComponentVM(Component model)
            : base(model)
        {
            this.type = model.GetType();
            this.Collapsed = false;
        }

        /// <summary>
        /// Builds the dictionary once; later calls keep the existing one.
        /// </summary>
        public void InitializeProperties()
        {
            if (this.Properties != null)
            {
                return;
            }

            this.Properties = PropertyVM.CreatePropertyDictionary(this, null);
        }

        /// <summary>
        /// Must run after InitializeProperties, because Properties is null until then.
        /// </summary>
        internal void OnRemoved()
        {
            foreach (var p in this.Properties.Values)
            {
                p.OnRemoved();
            }
        }
    }
}
