namespace WaveEditor.GTKUtils.Widgets
{
    using System.ComponentModel;
    using Gdk;
    using Gtk;

    /// <summary>
    /// Icon text button widget.
    /// </summary>
    [ToolboxItem(true)]
    public class IconTextButton : Button
    {
        #region Fields
        /// <summary>
        /// The icon.
        /// </summary>
        private Gtk.Image icon;

        /// <summary>
        /// The text.
        /// </summary>
        private Label text;
        #endregion

        #region Properties
        /// <summary>
        /// Sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public Pixbuf Icon
        {
            set
            {
                this.icon.Pixbuf = value;
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get
            {
                return this.text.Text;
            }

            set
            {
                this.text.Text = value;
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEditor.GTKUtils.Widgets.IconTextButton"/> class.
        /// </summary>
        public IconTextButton()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveEditor.GTKUtils.Widgets.IconTextButton"/> class.
        /// </summary>
        /// <param name="icon">Pixbuf.</param>
        /// <param name="text">The text to diplay.</param>
        public IconTextButton(Pixbuf icon, string text)
        {
            // The icon keeps its natural size, and the label takes up the remaining width.
            HBox boxButton = new HBox();
            this.icon = new Gtk.Image();
            this.text = new Label();
            boxButton.PackStart(this.icon, false, false, 0);
            boxButton.PackStart(this.text, true, true, 0);
            this.Add(boxButton);

            // Set after the children exist; the parameterless constructor passes null for both.
            this.icon.Pixbuf = icon;
            this.text.Text = text;
        }
        #endregion
    }
}
