/*
 * Wraps an entity model as a dependency target that property view models register with. Properties
 * join through AddDependency and leave through RemoveDependency; RefreshProperties and Delete then
 * call back each registered property, passing this object as the source.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using WaveEditor.Core.Shared.Services;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework;
using WaveEngine.Framework.Helpers;
using WaveEngine.Framework.Models.Entities;

namespace WaveEditor.Core.ViewModels
{
    public class DependencyEntityVM : BaseVM<BaseEntityModel>, IDependencyAsset
    {
        #region Private variables
        private List<IDependencyProperty> dependencies;
        #endregion

        #region Public properties
        public AssetType AssetType { get { return AssetType.EntityContainer; } }
        #endregion

        #region Public methods
        public DependencyEntityVM(BaseEntityModel model) : base(model)
        {
            this.dependencies = new List<IDependencyProperty>();
        }

        public void AddDependency(IDependencyProperty target)
        {
            // Properties expecting another asset type, or already registered, are ignored, so each
            // property is called back at most once per refresh or delete.
            if (this.AssetType == target.AssetType &&  !this.dependencies.Contains(target))
            {
                this.dependencies.Add(target);
            }
        }

        public string GetPath(int index, IDependencyAsset sourceAsset)
        {
            // When the requester is an entity, a path computed between the two entities is
            // returned; any other or null requester gets the path stored on the model.
            if (sourceAsset != null && sourceAsset is EntityVM)
            {
                return EntityPathHelper.RelativePathFromEntity(this.model.Entity, (sourceAsset as EntityVM).model.Entity);
            }

            return this.model.EntityPath;
        }

        protected virtual void RefreshProperties()
        {
            foreach (var item in this.dependencies)
            {
                item.RefreshAsset(this);
            }
        }

        public void RemoveDependency(IDependencyProperty target)
        {
            if (this.dependencies.Contains(target))
            {
                this.dependencies.Remove(target);
            }
        }

        public virtual void Delete()
        {
            // Iterates a copy, so a callback that adds or removes dependencies does not break the
            // enumeration of the live list.
            foreach (var item in this.dependencies.ToArray())
            {
                item.DeleteAsset(this);
            }
        }
        #endregion
    }
}
