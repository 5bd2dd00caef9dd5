/*
 * Draws the frustum of the assigned Camera as light-blue lines into the editor's GUI3D layer every
 * frame.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using WaveEditor.Core.Helpers;
    using WaveEngine.Framework.Graphics;
    using WaveEngine.Framework.Resources;
    using WaveEngine.Framework.Services;

    public class CameraDrawable : Drawable3D
    {
        public static WaveEngine.Common.Graphics.Color FrustumColor = new WaveEngine.Common.Graphics.Color(153, 204, 229, 255);

        private Camera3D activeCamera;

        /// <summary>
        /// Camera must be set before the first Draw, because its BoundingFrustum is read there
        /// without a check.
        /// </summary>
        public Camera3D Camera;

        private RenderLayer layer;

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();
            // The layer is resolved once here, and Draw writes to its LineBatch3D.
            this.layer = this.RenderManager.FindLayer(DefaultEditorLayers.GUI3D);
        }

        protected override void Dispose(bool disposing)
        {
        }

        public override void Draw(TimeSpan gameTime)
        {
            this.activeCamera = this.RenderManager.ActiveCamera3D;
            var frustum = this.Camera.BoundingFrustum;
            this.layer.LineBatch3D.DrawBoundingFrustum(frustum, FrustumColor);
        }
    }
}
