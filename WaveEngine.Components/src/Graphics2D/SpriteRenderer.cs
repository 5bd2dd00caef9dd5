namespace WaveEngine.Components.Graphics2D
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws the entity's sprite at its 2D transform (origin, draw order) in a render layer.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics2D")]
    public class SpriteRenderer : Drawable2D
    {
        private static int instances;

        /// <summary>
        /// The transform.
        /// </summary>
        [RequiredComponent(false)]
        protected Transform2D transform;

        /// <summary>
        /// The sprite.
        /// </summary>
        [RequiredComponent]
        protected Sprite sprite;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteRenderer"/> class, in the alpha
        /// layer.
        /// </summary>
        public SpriteRenderer()
            : this(DefaultLayers.Alpha)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteRenderer"/> class.
        /// </summary>
        /// <param name="layerId">The id of the render layer.</param>
        public SpriteRenderer(int layerId)
            : base("SpriteRenderer" + instances++, layerId)
        {
        }

        /// <summary>
        /// Queues the sprite in the layer's sprite batch.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            if (this.sprite.Texture == null)
            {
                return;
            }

            Color color = this.sprite.TintColor;
            Vector2 origin = this.transform.Origin;
            Matrix world = this.transform.WorldTransform;
            this.layer.SpriteBatch.Draw(this.sprite.Texture, null, ref color, ref origin, default(SpriteEffects), ref world, this.transform.DrawOrder);
        }

        /// <summary>
        /// Sets the transform's rectangle to the texture's size.
        /// </summary>
        protected override void RefreshBoundingBox()
        {
            if (this.sprite.Texture != null)
            {
                this.transform.Rectangle = new RectangleF(0, 0, this.sprite.Texture.Width, this.sprite.Texture.Height);
            }
        }
    }
}
