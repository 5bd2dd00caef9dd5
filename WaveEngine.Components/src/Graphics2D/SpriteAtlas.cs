namespace WaveEngine.Components.Graphics2D
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// One sprite of a sprite sheet: the sheet's texture and the rectangle of the named sprite;
    /// a sprite atlas renderer draws it, a 2D animation changes the sprite.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics2D")]
    public class SpriteAtlas : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteAtlas"/> class.
        /// </summary>
        /// <param name="spriteSheetPath">The path of the sprite sheet.</param>
        /// <param name="spriteName">The name of the sprite shown.</param>
        public SpriteAtlas(string spriteSheetPath, string spriteName)
        {
            this.SpriteSheetPath = spriteSheetPath;
            this.SpriteName = spriteName;
        }

        /// <summary>
        /// Gets or sets the path of the sprite sheet.
        /// </summary>
        [DataMember]
        [RenderPropertyAsAsset(AssetType.SpriteSheet)]
        public string SpriteSheetPath { get; set; }

        /// <summary>
        /// Gets or sets the name of the sprite shown.
        /// </summary>
        [DataMember]
        public string SpriteName { get; set; }

        /// <summary>
        /// Gets the sprite sheet, once the component has started.
        /// </summary>
        public SpriteSheet SpriteSheet { get; private set; }

        /// <summary>
        /// Gets the rectangle of the sprite shown in the sheet's texture.
        /// </summary>
        public Rectangle SourceRectangle
        {
            get
            {
                SpriteSheetResource resource;
                return this.SpriteSheet != null && this.SpriteName != null && this.SpriteSheet.SpriteDictionary.TryGetValue(this.SpriteName, out resource) ? resource.Rectangle : Rectangle.Empty;
            }
        }

        /// <summary>
        /// Loads the sprite sheet.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.SpriteSheet = this.Assets.LoadAsset<SpriteSheet>(this.SpriteSheetPath);
        }
    }
}
