/*
 * Message carrying one exporter AssetOutput, set by the constructor.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Exporter.Utils;

namespace WaveEditor.Core.Messages
{
    public class RefreshAssetMessage : IMessage
    {
        public AssetOutput Asset;

        public RefreshAssetMessage(AssetOutput asset)
        {
            this.Asset = asset;
        }
    }
}
