/*
 * Builds a button that looks like a text link: the frame is removed and the only child is a label
 * whose text colour is chosen from the "ColorTheme" preference. Dark uses a muted blue-grey, and
 * every other theme value uses a brighter blue.
 */
namespace WaveEditor.GTKUtils.Widgets
{
    using System.ComponentModel;
    using Gdk;
    using Gtk;
    using WaveEditor.Core;
    using WaveEditor.Core.Model;

    /// <summary>
    /// Hyper link widget.
    /// </summary>
    [ToolboxItem(true)]
    public class HyperLink : Button
    {
        #region Fields
        /// <summary>
        /// The label.
        /// </summary>
        private Label label;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEditor.GTKUtils.Widgets.HyperLink"/> class.
        /// </summary>
        /// <param name="text">Text.</param>
        public HyperLink(string text)
        {
            // Dropping the relief stops the button from drawing its frame, so only the label text
            // is visible.
            this.Relief = ReliefStyle.None;

            Gdk.Color normalColor = new Gdk.Color();
            switch ((GeneralDataModel.Themes)WaveEditorServices.ConfigurationService.GetPreferenceProperty<int>("ColorTheme"))
            {
                case GeneralDataModel.Themes.Dark:
                    // These Gdk.Color arguments are 0–255 byte values for red, green and blue.
                    normalColor = new Gdk.Color(76, 94, 110);
                    break;
                case GeneralDataModel.Themes.Light:
                    normalColor = new Gdk.Color(81, 137, 237);
                    break;
                // Any theme other than Dark uses the same blue as Light.
                default:
                    normalColor = new Gdk.Color(81, 137, 237);
                    break;
            }

            this.label = new Label();
            this.label.Text = text;
            // The same colour is set for every widget state, so the text does not change colour on
            // hover, press, selection or when disabled.
            this.label.ModifyFg(StateType.Normal, normalColor);
            this.label.ModifyFg(StateType.Active, normalColor);
            this.label.ModifyFg(StateType.Prelight, normalColor);
            this.label.ModifyFg(StateType.Selected, normalColor);
            this.label.ModifyFg(StateType.Insensitive, normalColor);
            this.Add(this.label);
        }
        #endregion
    }
}
