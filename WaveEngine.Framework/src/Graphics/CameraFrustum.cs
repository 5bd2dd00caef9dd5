using System;
using System.Runtime.Serialization;
using WaveEngine.Common;
using WaveEngine.Common.Graphics;

namespace WaveEngine.Framework.Graphics
{
    /// <summary>
    /// CameraFrustum Class.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Framework.Graphics")]
    public class CameraFrustum : Drawable3D
    {
        /// <summary>
        /// Filled in from the same entity as a required component, so it is expected to be set
        /// before Draw.
        /// </summary>
        [RequiredComponent]
        /// <summary>
        /// 3D Camera whose frustum is drawn
        /// </summary>
        public Camera3D Camera;

        /// <summary>
        /// Static counter gives each instance a distinct name; it is shared by all instances and
        /// not thread synchronized.
        /// </summary>
        private static int instances = 0;
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraFrustum" /> class.
        /// </summary>
        public CameraFrustum()
            : base("CameraFrustum" + instances++)
        {
        }

        /// <summary>
        /// Draw abstract class. Must be implemented.
        /// </summary>
        /// <param name="gameTime">Game time</param>
        public override void Draw(TimeSpan gameTime)
        {
            // Draws the camera's bounding frustum in red through the 3D line batch each frame.
            this.RenderManager.LineBatch3D.DrawBoundingFrustum(this.Camera.BoundingFrustum, Color.Red);
        }

        /// <summary>
        /// Nothing is released here, and the base Dispose is not called.
        /// </summary>
        protected internal override void Dispose(bool disposing)
        {
        }
    }
}
