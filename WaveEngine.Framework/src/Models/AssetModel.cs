/*
 * Serializable record of one asset: its element, thumbnail bytes, version and raw flag, plus the
 * Id inherited from FileModel.
 */
using System;
using System.Runtime.Serialization;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Models
{
    [DataContract(Name = "Asset", Namespace = "WaveEngine.Framework.Models")]
    public class AssetModel : FileModel
    {
        public AssetModel()
        {
            // Overwrites the GUID the base constructor already set, so each new asset gets a fresh
            // Id either way.
            this.Id = Guid.NewGuid().ToString();
            this.Version = new Version(1, 0, 0, 0);
            this.AsRaw = false;
        }

        [DataMember]
        public Version Version;

        [DataMember]
        public WaveEngine.Framework.Models.Assets.AssetElement Asset { get; set; }

        [DataMember]
        public byte[] Thumbnail { get; set; }

        [DataMember]
        public bool AsRaw { get; set; }
    }
}
