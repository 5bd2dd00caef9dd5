/*
 * Shows a light's helper drawable only while the light is selected and hides it again on deselect.
 */
using WaveEngine.Common.Attributes;
using WaveEngine.Framework;
using WaveEditor.Viewport.EditorHelpers.Entities.Drawables;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    public class LightSelectBehavior : SelectBehavior
    {
        [RequiredComponent(false)]
        private LightDrawable lightDrawable = null;

        public override void OnSelect()
        {
            this.SetSelected(true);
        }

        public override void OnDeselect()
        {
            this.SetSelected(false);
        }

        private void SetSelected(bool selected)
        {
            // The drawable is optional, so lights without one are left untouched.
            if (this.lightDrawable != null)
            {
                this.lightDrawable.IsVisible = selected;
            }
        }
    }
}
