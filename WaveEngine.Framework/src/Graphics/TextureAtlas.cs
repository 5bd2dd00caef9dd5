using System;
using System.IO;
using System.Collections.Generic;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Managers;
using WaveEngine.Common;
using WaveEngine.Framework.Services;
using System.Xml.Serialization;
using WaveEngine.Common.IO;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics
{
	/// <summary>
	/// Texture atlas made of a texture and its named sprite rectangles.
	/// </summary>
	public sealed class TextureAtlas : ILoadable<GraphicsDevice>            
	{
		/// <summary>
		/// Gets or sets the content of the atlas.
		/// </summary>
		/// <value>
		/// The content.
		/// </value>
		public Dictionary<string, Rectangle> SpriteRectangles { get; set; }

		/// <summary>
		/// Gets or sets the texture.
		/// </summary>
		/// <value>
		/// The texture.
		/// </value>
		public Texture2D Texture { get; set; }
        
        /// <summary>
        /// Gets or sets the asset path.
        /// </summary>
        /// <value>
        /// The asset path.
        /// </value>
        public string AssetPath { get; set; }

        /// <summary>
        /// Gets the reader version.
        /// </summary>
        /// <value>
        /// The reader version.
        /// </value>
        public Version ReaderVersion
        {
            get { return new Version(1, 0, 0, 0); }
        }

        /// <summary>
        /// Loads the specified graphics device.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        /// <param name="stream">stream</param>
        public void Load(GraphicsDevice graphicsDevice, Stream stream)
        {
            // Disposing the reader also closes the passed stream, so the caller cannot reuse it
            // after Load returns.
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // A fresh dictionary is created each load, replacing any earlier contents rather
                // than merging with them.
                this.SpriteRectangles = new Dictionary<string, Rectangle>();
                // Layout: an Int32 count, then per sprite a length-prefixed name and four Int32
                // values x, y, width, height; a zero count yields an empty atlas.
                var contentSize = reader.ReadInt32();
                for (int i = 0; i < contentSize; i++)
                {
                    var key = reader.ReadString();
                    var x = reader.ReadInt32();
                    var y = reader.ReadInt32();
                    var w = reader.ReadInt32();
                    var h = reader.ReadInt32();
                    // Add throws on a repeated sprite name, so a stream with duplicate keys fails
                    // the whole load.
                    this.SpriteRectangles.Add(key, new Rectangle(x, y, w, h));
                }

                // The texture data follows the rectangle table in the same stream, so the table
                // must be read first to leave the stream positioned at the texture.
                this.Texture = new Texture2D();
                this.Texture.Load(graphicsDevice, stream);
            }
        }

        /// <summary>
        /// Unloads the texture atlas.
        /// </summary>
        public void Unload()
		{
			// Throws if Load has not run, since both Texture and SpriteRectangles are only set
			// there.
			this.Texture.Unload();
			this.SpriteRectangles.Clear();
		}
	}
}
