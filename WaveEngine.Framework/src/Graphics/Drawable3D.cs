using System.Runtime.Serialization;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Graphics;
using WaveEngine.Common.Math;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// A drawable of the 3D world, drawn by the 3D cameras.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public abstract class Drawable3D : Drawable
    {
        /// <summary>
        /// Instances counter, used for the default names.
        /// </summary>
        private static int instances;

        /// <summary>
        /// Initializes a new instance of the <see cref="Drawable3D"/> class, drawn in the opaque
        /// layer.
        /// </summary>
        protected Drawable3D()
            : this("Drawable3D" + instances)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Drawable3D"/> class, drawn in the opaque
        /// layer.
        /// </summary>
        /// <param name="name">The name.</param>
        protected Drawable3D(string name)
            : base(name, DefaultLayers.Opaque)
        {
            instances++;
        }

        /// <summary>
        /// Gets or sets the bounding box of what is drawn, in world space; null when unknown.
        /// </summary>
        [DontRenderProperty]
        public BoundingBox? BoundingBox { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the drawable is skipped when its bounding box
        /// lies outside the camera's frustum.
        /// </summary>
        [DataMember]
        public bool FrustumCullingEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the bounding box is drawn with the debug lines.
        /// </summary>
        [DataMember]
        public bool DebugBoundingbox { get; set; }

        /// <summary>
        /// Checks the visibility, then, when both the drawable and the camera cull, whether the
        /// sphere around the bounding box meets the camera's frustum.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <returns>True if it is to be drawn.</returns>
        internal override bool CheckVisibility(Camera camera)
        {
            if (!base.CheckVisibility(camera))
            {
                return false;
            }

            if (!this.FrustumCullingEnabled || !this.BoundingBox.HasValue || camera == null || !camera.FrustumCullingEnabled || camera.BoundingFrustum == null)
            {
                return true;
            }

            BoundingBox box = this.BoundingBox.Value;
            return camera.BoundingFrustum.Intersects(new BoundingSphere { Center = box.Center, Radius = box.HalfExtent.Length() });
        }

        /// <summary>
        /// Draws the bounding box when it is known and <see cref="DebugBoundingbox"/> is set.
        /// </summary>
        protected override void DrawDebugLines()
        {
            base.DrawDebugLines();

            if (this.DebugBoundingbox && this.BoundingBox.HasValue)
            {
                this.RenderManager.LineBatch3D.DrawBoundingBox(this.BoundingBox.Value, Color.Yellow);
            }
        }

        /// <summary>
        /// Sets the default values: culled, with its bounding box among the debug lines.
        /// </summary>
        protected override void DefaultValues()
        {
            base.DefaultValues();
            this.FrustumCullingEnabled = true;
            this.DebugBoundingbox = true;
        }
    }
}
