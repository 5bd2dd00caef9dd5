/*
 * Sound entry holding a list of sound export profiles.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("Sound")]
    public class SoundModel : AssetElement
    {
        [XmlArray]
        public List<SoundProfileModel> Profiles;
    }
}
