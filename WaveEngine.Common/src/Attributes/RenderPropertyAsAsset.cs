using System;

namespace WaveEngine.Common.Attributes
{
    /// <summary>
    /// Property is shown as an asset picker in custom property Editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RenderPropertyAsAsset : RenderProperty
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderPropertyAsAsset"/> class.
        /// </summary>
        /// <param name="type">The asset type.</param>
        public RenderPropertyAsAsset(AssetType type)
        {
            this.Type = type;
        }

        /// <summary>
        /// Gets the asset type.
        /// </summary>
        public AssetType Type { get; private set; }

        /// <summary>
        /// Gets or sets the index of the asset output that the path points to.
        /// </summary>
        public int OutputIndex { get; set; }

        /// <summary>
        /// Gets or sets the file extensions offered, separated by |.
        /// </summary>
        public string ExtensionFilter { get; set; }
    }
}
