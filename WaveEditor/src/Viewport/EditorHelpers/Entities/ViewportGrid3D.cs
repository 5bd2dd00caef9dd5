/*
 * Wraps one editor-helper-tagged entity that draws the 3D grid through Grid3DDrawable; no
 * transform component is added here.
 */
using WaveEditor.Viewport.EditorHelpers.Entities.Drawables;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.Viewport.EditorHelpers.Entities
{
    public class ViewportGrid3D : BaseDecorator
    {
        public ViewportGrid3D()
        {
            this.entity = new Entity("Grid3D")
            {
                Tag = EditorScene.HelperTag,
            }
                .AddComponent(new Grid3DDrawable());
        }
    }
}
