/*
 * Binds an editor property to an entity, given either as a name string or as an Entity value, and
 * registers with that entity as a dependency so that renames and deletions reach the property. A
 * name is looked up among the entities of the component's owner, or among the prefab's entities
 * when the property's attribute sets FromPrefab. Assignments to Value unregister from the old
 * entity and register with the new one. RefreshAsset and DeleteAsset raise isRefreshing so that
 * their own writes skip that step.
 */
using WaveEditor.Core.Shared.Helpers;
using WaveEditor.Core.Shared.Services;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework;
using WaveEngine.Framework.Models.Entities;

namespace WaveEditor.Core.ViewModels
{
    public class PropertyEntityVM : PropertyVM, IDependencyProperty
    {
        private IDependencyAsset sourceAsset;
        private bool isFromPrefab;

        public override object Value
        {
            get
            {
                return base.Value;
            }

            set
            {
                this.RemoveOldDepenency();

                base.Value = value;

                this.AddDependency();
            }
        }

        public AssetType AssetType { get { return AssetType.EntityContainer; } }

        public int OutputIndex { get { return 0; } }

        public PropertyEntityVM(IValueMember model, IPropertyContainer container) : base(model, container)
        {
            var attribute = model.GetCustomAttribute<RenderPropertyAsEntity>(false);
            this.isFromPrefab = attribute != null ? attribute.FromPrefab : false;
            this.AddDependency();
        }

        public override void OnRemoved()
        {
            this.RemoveOldDepenency();
        }

        public void RefreshAsset(IDependencyAsset sourceAsset)
        {
            this.isRefreshing = true;
            if (this.Type == typeof(string))
            {
                IDependencyAsset currentAsset = null;
                // The owner is passed so the source can return a path relative to it; outside a
                // component null is passed.
                if (this.Container is ComponentVM)
                {
                    currentAsset = (this.Container as ComponentVM).Owner;
                }

                this.Value = sourceAsset.GetPath(this.OutputIndex, currentAsset);
            }
            else if (this.Type == typeof(Entity))
            {
                Entity currentEntity = null;
                // A source that is not an EntityVM sets the property to null.
                if (sourceAsset is EntityVM)
                {
                    currentEntity = (sourceAsset as EntityVM).Model.Entity;
                }

                this.Value = currentEntity;
            }

            this.isRefreshing = false;
        }

        public void DeleteAsset(IDependencyAsset sourceAsset)
        {
            if (!this.CanWrite)
            {
                return;
            }

            this.isRefreshing = true;

            // Only name-typed properties are cleared; an Entity-typed value is left unchanged
            // here.
            if (this.Type == typeof(string))
            {
                this.Value = null;
            }

            this.isRefreshing = false;
        }

        public void Refresh()
        {
            this.RemoveOldDepenency();
            this.AddDependency();
        }

        private void RemoveOldDepenency()
        {
            if (this.isRefreshing)
            {
                return;
            }

            if (this.sourceAsset != null)
            {
                this.sourceAsset.RemoveDependency(this);
            }
        }

        private void AddDependency()
        {
            if (this.isRefreshing)
            {
                return;
            }

            // Only name-typed values are resolved and registered; Entity-typed values are not
            // tracked.
            if (this.Value != null && this.Type == typeof(string))
            {
                IDependencyAsset entityAsset = null; ;

                if (this.isFromPrefab)
                {
                    entityAsset = this.GetPrefabElem();
                }
                else
                {
                    entityAsset = this.GetEntityElem();
                }

                if (entityAsset != null)
                {
                    this.sourceAsset = entityAsset;
                    entityAsset.AddDependency(this);
                }
                else
                {
                    WaveEditorServices.LogService.WriteWarning("Property", string.Format("Could not load entity '{0}' on the property '{1}'", this.Value, this.Name));
                    // Clearing re-enters the setter, which unregisters from the previous source,
                    // if any, and then stops because the value is now null.
                    this.Value = null;
                }
            }
        }

        private IDependencyAsset GetEntityElem()
        {
            ComponentVM componentVM = null;
            // A name is resolved only from a component, or from a container whose root container
            // is a component; in any other container no entity is found and the value is cleared
            // with a warning.
            if (this.Container is ComponentVM)
            {
                componentVM = this.Container as ComponentVM;
            }
            else if (this.Container is IRootContent)
            {
                componentVM = (this.Container as IRootContent).RootContainer as ComponentVM;
            }

            if (componentVM == null)
            {
                return null;
            }
            
            var entity = componentVM.Owner.FindEntity(this.Value as string);

            return entity;
        }

        private IDependencyAsset GetPrefabElem()
        {
            EntityVM entityVM = this.Container as EntityVM;
            // Applies only when the container is an entity that is a prefab instance; the name is
            // then searched in the prefab loaded from the instance's prefab path.
            if (entityVM != null)
            {
                if (entityVM.IsPrefabInstance)
                {
                    var prefabInstance = entityVM.Model as PrefabInstanceModel;
                    var prefab = WaveEditorServices.ProjectService.GetPrefabByPath(prefabInstance.PrefabPath, false);
                    if (prefab != null)
                    {
                        return prefab.FindEntity(this.Value as string);
                    }
                }
            }

            return null;
        }
    }
}
