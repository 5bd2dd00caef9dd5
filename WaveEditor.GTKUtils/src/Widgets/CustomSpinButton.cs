namespace WaveEditor.GTKUtils.Widgets
{
    using System.ComponentModel;
    using Gtk;

    /// <summary>
    /// SpinButton that disable scroll event.
    /// </summary>
    [ToolboxItem(true)]
    public class CustomSpinButton : SpinButton
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEditor.GTKUtils.Widgets.CustomSpinButton"/> class.
        /// </summary>
        /// <param name="min">Minimum.</param>
        /// <param name="max">Max.</param>
        /// <param name="step">Step.</param>
        public CustomSpinButton(double min, double max, double step)
            : base(min, max, step)
        {
        }
        #endregion

        /// <summary>
        /// Handles the default scroll event.
        /// </summary>
        /// <returns>true, to stop other handlers from being invoked for the event. false to propagate the event further.</returns>
        /// <param name="evnt">The event triggered.</param>
        protected override bool OnScrollEvent(Gdk.EventScroll evnt)
        {
            bool res = false;
            // Without focus the scroll is not used and false lets it pass on to the enclosing
            // widget.
            if (this.HasFocus)
            {
                res = base.OnScrollEvent(evnt);
            }

            return res;
        }
    }
}
