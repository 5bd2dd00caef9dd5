namespace WaveEngine.Components.Toolkit
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Resources;

    /// <summary>
    /// The text of an entity, in a font and a colour; a text renderer (2D or 3D) draws it. The
    /// editor frames a 2D text by its origin.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Toolkit")]
    public class TextComponent : Component
    {
        /// <summary>
        /// The font, once loaded.
        /// </summary>
        private SpriteFont font;

        /// <summary>
        /// The path the font was loaded from.
        /// </summary>
        private string loadedFontPath;

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the path of the font asset; empty for the framework's default font.
        /// </summary>
        [DataMember]
        [RenderPropertyAsAsset(AssetType.Font)]
        public string FontPath { get; set; }

        /// <summary>
        /// Gets or sets the colour of the text.
        /// </summary>
        [DataMember]
        public Color Foreground { get; set; }

        /// <summary>
        /// Gets or sets the origin of the text, as a fraction of its rectangle.
        /// </summary>
        [DataMember]
        public Vector2 Origin { get; set; }

        /// <summary>
        /// Gets the font: the font asset at <see cref="FontPath"/>, loaded again once the path
        /// changes, or the default font when the path is empty.
        /// </summary>
        [DontRenderProperty]
        public SpriteFont Font
        {
            get
            {
                if (this.font == null || this.loadedFontPath != this.FontPath)
                {
                    this.loadedFontPath = this.FontPath;
                    this.font = string.IsNullOrEmpty(this.FontPath) ? StaticResources.DefaultSpriteFont : this.Assets.LoadAsset<SpriteFont>(this.FontPath);
                }

                return this.font;
            }
        }

        /// <summary>
        /// Gets the size of the text in the font, in pixels.
        /// </summary>
        [DontRenderProperty]
        public Vector2 Size
        {
            get { return string.IsNullOrEmpty(this.Text) ? Vector2.Zero : this.Font.MeasureString(this.Text); }
        }

        /// <summary>
        /// Sets the default values: no text, white, centred.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.Text = string.Empty;
            this.Foreground = Color.White;
            this.Origin = Vector2.Center;
        }
    }
}
