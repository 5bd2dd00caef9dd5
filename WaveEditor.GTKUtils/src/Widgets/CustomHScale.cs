namespace WaveEditor.GTKUtils.Widgets
{
    using System.ComponentModel;
    using Gtk;

    /// <summary>
    /// Custom HScale that inhibits the default scroll event unless focused.
    /// </summary>
    [ToolboxItem(true)]
    public class CustomHScale : HScale
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEditor.GTKUtils.Widgets.CustomHScale"/> class.
        /// </summary>
        /// <param name="min">Minimum.</param>
        /// <param name="max">Max.</param>
        /// <param name="step">Step.</param>
        public CustomHScale(double min, double max, double step)
            : base(min, max, step)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEditor.GTKUtils.Widgets.CustomHScale"/> class.
        /// </summary>
        /// <param name="adjustment">Adjustment.</param>
        public CustomHScale(Adjustment adjustment)
            : base(adjustment)
        {
        }
        #endregion

        /// <summary>
        /// Handles the default scroll event.
        /// </summary>
        /// <returns>true, to stop other handlers from being invoked for the event. false to propagate the event further.</returns>
        /// <param name="evnt">The scroll event triggered.</param>
        protected override bool OnScrollEvent(Gdk.EventScroll evnt)
        {
            bool res = false;
            // Scrolling only moves the slider when it has focus; otherwise false lets the scroll
            // reach the parent, such as a scrolled panel.
            if (this.HasFocus)
            {
                res = base.OnScrollEvent(evnt);
            }

            return res;
        }
    }
}
