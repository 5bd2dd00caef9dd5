/*
 * Message naming which kind of asset to create, chosen from the six kinds of the nested AssetTypes
 * enum.
 */
using WaveEngine.Framework.Services;

namespace WaveEditor.Core.Messages
{
    using WaveEditor.Core.Services.Interfaces;

    public class CreateAssetMessage : IMessage
    {
        public AssetTypes AssetType;

        public CreateAssetMessage(AssetTypes assetType)
        {
            this.AssetType = assetType;
        }

        /// <summary>
        /// Members take the default values 0 to 5 in declared order, so Font is 0 and Material is
        /// 5.
        /// </summary>
        public enum AssetTypes
        {
            Font,
            Cubemap,
            SpriteSheet,
            Folder,
            Scene,
            Material
        }
    }
}
