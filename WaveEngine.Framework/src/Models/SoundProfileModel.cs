/*
 * Sound export profile that adds channel format, audio quality and a generate flag to the shared
 * profile attributes.
 */
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("SoundProfile")]
    public class SoundProfileModel : ExportProfileModel
    {
        [XmlAttribute]
        public string ChannelFormat;
        
        [XmlAttribute]
        public string AudioQuality;        

        [XmlAttribute]
        public bool Generate;
    }
}
