/*
 * Adds, on top of a file view model, a list of properties that depend on the asset and are
 * notified when it refreshes or is deleted. Subclasses supply the asset type and the output paths.
 */
using System.Collections.Generic;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Models;

namespace WaveEditor.Core.ViewModels
{
    public abstract class DependencyAssetVM<T> : FileVM<T>, IDependencyAsset where T : FileModel
    {
        protected List<IDependencyProperty> dependencies;

        public abstract AssetType AssetType { get; }

        public DependencyAssetVM(T model)
            : base(model)
        {
            this.dependencies = new List<IDependencyProperty>();
        }

        /// <summary>
        /// Targets already in the list are not added twice, so each dependency is notified once.
        /// </summary>
        public void AddDependency(IDependencyProperty target)
        {
            // Only the assets with the same type will be dependencies
            if (this.AssetType == target.AssetType && !dependencies.Contains(target))
            {
                dependencies.Add(target);
            }
        }

        public void RemoveDependency(IDependencyProperty target)
        {
            if (this.dependencies.Contains(target))
            {
                dependencies.Remove(target);
            }
        }

        protected virtual void RefreshDependencies()
        {
            foreach (var dependency in this.dependencies)
            {
                dependency.RefreshAsset(this);
            }
        }

        public override void Delete()
        {
            // Iterates over a copy, because DeleteAsset may remove the dependency from this list,
            // and changing a list during foreach throws.
            var dependencies = new List<IDependencyProperty>();

            foreach (var dependency in this.dependencies)
            {
                dependencies.Add(dependency);
            }

            foreach (var dependency in dependencies)
            {
                dependency.DeleteAsset(this);
            }
        }

        public abstract string GetPath(int index, IDependencyAsset sourceAsset);
    }
}
