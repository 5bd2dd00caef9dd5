/*
 * Builds a modal item picker: one tree view in a scrolled window above Cancel and OK, sized 300 by
 * 400 and shown at once.
 */
namespace WaveEditor.GTKUtils.Dialogs
{
    public partial class SelectorDialog
    {
        /// <summary>
        /// A list of the options above Cancel and OK; OK answers ResponseType.Ok.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.GTKUtils.Dialogs.SelectorDialog";
            this.Title = Mono.Unix.Catalog.GetString("Select item");
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;

            this.scrolledwindow1 = new Gtk.ScrolledWindow();
            this.scrolledwindow1.ShadowType = Gtk.ShadowType.In;
            // Build gives treeView no model and no columns and connects no handlers, so the list
            // shows nothing until those are set up after Build.
            this.treeView = new Gtk.TreeView();
            this.treeView.CanFocus = true;
            this.scrolledwindow1.Add(this.treeView);
            this.VBox.PackStart(this.scrolledwindow1, true, true, 0);

            this.buttonCancel = (Gtk.Button)this.AddButton("gtk-cancel", Gtk.ResponseType.Cancel);
            this.buttonOk = (Gtk.Button)this.AddButton("gtk-ok", Gtk.ResponseType.Ok);

            this.Child.ShowAll();
            this.DefaultWidth = 300;
            this.DefaultHeight = 400;
            this.Show();
        }
    }
}
