/*
 * Base class for the light helper drawables. It resolves the editor's Grid3D layer and holds the
 * color, layer and light transform that subclasses fill in and draw with. Its own Draw draws
 * nothing.
 */
namespace WaveEditor.Viewport.EditorHelpers.Entities.Drawables
{
    using System;
    using Components;
    using WaveEditor.Core.Helpers;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Graphics;

    public class LightDrawable : Drawable3D
    {
        protected Color lightColor;

        protected RenderLayer layer;

        protected Transform3D lightTransform;

        protected override void ResolveDependencies()
        {
            base.ResolveDependencies();
            this.layer = this.RenderManager.FindLayer(DefaultEditorLayers.Grid3D);
        }

        public override void Draw(TimeSpan gameTime)
        {
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
