namespace WaveEngine.Framework.Resources
{
    using System.IO;
    using System.Reflection;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.IO;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Resources embedded in the framework assembly, loaded on first use.
    /// </summary>
    public static class StaticResources
    {
        /// <summary>
        /// The name of the embedded default font, an exported sprite font.
        /// </summary>
        private const string DefaultSpriteFontResource = "WaveEngine.Framework.Resources.DefaultSpriteFont.wpk";

        /// <summary>
        /// The default font, once loaded.
        /// </summary>
        private static SpriteFont defaultSpriteFont;

        /// <summary>
        /// The white pixel texture, once created.
        /// </summary>
        private static Texture2D whitePixel;

        /// <summary>
        /// Gets a texture of one opaque white pixel, for flat colored sprites.
        /// </summary>
        public static Texture2D WhitePixel
        {
            get
            {
                if (whitePixel == null)
                {
                    var texture = new Texture2D
                    {
                        Width = 1,
                        Height = 1,
                        Format = PixelFormat.R8G8B8A8,
                        Levels = 1,
                        Data = new[] { new[] { new byte[] { 255, 255, 255, 255 } } },
                    };
                    WaveServices.GraphicsDevice.Textures.UploadTexture(texture);
                    whitePixel = texture;
                }

                return whitePixel;
            }
        }

        /// <summary>
        /// Gets the default font of the framework, which the diagnostics are written with; null
        /// when the assembly holds no such resource.
        /// </summary>
        public static SpriteFont DefaultSpriteFont
        {
            get
            {
                if (defaultSpriteFont == null)
                {
                    Assembly assembly = typeof(StaticResources).GetTypeInfo().Assembly;
                    using (Stream stream = ResourceLoader.GetEmbeddedResourceStream(assembly, DefaultSpriteFontResource))
                    {
                        if (stream != null)
                        {
                            var font = new SpriteFont();
                            font.Load(WaveServices.GraphicsDevice, stream);
                            defaultSpriteFont = font;
                        }
                    }
                }

                return defaultSpriteFont;
            }
        }
    }
}
