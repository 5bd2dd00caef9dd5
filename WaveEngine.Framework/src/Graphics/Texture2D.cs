/*
 * Two-dimensional texture that either reads its binary asset format or decodes an image stream. It
 * fills the jagged Data array as [face][mip level] with a single face, then passes itself to the
 * device's texture manager for upload. The device used for loading is stored so that Unload and
 * GetData go back to the same manager. Scalable anchors and a content area come from the asset
 * when present and are empty otherwise.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics
{
    [DataContract(Namespace = "WaveEngine.Components.Graphics")]
    public sealed class Texture2D : Texture, ILoadable<GraphicsDevice>, ILoadable
    {
        private GraphicsDevice graphics;
        
        public Version ReaderVersion
        {
            get { return new Version(1, 0, 0, 0); }
        }

        /// <summary>
        /// Gets or sets the horizontal scalable anchors.
        /// </summary>
        /// <value>
        /// The horizontal scalable anchors.
        /// </value>
        [DataMember]
        public Point[] HorizontalScalableAnchors { get; set; }

        /// <summary>
        /// Gets or sets the vertical scalable anchors.
        /// </summary>
        /// <value>
        /// The vertical scalable anchors.
        /// </value>
        [DataMember]
        public Point[] VerticalScalableAnchors { get; set; }

        /// <summary>
        /// Gets or sets the content area.
        /// </summary>
        /// <value>
        /// The content area.
        /// </value>
        [DataMember]
        public Rectangle ContentArea { get; set; }

        internal GraphicsDevice Graphics
        { 
            get { return this.graphics; } 
            set { this.graphics = value; } 
        }

        /// <summary>
        /// Explicit interface member that forwards to the base Texture's AssetPath, so both views
        /// share one value.
        /// </summary>
        string ILoadable.AssetPath
        {
            get { return base.AssetPath; }
            set { base.AssetPath = value; }
        }

        public Texture2D()
        {
            // The constructor takes the default device from the services; Load and FromFile
            // replace it with the device they are given.
            this.graphics = WaveServices.GraphicsDevice;
        }

        public static Texture2D FromFile(GraphicsDevice graphicsDevice, Stream imageStream)
        {
            // A null or unreadable stream fails here with ArgumentException, before any decoding
            // starts.
            if (imageStream == null || !imageStream.CanRead)
            {
                throw new ArgumentException("Invalid parameter. Stream must be readable", "imageStream");
            }

            Texture2D texture = new Texture2D();
            var width = 0;
            var height = 0;
            // GetRGBABytes reports the decoded size through the out parameters. Size, format and
            // pixel data are set only when both values come back positive, and the upload below
            // runs in either case.
            var pixels = WaveServices.Storage.GetRGBABytes(imageStream, out width, out height);

            if (width > 0 && height > 0)
            {
                texture.Width = width;
                texture.Height = height;
                texture.Format = PixelFormat.R8G8B8A8;
                texture.Levels = 1;
                // One face with one level holds the decoded RGBA bytes, matching the R8G8B8A8
                // format set above.
                texture.Data = new byte[1][][];
                texture.Data[0] = new byte[1][];
                texture.Data[0][0] = pixels;
            }

            texture.Graphics = graphicsDevice;
            graphicsDevice.Textures.UploadTexture(texture);
            return texture;
        }

        public void Load(GraphicsDevice graphicsDevice, Stream stream)
        {
            this.graphics = graphicsDevice;
            
            // Fields are read in the asset's order: format, width and height, an optional scalable
            // block, ten sampler values, the level count, and then each level as a length-prefixed
            // byte block.
            using (BinaryReader reader = new BinaryReader(stream))
            {
                this.Type = TextureType.Texture2D;
                this.Format = (PixelFormat)reader.ReadInt32();
                this.Width = reader.ReadInt32();
                this.Height = reader.ReadInt32();

                //// Reads the scalable contents information
                bool containsScalableInfo = reader.ReadBoolean();
                if (containsScalableInfo)
                {
                    this.HorizontalScalableAnchors = new Point[reader.ReadInt32()];
                    for (int counter = 0; counter < this.HorizontalScalableAnchors.Length; counter++)
                    {
                        this.HorizontalScalableAnchors[counter] = reader.ReadPoint();
                    }

                    this.VerticalScalableAnchors = new Point[reader.ReadInt32()];
                    for (int counter = 0; counter < this.VerticalScalableAnchors.Length; counter++)
                    {
                        this.VerticalScalableAnchors[counter] = reader.ReadPoint();
                    }

                    this.ContentArea = reader.ReadRectangle();
                }
                else
                {
                    // Without scalable info, the anchors become empty arrays and the area becomes
                    // Rectangle.Empty, so none of them is null after Load.
                    this.HorizontalScalableAnchors = new Point[0];
                    this.VerticalScalableAnchors = new Point[0];
                    this.ContentArea = Rectangle.Empty;
                }

                this.SamplerState.AddressU = (TextureAddressMode)reader.ReadInt32();
                this.SamplerState.AddressV = (TextureAddressMode)reader.ReadInt32();
                this.SamplerState.AddressW = (TextureAddressMode)reader.ReadInt32();
                // The border color is stored as one packed 32-bit value and passed to the Color
                // constructor.
                this.SamplerState.BorderColor = new Color(reader.ReadUInt32());
                this.SamplerState.ComparisonFunc = (ComparisonFunction)reader.ReadInt32();

                // Filter no son flags
                this.SamplerState.Filter = (TextureFilter)reader.ReadInt32();
                this.SamplerState.MaxAnisotropy = reader.ReadInt32();
                this.SamplerState.MaxLOD = reader.ReadSingle();
                this.SamplerState.MinLOD = reader.ReadSingle();
                this.SamplerState.MipLODBias = reader.ReadSingle();
                this.Levels = reader.ReadInt32();

                this.Data = new byte[1][][];
                // The mip levels are read in order as a length followed by that many bytes. For
                // example, Levels 3 reads three blocks into Data[0][0] through Data[0][2].
                this.Data[0] = new byte[this.Levels][];
                for (int j = 0; j < this.Levels; j++)
                {
                    int dataLength = reader.ReadInt32();
                    this.Data[0][j] = reader.ReadBytes(dataLength);
                }

                // Upload texture
                graphicsDevice.Textures.UploadTexture(this);
            }
        }

        public override void Unload()
        {
            // Destruction goes through the device stored by the constructor, Load or FromFile.
            this.graphics.Textures.DestroyTexture(this);
        }

        public override Color[] GetData()
        {
            // Pixel colors are read back through the same device's texture manager.
            return this.graphics.Textures.GetData(this);
        }
    }
}
