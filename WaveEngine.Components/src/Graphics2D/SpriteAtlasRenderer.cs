namespace WaveEngine.Components.Graphics2D
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws the sprite of the entity's sprite atlas at its 2D transform in a render layer.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics2D")]
    public class SpriteAtlasRenderer : Drawable2D
    {
        private static int instances;

        /// <summary>
        /// The transform.
        /// </summary>
        [RequiredComponent(false)]
        protected Transform2D transform;

        /// <summary>
        /// The sprite atlas.
        /// </summary>
        [RequiredComponent]
        protected SpriteAtlas atlas;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteAtlasRenderer"/> class.
        /// </summary>
        /// <param name="layerId">The id of the render layer.</param>
        public SpriteAtlasRenderer(int layerId)
            : base("SpriteAtlasRenderer" + instances++, layerId)
        {
        }

        /// <summary>
        /// Queues the sprite in the layer's sprite batch.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            Texture2D texture = this.atlas.SpriteSheet?.Texture;
            if (texture == null)
            {
                return;
            }

            Color color = Color.White;
            Vector2 origin = this.transform.Origin;
            Matrix world = this.transform.WorldTransform;
            this.layer.SpriteBatch.Draw(texture, this.atlas.SourceRectangle, ref color, ref origin, default(SpriteEffects), ref world, this.transform.DrawOrder);
        }

        /// <summary>
        /// Sets the transform's rectangle to the sprite's size.
        /// </summary>
        protected override void RefreshBoundingBox()
        {
            Rectangle source = this.atlas.SourceRectangle;
            this.transform.Rectangle = new RectangleF(0, 0, source.Width, source.Height);
        }
    }
}
