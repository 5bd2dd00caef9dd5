/*
 * XML shapes for a texture atlas. The root element's attributes give the image path and size, and
 * each sprite child gives a named rectangle inside that image through its n, x, y, w and h
 * attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WaveEngine.Framework.Models.Assets
{
    [XmlType("TextureAtlas")]
    public class TexturePackerModel
    {
        [XmlAttribute("imagePath")]
        public string ImagePath { get; set; }

        [XmlAttribute("width")]
        public int Width { get; set; }

        [XmlAttribute("height")]
        public int Height { get; set; }

        /// <summary>
        /// XmlElement makes sprites direct children of the atlas element, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("sprite")]
        public List<TexturePackerSpriteModel> Sprites { get; set; }
    }

    [XmlType("sprite")]
    public class TexturePackerSpriteModel
    {
        [XmlAttribute("n")]
        public string Name { get; set; }

        [XmlAttribute("x")]
        public int X { get; set; }

        [XmlAttribute("y")]
        public int Y { get; set; }

        [XmlAttribute("w")]
        public int Width { get; set; }

        [XmlAttribute("h")]
        public int Height { get; set; }
    }
}
