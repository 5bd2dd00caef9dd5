namespace WaveEngine.Components.Graphics2D
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Draws the entity's billboard at its 3D position, one world unit per texture height and
    /// scaled by the entity's scale, in a render layer's billboard batch.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Graphics2D")]
    public class BillboardRenderer : Drawable3D
    {
        private static int instances;

        /// <summary>
        /// The transform.
        /// </summary>
        [RequiredComponent(false)]
        protected Transform3D transform;

        /// <summary>
        /// The billboard.
        /// </summary>
        [RequiredComponent]
        protected Billboard billboard;

        /// <summary>
        /// The layer id.
        /// </summary>
        private int layerId;

        /// <summary>
        /// Initializes a new instance of the <see cref="BillboardRenderer"/> class.
        /// </summary>
        /// <param name="layerId">The id of the render layer.</param>
        public BillboardRenderer(int layerId)
            : base("BillboardRenderer" + instances++)
        {
            this.layerId = layerId;
        }

        /// <summary>
        /// Queues the billboard in the layer's billboard batch.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        public override void Draw(TimeSpan gameTime)
        {
            var texture = this.billboard.Texture;
            RenderLayer renderLayer = this.RenderManager.FindLayer(this.layerId);
            if (texture == null || renderLayer == null)
            {
                return;
            }

            Vector3 scale = this.transform.Scale;
            var size = new Vector2(scale.X * texture.Width / texture.Height, scale.Y);
            renderLayer.BillboardBatch.DrawBillboard(texture, this.transform.Position, 0, size, Vector2.Center, this.billboard.TintColor);
        }

        /// <summary>
        /// Releases nothing: the texture belongs to the assets.
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
        }
    }
}
