namespace WaveEngine.Components.UI
{
    using System.Runtime.Serialization;
    using WaveEngine.Common.Math;
    using WaveEngine.Components.Graphics2D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.UI;

    /// <summary>
    /// Places an image in the rectangle the layout gives it, by its alignments; stretched
    /// alignments fill the rectangle.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.UI")]
    public class ImageControl : Control
    {
        [RequiredComponent]
        private Transform2D transform;

        [RequiredComponent]
        private Sprite sprite;

        private Vector2 desiredSize;

        /// <summary>
        /// Takes the texture's size.
        /// </summary>
        /// <param name="availableSize">The size available.</param>
        public override void Measure(Vector2 availableSize)
        {
            this.desiredSize = this.sprite.Texture != null ? new Vector2(this.sprite.Texture.Width, this.sprite.Texture.Height) : Vector2.Zero;
        }

        /// <summary>
        /// Places (and, when stretched, scales) the image in the rectangle.
        /// </summary>
        /// <param name="finalSize">The rectangle given.</param>
        public override void Arrange(RectangleF finalSize)
        {
            float width = this.HorizontalAlignment == HorizontalAlignment.Stretch ? finalSize.Width : this.desiredSize.X;
            float height = this.VerticalAlignment == VerticalAlignment.Stretch ? finalSize.Height : this.desiredSize.Y;

            float x = finalSize.X;
            if (this.HorizontalAlignment == HorizontalAlignment.Center)
            {
                x += (finalSize.Width - width) / 2;
            }
            else if (this.HorizontalAlignment == HorizontalAlignment.Right)
            {
                x += finalSize.Width - width;
            }

            float y = finalSize.Y;
            if (this.VerticalAlignment == VerticalAlignment.Center)
            {
                y += (finalSize.Height - height) / 2;
            }
            else if (this.VerticalAlignment == VerticalAlignment.Bottom)
            {
                y += finalSize.Height - height;
            }

            this.transform.Position = new Vector2(x, y);
            this.transform.Scale = new Vector2(
                this.desiredSize.X > 0 ? width / this.desiredSize.X : 1,
                this.desiredSize.Y > 0 ? height / this.desiredSize.Y : 1);
        }

        /// <summary>
        /// Places the image in the scene's virtual screen when it starts.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.Measure(Vector2.Zero);
            this.Arrange(this.Owner.Scene.VirtualScreenManager.VirtualScreenRectangle);
        }
    }
}
