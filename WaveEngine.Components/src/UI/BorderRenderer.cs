namespace WaveEngine.Components.UI
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws the outline of the entity's 2D rectangle, in a colour.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.UI")]
    public class BorderRenderer : Drawable2D
    {
        private static int instances;

        [RequiredComponent(false)]
        private Transform2D transform;

        /// <summary>
        /// Initializes a new instance of the <see cref="BorderRenderer"/> class, in the alpha
        /// layer.
        /// </summary>
        /// <param name="color">The colour of the outline.</param>
        public BorderRenderer(Color color)
            : base("BorderRenderer" + instances++, DefaultLayers.Alpha)
        {
            this.Color = color;
        }

        /// <summary>
        /// Gets or sets the colour of the outline.
        /// </summary>
        [DataMember]
        public Color Color { get; set; }

        /// <summary>
        /// Draws the four sides of the rectangle, placed by the world transform.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            RectangleF rectangle = this.transform.Rectangle;
            Vector2 origin = this.transform.Origin;
            Matrix world = this.transform.WorldTransform;
            float left = -origin.X * rectangle.Width;
            float top = -origin.Y * rectangle.Height;
            Vector2[] corners =
            {
                new Vector2(left, top),
                new Vector2(left + rectangle.Width, top),
                new Vector2(left + rectangle.Width, top + rectangle.Height),
                new Vector2(left, top + rectangle.Height),
            };

            for (int i = 0; i < 4; i++)
            {
                corners[i] = Vector2.Transform(corners[i], world);
            }

            for (int i = 0; i < 4; i++)
            {
                this.layer.LineBatch2D.DrawLine(corners[i], corners[(i + 1) % 4], this.Color, this.transform.DrawOrder);
            }
        }

        /// <summary>
        /// Keeps the rectangle the sprite or the text gave the transform.
        /// </summary>
        protected override void RefreshBoundingBox()
        {
        }
    }
}
