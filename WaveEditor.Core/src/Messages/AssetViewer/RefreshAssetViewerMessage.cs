using WaveEditor.Core.Services.Interfaces;

namespace WaveEditor.Core.Messages.AssetViewer
{
    /// <summary>
    /// Message to refresh the list of assets in the asset viewer
    /// </summary>
    public class RefreshAssetViewerMessage : IMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RefreshAssetViewerMessage" /> class.
        /// </summary>
        public RefreshAssetViewerMessage()
        {
        }
    }
}
