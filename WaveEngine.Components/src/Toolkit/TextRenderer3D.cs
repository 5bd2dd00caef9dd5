namespace WaveEngine.Components.Toolkit
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// Draws the entity's text in the 3D world, in the plane of its transform, one line of text
    /// one unit high and scaled by the entity's scale, around the text's origin. A sprite batch of
    /// its own writes the text once the camera has drawn its layers, with the entity's world and
    /// the camera's view projection as the batch transform.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Toolkit")]
    public class TextRenderer3D : Drawable3D
    {
        private static int instances;

        /// <summary>
        /// The transform.
        /// </summary>
        [RequiredComponent(false)]
        protected Transform3D transform;

        /// <summary>
        /// The text.
        /// </summary>
        [RequiredComponent]
        protected TextComponent text;

        /// <summary>
        /// The sprite batch, outside the layers, created on the first draw.
        /// </summary>
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextRenderer3D"/> class.
        /// </summary>
        public TextRenderer3D()
            : base("TextRenderer3D" + instances++)
        {
        }

        /// <summary>
        /// Queues the text for the camera that draws, to be written after its layers.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            Camera3D camera = this.RenderManager.CurrentDrawingCamera3D;
            if (camera == null || string.IsNullOrEmpty(this.text.Text))
            {
                return;
            }

            if (this.spriteBatch == null)
            {
                this.spriteBatch = new SpriteBatch(WaveServices.GraphicsDevice);
            }

            // The batch projects its vertices (pixels, Y down) by its transform and then by the
            // screen projection, which the inverse here takes back out.
            SpriteFont font = this.text.Font;
            float unit = 1f / font.LineSpacing;
            Matrix screen = Matrix.CreateOrthographicOffCenter(0f, WaveServices.Platform.ScreenWidth, WaveServices.Platform.ScreenHeight, 0f, 0f, -1f);
            this.spriteBatch.BatchTransform = Matrix.CreateScale(new Vector3(unit, -unit, 1f)) * this.transform.WorldTransform * camera.ViewProjection * Matrix.Invert(screen);
            this.spriteBatch.DrawString(font, this.text.Text, Vector2.Zero, this.text.Foreground, 0f, this.text.Origin * this.text.Size, Vector2.One, default(SpriteEffects), 0f);
            camera.OnPostRender += this.OnCameraPostRender;
        }

        /// <summary>
        /// Releases the sprite batch.
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            this.spriteBatch?.Dispose();
        }

        /// <summary>
        /// Writes the queued text over what the camera drew, tested against its depth.
        /// </summary>
        private void OnCameraPostRender(object sender, RenderEventArgs e)
        {
            ((Camera)sender).OnPostRender -= this.OnCameraPostRender;
            WaveServices.GraphicsDevice.RenderState.RasterizerState = RasterizerStates.None;
            this.spriteBatch.Render(BlendStates.AlphaBlend, DepthStencilStates.Read);
        }
    }
}
