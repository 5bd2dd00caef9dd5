namespace WaveEngine.Components.Toolkit
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws the entity's text at its 2D transform (position, rotation, scale, draw order),
    /// around the text's origin, in a render layer's sprite batch.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Toolkit")]
    public class TextRenderer2D : Drawable2D
    {
        private static int instances;

        /// <summary>
        /// The transform.
        /// </summary>
        [RequiredComponent(false)]
        protected Transform2D transform;

        /// <summary>
        /// The text.
        /// </summary>
        [RequiredComponent]
        protected TextComponent text;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextRenderer2D"/> class, in the alpha
        /// layer.
        /// </summary>
        public TextRenderer2D()
            : base("TextRenderer2D" + instances++, DefaultLayers.Alpha)
        {
        }

        /// <summary>
        /// Queues the text in the layer's sprite batch.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            if (string.IsNullOrEmpty(this.text.Text))
            {
                return;
            }

            Vector2 origin = this.text.Origin * this.text.Size;
            this.layer.SpriteBatch.DrawString(this.text.Font, this.text.Text, this.transform.Position, this.text.Foreground, this.transform.Rotation, origin, this.transform.Scale, default(SpriteEffects), this.transform.DrawOrder);
        }

        /// <summary>
        /// Sets the transform's rectangle to the text's size.
        /// </summary>
        protected override void RefreshBoundingBox()
        {
            Vector2 size = this.text.Size;
            this.transform.Rectangle = new RectangleF(0, 0, size.X, size.Y);
        }
    }
}
