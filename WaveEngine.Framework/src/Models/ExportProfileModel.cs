/*
 * Shared export settings (profile, export type, zip flag) stored as attributes; sound and texture
 * profiles extend it.
 */
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("ExportProfile")]
    public class ExportProfileModel
    {
        [XmlAttribute]
        public string Profile;

        [XmlAttribute]
        public string ExportType;

        [XmlAttribute]
        public bool ZipCompress;
    }
}
