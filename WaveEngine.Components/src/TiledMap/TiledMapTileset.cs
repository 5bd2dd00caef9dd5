namespace WaveEngine.Components.TiledMap
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// A tileset of a tiled map: one image cut into tiles of one size, numbered from
    /// <see cref="FirstGid"/> row by row.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.TiledMap")]
    public class TiledMapTileset
    {
        /// <summary>
        /// Gets or sets the global id of the first tile.
        /// </summary>
        [DataMember]
        public uint FirstGid { get; set; }

        /// <summary>
        /// Gets or sets the width of a tile, in pixels.
        /// </summary>
        [DataMember]
        public int TileWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of a tile, in pixels.
        /// </summary>
        [DataMember]
        public int TileHeight { get; set; }

        /// <summary>
        /// Gets or sets the pixels between two tiles of the image.
        /// </summary>
        [DataMember]
        public int Spacing { get; set; }

        /// <summary>
        /// Gets or sets the pixels around the tiles of the image.
        /// </summary>
        [DataMember]
        public int Margin { get; set; }

        /// <summary>
        /// Gets or sets the number of tiles in a row of the image.
        /// </summary>
        [DataMember]
        public int Columns { get; set; }

        /// <summary>
        /// Gets or sets the path of the image's exported texture.
        /// </summary>
        [DataMember]
        public string TexturePath { get; set; }

        /// <summary>
        /// Gets or sets the texture, loaded when the map starts.
        /// </summary>
        public Texture2D Texture { get; set; }

        /// <summary>
        /// Gets the part of the image that holds a tile.
        /// </summary>
        /// <param name="gid">The global id of the tile, without flip flags.</param>
        /// <returns>The rectangle, in pixels.</returns>
        public Rectangle SourceRectangle(uint gid)
        {
            int id = (int)(gid - this.FirstGid);
            int column = id % this.Columns;
            int row = id / this.Columns;
            return new Rectangle(this.Margin + (column * (this.TileWidth + this.Spacing)), this.Margin + (row * (this.TileHeight + this.Spacing)), this.TileWidth, this.TileHeight);
        }
    }
}
