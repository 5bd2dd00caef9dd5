/*
 * Builds the settings window as a split view: a category tree on the left, a PropertyPanel for the
 * chosen category on the right, and a single OK button whose click handler is connected last,
 * after the dialog is shown.
 */
namespace WaveEditor.GTKUtils
{
    public partial class SettingsDialog
    {
        /// <summary>
        /// The category list on the left and the property panel of the chosen category on the
        /// right, above OK; OK answers ResponseType.Ok after OnButtonOkClicked stores the
        /// categories.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.GTKUtils.SettingsDialog";
            this.Title = Mono.Unix.Catalog.GetString("Settings");
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;

            this.hpaned1 = new Gtk.HPaned();
            // The divider starts 180 pixels from the left; Pack1 with resize off keeps the
            // category side at that width when the window grows, and Pack2 gives the extra width
            // to the property panel.
            this.hpaned1.Position = 180;
            this.hpaned1.BorderWidth = 8;
            this.scrolledwindow1 = new Gtk.ScrolledWindow();
            this.scrolledwindow1.ShadowType = Gtk.ShadowType.In;
            this.categories = new Gtk.TreeView();
            this.categories.CanFocus = true;
            this.scrolledwindow1.Add(this.categories);
            this.hpaned1.Pack1(this.scrolledwindow1, false, true);

            this.scrolledwindow2 = new Gtk.ScrolledWindow();
            this.scrolledwindow2.ShadowType = Gtk.ShadowType.In;
            this.propertyPanel = new WaveEditor.GTKUtils.Widgets.PropertyPanel();
            // PropertyPanel goes in through a viewport since, unlike the tree view, it has no
            // scrolling of its own.
            this.scrolledwindow2.AddWithViewport(this.propertyPanel);
            this.hpaned1.Pack2(this.scrolledwindow2, true, true);
            this.VBox.PackStart(this.hpaned1, true, true, 0);

            this.buttonOk = (Gtk.Button)this.AddButton("gtk-ok", Gtk.ResponseType.Ok);

            this.Child.ShowAll();
            this.DefaultWidth = 600;
            this.DefaultHeight = 470;
            this.Show();
            this.buttonOk.Clicked += new System.EventHandler(this.OnButtonOkClicked);
        }
    }
}
