namespace WaveEditor.GTKUtils.Dialogs
{
    public partial class FloatingExplorerDialog
    {
        /// <summary>
        /// The undecorated picker of FloatingExplorer (filter entry over the asset list, shown at
        /// the mouse) with a Close button. Build shows the dialog, so the constructor reads the
        /// placed position; the handlers are wired after Show.
        /// </summary>
        protected virtual void Build()
        {
            this.WidthRequest = 250;
            this.HeightRequest = 400;
            this.Name = "WaveEditor.GTKUtils.Dialogs.FloatingExplorerDialog";
            this.Title = Mono.Unix.Catalog.GetString("FloatingExplorer");
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = Gtk.WindowPosition.Mouse;
            this.Resizable = false;
            this.Decorated = false;

            this.vbox2 = new Gtk.VBox(false, 6);
            this.frame1 = new Gtk.Frame();
            this.frame1.ShadowType = Gtk.ShadowType.Out;
            this.GtkLabel = new Gtk.Label();
            this.GtkLabel.UseMarkup = true;
            this.frame1.LabelWidget = this.GtkLabel;
            this.GtkAlignment = new Gtk.Alignment(0f, 0f, 1f, 1f);
            this.vbox3 = new Gtk.VBox(false, 6);
            this.vbox3.BorderWidth = 8;

            this.filterEntry = new Gtk.Entry(defaultFilterText);
            this.filterEntry.CanFocus = true;
            this.vbox3.PackStart(this.filterEntry, false, false, 0);
            this.scrolledwindow1 = new Gtk.ScrolledWindow();
            this.scrolledwindow1.ShadowType = Gtk.ShadowType.In;
            this.treePanel = new Gtk.TreeView();
            this.treePanel.CanFocus = true;
            this.scrolledwindow1.Add(this.treePanel);
            this.vbox3.PackStart(this.scrolledwindow1, true, true, 0);

            this.GtkAlignment.Add(this.vbox3);
            this.frame1.Add(this.GtkAlignment);
            this.vbox2.PackStart(this.frame1, true, true, 0);
            this.VBox.PackStart(this.vbox2, true, true, 0);
            this.closeButton = (Gtk.Button)this.AddButton("gtk-close", Gtk.ResponseType.Close);

            this.Child.ShowAll();
            this.DefaultWidth = 289;
            this.DefaultHeight = 400;
            this.Show();

            this.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnFocusOutEvent);
            this.filterEntry.Changed += new System.EventHandler(this.OnFilterEntryChanged);
            this.filterEntry.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnFilterEntryFocusOutEvent);
            this.filterEntry.FocusInEvent += new Gtk.FocusInEventHandler(this.OnFilterEntryFocusInEvent);

            // A click emits Clicked, and a key press on the focused button (Activated) clicks it,
            // so Clicked serves both.
            this.closeButton.Clicked += new System.EventHandler(this.OnCloseButtonActivated);
        }
    }
}
