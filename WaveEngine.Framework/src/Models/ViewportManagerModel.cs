/*
 * Viewport manager settings as XML attributes: an enabled flag, width, height and a stretch mode
 * held as a string.
 */
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models
{
    [XmlType("ViewportManager")]
    public class ViewportManagerModel
    {
        [XmlAttribute]
        public bool Enabled;

        [XmlAttribute]
        public int Width;

        [XmlAttribute]
        public int Height;

        [XmlAttribute]
        public string Stretch;
    }
}
