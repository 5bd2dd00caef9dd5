/*
 * Declares abstract OnSelect and OnDeselect callbacks for selection; the trigger-volume variant
 * shows its volume drawable only while the entity is selected.
 */
using WaveEditor.Viewport.EditorHelpers.Entities.Drawables;
using WaveEngine.Framework;

namespace WaveEditor.Viewport.EditorHelpers.Entities.Behaviors
{
    public abstract class SelectBehavior : Component
    {
        public abstract void OnSelect();

        public abstract void OnDeselect();

        protected SelectBehavior()
        {
        }
    }

    public class TriggerVolumeSelectBehavior : SelectBehavior
    {
        /// <summary>
        /// Bound through RequiredComponent; SetSelected skips it when null, so selection then has
        /// no visible effect.
        /// </summary>
        [RequiredComponent(false)]
        private TriggerVolumeDrawable volumeDrawable;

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
            if (this.volumeDrawable != null)
            {
                this.volumeDrawable.IsVisible = selected;
            }
        }
    }
}
