/*
 * Sprite atlas entry that uses the same texture export profiles as textures.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("SpriteAtlas")]
    public class SpriteAtlasModel : AssetElement
    {
        [XmlArray]
        public List<TextureProfileModel> Profiles;
    }    
}
