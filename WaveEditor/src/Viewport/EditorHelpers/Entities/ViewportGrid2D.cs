/*
 * Wraps one editor-helper-tagged entity that draws a 2D grid through Grid2DDrawable, positioned by
 * a Transform2D.
 */
using WaveEditor.Viewport.EditorHelpers.Entities.Drawables;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    public class ViewportGrid2D : BaseDecorator
    {
        public ViewportGrid2D()
        {
            this.entity = new Entity("Grid2D")
            {
                Tag = EditorScene.HelperTag,
            }
            .AddComponent(new Transform2D())
            .AddComponent(new Grid2DDrawable());
        }
    }
}
