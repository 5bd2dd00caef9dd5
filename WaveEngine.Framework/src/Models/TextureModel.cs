/*
 * Texture entry holding a list of texture export profiles, shared with sprite atlases.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("Texture")]
    public class TextureModel : AssetElement
    {
        [XmlArray]
        public List<TextureProfileModel> Profiles;
    }
}
