/*
 * Texture export profile that adds scaling type and percentage, mipmap generation, premultiplied
 * alpha, antialias type and output format to the shared profile attributes.
 */
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models 
{
    [XmlType("TextureProfile")]
    public class TextureProfileModel : ExportProfileModel
    {        
        [XmlAttribute]
        public string ScalingType;

        [XmlAttribute]
        public float ScaledPercentage;

        [XmlAttribute]
        public bool GenerateMipMaps;

        [XmlAttribute]
        public bool PremultipliedAlpha;

        [XmlAttribute]
        public string AntialiasType;

        [XmlAttribute]
        public string OutputFormat;
    }
}
