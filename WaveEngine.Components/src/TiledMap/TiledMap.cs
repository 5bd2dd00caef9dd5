namespace WaveEngine.Components.TiledMap
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Linq;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// An orthogonal tiled map, read from a TMX file (its embedded tilesets and its visible tile
    /// layers), and drawn, layer over layer from the entity's position down and to the right, with
    /// the exported textures of the tilesets' images.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.TiledMap")]
    public class TiledMap : Drawable2D
    {
        /// <summary>
        /// The flags of a flipped tile in a global id: horizontally, vertically and diagonally.
        /// </summary>
        private const uint FlipFlags = 0xE0000000;

        /// <summary>
        /// How far behind the layer over it each layer is drawn, so the sprite batch's depth sort
        /// keeps the layers in order.
        /// </summary>
        private const float LayerDepthStep = 0.001f;

        [RequiredComponent]
        private Transform2D transform;

        /// <summary>
        /// Gets or sets the path of the TMX file the map was read from.
        /// </summary>
        [DataMember]
        public string TmxPath { get; set; }

        /// <summary>
        /// Gets or sets the number of columns.
        /// </summary>
        [DataMember]
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the number of rows.
        /// </summary>
        [DataMember]
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the width of a cell, in pixels.
        /// </summary>
        [DataMember]
        public int TileWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of a cell, in pixels.
        /// </summary>
        [DataMember]
        public int TileHeight { get; set; }

        /// <summary>
        /// Gets or sets the tilesets, by ascending first global id.
        /// </summary>
        [DataMember]
        public List<TiledMapTileset> Tilesets { get; set; }

        /// <summary>
        /// Gets or sets the tile layers, from the bottom one up.
        /// </summary>
        [DataMember]
        public List<TiledMapLayer> Layers { get; set; }

        /// <summary>
        /// Reads an orthogonal TMX map: its size, its tilesets and its visible tile layers, whose
        /// data is CSV or base64, the latter raw or zlib or gzip compressed.
        /// </summary>
        /// <param name="stream">The TMX file.</param>
        /// <param name="texturePath">Gives the exported texture of a tileset image, from the image's path as the file names it.</param>
        /// <exception cref="InvalidDataException">The map is not orthogonal, or a tileset or a layer is not in a form read here.</exception>
        public void Load(Stream stream, Func<string, string> texturePath)
        {
            XElement map = XDocument.Load(stream).Root;
            if (map.Name != "map" || (string)map.Attribute("orientation") != "orthogonal")
            {
                throw new InvalidDataException("Only orthogonal TMX maps are read, not a " + map.Attribute("orientation")?.Value + " " + map.Name + ".");
            }

            this.Width = (int)map.Attribute("width");
            this.Height = (int)map.Attribute("height");
            this.TileWidth = (int)map.Attribute("tilewidth");
            this.TileHeight = (int)map.Attribute("tileheight");
            this.Tilesets = map.Elements("tileset").Select(t => ReadTileset(t, texturePath)).OrderBy(t => t.FirstGid).ToList();
            this.Layers = map.Elements("layer").Where(l => (string)l.Attribute("visible") != "0").Select(this.ReadLayer).ToList();
        }

        /// <summary>
        /// Draws the tiles of each layer, each with its tileset's texture; the top layer at the
        /// entity's draw order, each one under it a little behind.
        /// </summary>
        /// <param name="gameTime">The time since the last frame.</param>
        public override void Draw(TimeSpan gameTime)
        {
            Color color = Color.White;
            Vector2 origin = Vector2.Zero;
            Matrix world = this.transform.WorldTransform;
            for (int index = 0; index < this.Layers.Count; index++)
            {
                TiledMapLayer tileLayer = this.Layers[index];
                float depth = this.transform.DrawOrder + ((this.Layers.Count - 1 - index) * LayerDepthStep);
                for (int cell = 0; cell < tileLayer.Tiles.Length; cell++)
                {
                    uint gid = tileLayer.Tiles[cell] & ~FlipFlags;
                    TiledMapTileset tileset = this.Tilesets.LastOrDefault(t => t.FirstGid <= gid);
                    if (gid == 0 || tileset?.Texture == null)
                    {
                        continue;
                    }

                    var effects = (SpriteEffects)((tileLayer.Tiles[cell] >> 31) | ((tileLayer.Tiles[cell] >> 29) & 2));
                    Matrix tile = Matrix.CreateTranslation((cell % this.Width) * this.TileWidth, ((cell / this.Width) * this.TileHeight) + this.TileHeight - tileset.TileHeight, 0) * world;
                    this.layer.SpriteBatch.Draw(tileset.Texture, tileset.SourceRectangle(gid), ref color, ref origin, effects, ref tile, depth);
                }
            }
        }

        /// <summary>
        /// Loads the textures of the tilesets.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            foreach (TiledMapTileset tileset in this.Tilesets)
            {
                tileset.Texture = this.Assets.LoadAsset<Texture2D>(tileset.TexturePath);
            }
        }

        /// <summary>
        /// Sets the default values: an empty map.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Tilesets = new List<TiledMapTileset>();
            this.Layers = new List<TiledMapLayer>();
        }

        /// <summary>
        /// Gives the transform the size of the map, as the editor picks by it.
        /// </summary>
        protected override void RefreshBoundingBox()
        {
            this.transform.Rectangle = new RectangleF(0, 0, this.Width * this.TileWidth, this.Height * this.TileHeight);
        }

        private static TiledMapTileset ReadTileset(XElement tileset, Func<string, string> texturePath)
        {
            XElement image = tileset.Element("image");
            if (image == null)
            {
                throw new InvalidDataException("The tileset " + ((string)tileset.Attribute("source") ?? (string)tileset.Attribute("name")) + " is not embedded in the map with one image.");
            }

            int tileWidth = (int)tileset.Attribute("tilewidth");
            int spacing = (int?)tileset.Attribute("spacing") ?? 0;
            int margin = (int?)tileset.Attribute("margin") ?? 0;
            return new TiledMapTileset
            {
                FirstGid = (uint)tileset.Attribute("firstgid"),
                TileWidth = tileWidth,
                TileHeight = (int)tileset.Attribute("tileheight"),
                Spacing = spacing,
                Margin = margin,
                Columns = (int?)tileset.Attribute("columns") ?? (((int)image.Attribute("width") - (2 * margin) + spacing) / (tileWidth + spacing)),
                TexturePath = texturePath((string)image.Attribute("source")),
            };
        }

        private static byte[] Decompress(byte[] data, string compression)
        {
            Stream stream;
            switch (compression)
            {
                case null: return data;
                case "zlib": stream = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress); break;
                case "gzip": stream = new GZipStream(new MemoryStream(data), CompressionMode.Decompress); break;
                default: throw new InvalidDataException("Tile data compressed with " + compression + " is not read.");
            }

            using (var result = new MemoryStream())
            {
                using (stream)
                {
                    stream.CopyTo(result);
                }

                return result.ToArray();
            }
        }

        private TiledMapLayer ReadLayer(XElement layer)
        {
            XElement data = layer.Element("data");
            string name = (string)layer.Attribute("name");
            string encoding = (string)data?.Attribute("encoding");
            uint[] tiles;
            if (encoding == "csv")
            {
                tiles = data.Value.Split(new[] { ',', ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray();
            }
            else if (encoding == "base64")
            {
                byte[] bytes = Decompress(Convert.FromBase64String(data.Value.Trim()), (string)data.Attribute("compression"));
                tiles = Enumerable.Range(0, bytes.Length / 4).Select(i => BitConverter.ToUInt32(bytes, i * 4)).ToArray();
            }
            else
            {
                throw new InvalidDataException("The layer " + name + " has no CSV or base64 tile data.");
            }

            if (tiles.Length != this.Width * this.Height)
            {
                throw new InvalidDataException("The layer " + name + " has " + tiles.Length + " tiles, not " + this.Width + " by " + this.Height + ".");
            }

            return new TiledMapLayer { Name = name, Tiles = tiles };
        }
    }
}
