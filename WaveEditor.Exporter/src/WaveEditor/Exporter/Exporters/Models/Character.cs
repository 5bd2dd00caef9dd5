/*
 * XML serialization shapes for font metrics: a fontMetrics root holding character elements, each
 * with a key attribute and x, y, width and height child elements.
 */
using System.Xml.Serialization;

namespace WaveEditor.Exporter.Exporters.Models
{
    public class Character
    {
        [XmlAttribute(AttributeName="key")]
        public int Key;

        [XmlElement(ElementName="x")]
        public int X;

        [XmlElement(ElementName="y")]
        public int Y;

        [XmlElement(ElementName="width")]
        public int Width;

        [XmlElement(ElementName="height")]
        public int Height;
    }

    [XmlRoot("fontMetrics")]
    public class FontMetrics
    {
        [XmlElement(ElementName="character")]
        public Character[] Characters;
    }
}
