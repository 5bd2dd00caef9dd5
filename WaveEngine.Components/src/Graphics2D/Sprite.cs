namespace WaveEngine.Components.Graphics2D
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// The texture of a 2D entity, tinted by a colour; a sprite renderer draws it.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics2D")]
    public class Sprite : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Sprite"/> class, with no texture yet.
        /// </summary>
        public Sprite()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sprite"/> class, with a texture loaded
        /// from a path when the component starts.
        /// </summary>
        /// <param name="texturePath">The texture path.</param>
        public Sprite(string texturePath)
        {
            this.TexturePath = texturePath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sprite"/> class, with a texture (a loaded
        /// texture or a render target).
        /// </summary>
        /// <param name="texture">The texture.</param>
        public Sprite(Texture texture)
        {
            this.Texture = texture;
        }

        /// <summary>
        /// The path of the texture.
        /// </summary>
        [DataMember(Name = "TexturePath")]
        private string texturePath;

        /// <summary>
        /// Gets or sets the path of the texture; another path, once the component has started,
        /// loads that texture (none for an empty path).
        /// </summary>
        [RenderPropertyAsAsset(AssetType.Texture)]
        public string TexturePath
        {
            get
            {
                return this.texturePath;
            }

            set
            {
                if (this.texturePath != value)
                {
                    this.texturePath = value;
                    if (this.isInitialized)
                    {
                        this.Texture = string.IsNullOrEmpty(value) ? null : this.Assets.LoadAsset<Texture2D>(value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the texture.
        /// </summary>
        public Texture Texture { get; set; }

        /// <summary>
        /// Gets or sets the colour the texture is multiplied by.
        /// </summary>
        [DataMember]
        public Color TintColor { get; set; }

        /// <summary>
        /// Loads the texture from its path when none was given.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            if (this.Texture == null && !string.IsNullOrEmpty(this.TexturePath))
            {
                this.Texture = this.Assets.LoadAsset<Texture2D>(this.TexturePath);
            }
        }

        /// <summary>
        /// Sets the default values: an untinted sprite.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.TintColor = Color.White;
        }
    }
}
