namespace WaveEngine.Components.Graphics2D
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// A texture shown in the 3D world always facing the camera, tinted by a colour; a billboard
    /// renderer draws it at the entity's 3D position.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics2D")]
    public class Billboard : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Billboard"/> class.
        /// </summary>
        /// <param name="texture">The texture.</param>
        public Billboard(Texture2D texture)
        {
            this.Texture = texture;
        }

        /// <summary>
        /// Gets or sets the path of the texture, loaded when the component starts if no texture
        /// was given: from the global assets when <see cref="IsGlobalAsset"/> is set, else from
        /// the scene's.
        /// </summary>
        [DataMember]
        [RenderPropertyAsAsset(AssetType.Texture)]
        public string TexturePath { get; set; }

        /// <summary>
        /// Gets or sets the texture.
        /// </summary>
        public Texture2D Texture { get; set; }

        /// <summary>
        /// Gets or sets the colour the texture is multiplied by.
        /// </summary>
        [DataMember]
        public Color TintColor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the texture belongs to the global assets, so
        /// it outlives the scene.
        /// </summary>
        [DataMember]
        public bool IsGlobalAsset { get; set; }

        /// <summary>
        /// Sets the default values: an untinted billboard.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.TintColor = Color.White;
        }

        /// <summary>
        /// Loads the texture from its path when none was given.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            if (this.Texture == null && !string.IsNullOrEmpty(this.TexturePath))
            {
                this.Texture = (this.IsGlobalAsset ? WaveServices.Assets.Global : this.Assets).LoadAsset<Texture2D>(this.TexturePath);
            }
        }
    }
}
