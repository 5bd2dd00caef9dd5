/*
 * Builds small TMX documents as strings, reads each through the tiled map's Load from a UTF-8
 * memory stream, and checks either the tiles and tileset it reads or the InvalidDataException it
 * throws. Map always makes a 2 by 2 orthogonal map with one 16 by 16 tileset, and each test
 * supplies the tileset's image element and the layer's data element. Load passes a resolver that
 * turns an image name into a Content path ending in .wpk. Base64 and the zlib helper produce the
 * encoded layer data.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using WaveEngine.Common.Math;
using WaveEngine.Components.TiledMap;
using WaveEngine.Tests.EditorViewport;
using Xunit;

namespace WaveEngine.Tests.Components
{
    /// <summary>
    /// The reading of TMX maps by the tiled map component: the encodings of its layers, where its
    /// tiles lie in a tileset image, and the maps it refuses.
    /// </summary>
    public class TiledMapTests
    {
        /// <summary>
        /// The tiles 1, 2, 0 and a horizontally flipped 3, in each encoding TMX writes.
        /// </summary>
        [Theory]
        [InlineData("csv", null)]
        [InlineData("base64", null)]
        [InlineData("base64", "zlib")]
        [InlineData("base64", "gzip")]
        public void EachEncodingOfALayerGivesItsTiles(string encoding, string compression)
        {
            // 0x80000003 is tile 3 with the top bit set, which TMX uses for a horizontal flip; the
            // assertion expects Tiles to keep the raw value with the flag still in it.
            uint[] tiles = { 1, 2, 0, 0x80000003 };
            // CSV is the four numbers joined by commas; zlib data comes from the helper in
            // CreateKindsTests, and plain or gzip base64 comes from Base64 below.
            string data = encoding == "csv" ? string.Join(",", tiles) : compression == "zlib" ? CreateKindsTests.Zlib(tiles) : Base64(tiles, compression == "gzip");
            // The compression attribute is written only when one is given, so the csv and plain
            // base64 cases have no compression attribute at all.
            var map = Load(Map("orthogonal", "<image source=\"tiles.png\" width=\"32\" height=\"32\"/>", "<data encoding=\"" + encoding + "\"" + (compression != null ? " compression=\"" + compression + "\"" : string.Empty) + ">" + data + "</data>"));

            Assert.Equal(tiles, map.Layers.Single().Tiles);
            // The resolver in Load maps "tiles.png" to "Content/tiles.png.wpk", so this shows the
            // tileset's image source went through the resolver.
            Assert.Equal("Content/tiles.png.wpk", map.Tilesets.Single().TexturePath);
        }

        [Fact]
        public void ATileLiesInTheImageAfterTheMarginAndTheSpacingOfTheTilesBeforeIt()
        {
            // Replace adds margin 1 and spacing 3 to every element ending in tileheight="16">,
            // which is the map's element as well as the tileset's.
            var map = Load(Map("orthogonal", "<image source=\"tiles.png\" width=\"37\" height=\"37\"/>", "<data encoding=\"csv\">1,2,3,4</data>").Replace("tileheight=\"16\">", "tileheight=\"16\" margin=\"1\" spacing=\"3\">"));
            TiledMapTileset tileset = map.Tilesets.Single();

            // Two tiles fit across the 37-pixel image: 1 of margin, a 16-pixel tile, 3 of spacing,
            // a second 16-pixel tile, and 1 pixel left over.
            Assert.Equal(2, tileset.Columns);
            // With firstgid 1, tile 4 is the fourth tile, at column 1 and row 1, so x = 1 + 1 ×
            // (16 + 3) = 20, and y works out the same way.
            Assert.Equal(new Rectangle(20, 20, 16, 16), tileset.SourceRectangle(4));
        }

        [Theory]
        [InlineData("isometric", "<image source=\"tiles.png\" width=\"32\" height=\"32\"/>", "<data encoding=\"csv\">1,1,1,1</data>", "Only orthogonal")]
        [InlineData("orthogonal", "", "<data encoding=\"csv\">1,1,1,1</data>", "not embedded")]
        [InlineData("orthogonal", "<image source=\"tiles.png\" width=\"32\" height=\"32\"/>", "<data encoding=\"csv\">1,1,1</data>", "has 3 tiles, not 2 by 2")]
        [InlineData("orthogonal", "<image source=\"tiles.png\" width=\"32\" height=\"32\"/>", "<data><tile gid=\"1\"/></data>", "no CSV or base64")]
        [InlineData("orthogonal", "<image source=\"tiles.png\" width=\"32\" height=\"32\"/>", "<data encoding=\"base64\" compression=\"zstd\">AAAA</data>", "zstd is not read")]
        public void AMapNotReadHereIsRefusedWithItsReason(string orientation, string image, string data, string reason)
        {
            // Each case must fail while loading, and its message must contain the reason fragment
            // given in that case's data.
            var exception = Assert.Throws<InvalidDataException>(() => Load(Map(orientation, image, data)));

            Assert.Contains(reason, exception.Message);
        }

        private static TiledMap Load(string tmx)
        {
            var map = new TiledMap();
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(tmx)))
            {
                map.Load(stream, image => "Content/" + image + ".wpk");
            }

            return map;
        }

        /// <summary>
        /// The layer is 2 by 2, so its data must hold exactly four tiles, and firstgid 1 makes gid
        /// 1 the tileset's first tile.
        /// </summary>
        private static string Map(string orientation, string image, string data)
        {
            return "<map orientation=\"" + orientation + "\" width=\"2\" height=\"2\" tilewidth=\"16\" tileheight=\"16\">"
                + "<tileset firstgid=\"1\" name=\"tiles\" tilewidth=\"16\" tileheight=\"16\">" + image + "</tileset>"
                + "<layer name=\"ground\" width=\"2\" height=\"2\">" + data + "</layer></map>";
        }

        /// <summary>
        /// Each uint becomes four bytes in BitConverter's byte order before it is optionally
        /// gzipped and base64-encoded.
        /// </summary>
        private static string Base64(uint[] tiles, bool gzip)
        {
            byte[] bytes = tiles.SelectMany(BitConverter.GetBytes).ToArray();
            if (gzip)
            {
                using (var result = new MemoryStream())
                {
                    // leaveOpen is true, so disposing the GZipStream finishes the compressed data
                    // but keeps result open for the ToArray that follows.
                    using (var stream = new GZipStream(result, CompressionMode.Compress, true))
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }

                    // ToArray runs after the inner using block has closed, so the bytes include
                    // the end of the gzip stream.
                    bytes = result.ToArray();
                }
            }

            return Convert.ToBase64String(bytes);
        }
    }
}
