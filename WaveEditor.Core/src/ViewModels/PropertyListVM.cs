/*
 * Shows a dictionary-valued property as a list of child view models, one per dictionary value, all
 * sharing the given root container. Items are built once from the current value at construction,
 * then kept in step through SetItem and RemoveItem. They are told of removal together with this
 * property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WaveEditor.Core.Shared.Helpers;

namespace WaveEditor.Core.ViewModels
{
    public class PropertyListVM : PropertyVM
    {
        #region Private variables

        private List<SimpleObjectVM> items;

        #endregion

        #region Public properties

        public Type ValueType { get; private set; }

        public PropertyListVM(IValueMember model, IPropertyContainer container, IPropertyContainer rootContainer) : base(model, container)
        {
            this.RootContainer = rootContainer;
            // The property type must be generic; ValueType is its first generic argument, which
            // for a Dictionary<TKey, TValue> is the key type.
            var interProperties = this.model.PropertyType.GetGenericArguments();
            this.ValueType = interProperties[0];
            this.RootContainer = rootContainer;
            this.items = new List<SimpleObjectVM>();
            this.InitializeItems();
        }

        private void InitializeItems()
        {
            // A null or non-dictionary value leaves the list empty.
            var dictionary = this.Value as IDictionary;

            if (dictionary == null)
            {
                return;
            }

            foreach (var key in dictionary.Keys)
            {
                var value = dictionary[key];
                this.SetItem(value);
            }
        }


        public void SetItem(object item)
        {
            var simpleObjectVM = new SimpleObjectVM(item, this.RootContainer);
            this.items.Add(simpleObjectVM);
        }

        public void RemoveItem(object item)
        {
            SimpleObjectVM target = null;
            foreach (var obj in this.items)
            {
                // Matching is by reference and only the first match is removed; an object not in
                // the list is ignored.
                if (obj.Model == item)
                {
                    target = obj;
                    break;
                }
            }

            if (target != null)
            {
                this.items.Remove(target);
            }
        }

        public IPropertyContainer RootContainer { get; set; }

        public override void OnRemoved()
        {
            base.OnRemoved();

            foreach (var item in this.items)
            {
                item.OnRemoved();
            }

            this.items.Clear();
        }

        #endregion
    }

}
