using WaveEditor.Core.Messages;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEditor.Core.Commands;
using WaveEditor.Core.Shared.Helpers;

namespace WaveEditor.Core.ViewModels
{
    /// <summary>
    /// An asset that tracks the properties referencing it.
    /// </summary>
    public interface IDependencyAsset
    {
        /// <summary>
        /// Kind of asset; expected to match the AssetType of the dependent properties.
        /// </summary>
        AssetType AssetType { get; }

        /// <summary>
        /// Registers a property to be told when this asset changes or is deleted.
        /// </summary>
        void AddDependency(IDependencyProperty target);

        void RemoveDependency(IDependencyProperty target);

        /// <summary>
        /// Gets the path at the specified index
        /// </summary>
        /// <param name="index">The index</param>
        /// <param name="sourceAsset">Source dependency asset (asset who requests the path)</param>
        string GetPath(int index, IDependencyAsset sourceAsset = null);
    }

    /// <summary>
    /// A property that refers to an asset and reacts to changes in it.
    /// </summary>
    public interface IDependencyProperty
    {
        AssetType AssetType { get; }

        /// <summary>
        /// Called with the asset that changed, so a property linked to several assets knows which
        /// one to reload.
        /// </summary>
        void RefreshAsset(IDependencyAsset sourceAsset);

        /// <summary>
        /// Called when the given asset is deleted, so the property can drop its reference.
        /// </summary>
        void DeleteAsset(IDependencyAsset sourceAsset);
    }
}
