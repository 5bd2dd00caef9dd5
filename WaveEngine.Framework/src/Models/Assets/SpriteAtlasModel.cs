/*
 * Describes a sprite atlas asset for data-contract serialization, with one list of texture profile
 * models added to the AssetElement base.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Models.Profiles;

namespace WaveEngine.Framework.Models.Assets
{
    /// <summary>
    /// Serialized data is matched by this contract name and namespace rather than the class name,
    /// so changing either stops previously saved atlases from deserializing.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Models.Assets", Name = "SpriteAtlas")]
    public class SpriteAtlasModel : AssetElement
    {
        /// <summary>
        /// The list of profiles
        /// </summary>
        [DataMember]       
        public List<TextureProfileModel> Profiles;
    }
}
