/*
 * Message pairing an asset view model with a 2D mouse position, both stored unchanged by the
 * constructor.
 */
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Core.ViewModels;
using WaveEngine.Common.Math;

namespace WaveEditor.Core.Messages
{
    public class LoadAssetMessage : IMessage
    {
        public AssetVM Asset;
        public Vector2 MousePosition;

        public LoadAssetMessage(AssetVM asset, Vector2 mousePosition)
        {
            this.Asset = asset;
            this.MousePosition = mousePosition;
        }
    }
}
