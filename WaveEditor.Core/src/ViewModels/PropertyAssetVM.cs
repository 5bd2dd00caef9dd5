/*
 * Binds an editor property to one or more project assets, held either as a single path string or
 * as a dictionary of named paths, and keeps the asset side informed of that link. Each assignment
 * to Value first unregisters from every asset it points at, stores the value, then resolves the
 * new paths through the project service and registers with each asset found. Assets call
 * RefreshAsset when their path changes and DeleteAsset when they go away. Both set isRefreshing,
 * so the Value writes they make skip the unregister and re-register steps.
 */
using System.Collections.Generic;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Shared.Helpers;
using WaveEditor.Core.Shared.Services;
using WaveEngine.Common.Attributes;

namespace WaveEditor.Core.ViewModels
{
    public class PropertyAssetVM : PropertyVM, IDependencyProperty
    {
        /// <summary>
        /// Assets currently referenced, keyed by the property name for a string value and by
        /// dictionary key for a dictionary value.
        /// </summary>
        private Dictionary<string, IDependencyAsset> sourceAssets;
        private RenderPropertyAsAsset assetAttribute;

        public override object Value
        {
            get
            {
                return base.Value;
            }

            set
            {
                RemoveOldDepenency();

                base.Value = value;

                AddDependency();
            }
        }

        public AssetType AssetType { get { return this.assetAttribute.Type; } }

        public int OutputIndex { get { return this.assetAttribute.OutputIndex; } }

        public PropertyAssetVM(IValueMember model, IPropertyContainer container) : base(model, container)
        {
            // Read before AddDependency runs, because AssetType and OutputIndex both come from
            // this attribute.
            this.assetAttribute = model.GetCustomAttribute<RenderPropertyAsAsset>(false);

            this.sourceAssets = new Dictionary<string, IDependencyAsset>();

            this.AddDependency();
        }

        public override void OnRemoved()
        {
            this.RemoveOldDepenency();
        }

        public void RefreshAsset(IDependencyAsset sourceAsset)
        {
            this.isRefreshing = true;

            IDependencyAsset currentAsset = null;
            // The component's owner is passed to GetPath so the source can return a path relative
            // to it; outside a component null is passed.
            if (this.Container is ComponentVM)
            {
                currentAsset = (this.Container as ComponentVM).Owner;
            }

            if (this.Type == typeof(string))
            {
                this.Value = sourceAsset.GetPath(this.OutputIndex, currentAsset);
            }
            else if (this.Type == typeof(Dictionary<string, string>))
            {
                var currentDictionary = this.Value as Dictionary<string, string>;
                // Every key that resolved to the changed asset gets its new path; keys pointing at
                // other assets keep their paths.
                foreach (var item in sourceAssets)
                {
                    if (item.Value == sourceAsset)
                    {
                        currentDictionary[item.Key] = sourceAsset.GetPath(this.OutputIndex, currentAsset);
                    }
                }

                this.Value = currentDictionary;
            }

            WaveEditorServices.MessengerService.Send(new RefreshPropertyInstanceMessage(this.Container.Instance));
            this.isRefreshing = false;
        }

        public void DeleteAsset(IDependencyAsset sourceAsset)
        {
            // Read-only properties keep their value even when the referenced asset is deleted.
            if (!CanWrite)
            {
                return;
            }

            isRefreshing = true;

            if (Type == typeof(string))
            {
                Value = null;
            }
            else if (Type == typeof(Dictionary<string, string>))
            {
                var currentDictionary = this.Value as Dictionary<string, string>;
                Value = null;
                // Only the keys that pointed at the deleted asset are dropped, and the edited
                // dictionary object is then assigned back.
                foreach (var item in sourceAssets)
                {
                    if (item.Value == sourceAsset)
                    {
                        currentDictionary.Remove(item.Key);
                    }
                }

                Value = currentDictionary;
            }

            WaveEditorServices.MessengerService.Send(new RefreshPropertyInstanceMessage(this.Container.Instance));
            isRefreshing = false;
        }

        public void Refresh()
        {
            RemoveOldDepenency();
            AddDependency();
        }

        private void RemoveOldDepenency()
        {
            if (this.isRefreshing)
            {
                return;
            }

            foreach (var dependency in this.sourceAssets.Values)
            {
                dependency.RemoveDependency(this);
            }

            this.sourceAssets.Clear();
        }

        private void AddDependency()
        {
            if (this.isRefreshing)
            {
                return;
            }

            if (this.Value != null)
            {
                if (this.Type == typeof(string))
                {
                    // An empty string counts as no reference: nothing is looked up or registered.
                    if (!string.IsNullOrEmpty(this.Value as string))
                    {
                        var dependency = WaveEditorServices.ProjectService.GetDependencyByPath(this.Value as string, this.AssetType);
                        if (dependency != null)
                        {
                            this.sourceAssets[this.Name] = dependency;
                            dependency.AddDependency(this);
                        }
                        else
                        {
                            WaveEditorServices.LogService.WriteWarning("Property", string.Format("Could not load asset '{0}' on the property '{1}'", this.Value, this.Name));
                            // Clearing the value re-enters the setter; with a null value
                            // AddDependency returns at once, so the recursion stops after one
                            // step.
                            this.Value = null;
                        }
                    }
                }
                else if (this.Type == typeof(Dictionary<string, string>))
                {
                    var value = this.Value as Dictionary<string, string>;
                    // Unresolved keys are collected and removed after the loop, because removing
                    // entries from a dictionary while enumerating it throws. For example, {"a":
                    // found, "b": missing} ends with "a" tracked in sourceAssets and "b" removed
                    // from the dictionary.
                    var keysToRemove = new List<string>();
                    foreach (var item in value)
                    {
                        string key = item.Key;
                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            var dependency = WaveEditorServices.ProjectService.GetDependencyByPath(item.Value, this.AssetType);
                            if (dependency != null)
                            {
                                this.sourceAssets[key] = dependency;
                                dependency.AddDependency(this);
                            }
                            else
                            {
                                WaveEditorServices.LogService.WriteWarning("Property", string.Format("Could not load asset '{0}' on the property '{1}'[{2}]", item.Value, this.Name, item.Key));
                                keysToRemove.Add(item.Key);
                            }
                        }
                    }

                    foreach (var key in keysToRemove)
                    {
                        value.Remove(key);
                    }
                }
            }
        }
    }
}
