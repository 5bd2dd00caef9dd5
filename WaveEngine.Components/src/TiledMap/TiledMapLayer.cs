namespace WaveEngine.Components.TiledMap
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A tile layer of a tiled map: the global id of the tile in each cell, row by row from the
    /// top left, 0 for an empty cell; the highest bits flag a flipped tile, as in TMX.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.TiledMap")]
    public class TiledMapLayer
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the tiles, one per cell of the map.
        /// </summary>
        [DataMember]
        public uint[] Tiles { get; set; }
    }
}
