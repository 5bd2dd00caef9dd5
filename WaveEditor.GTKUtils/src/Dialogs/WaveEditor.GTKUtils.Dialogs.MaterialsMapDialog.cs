/*
 * Builds the materials map dialog: a scrolled column of material rows with add and remove buttons
 * beneath it, then Cancel and OK. Build creates the widgets and shows the dialog, and only after
 * that connects the plus, minus and OK handlers, so none of them runs while the layout is being
 * built. Both icons load through ResourceIcon, which resolves paths against the application's base
 * directory.
 */
namespace WaveEditor.GTKUtils.Dialogs
{
    using WaveEditor.Core.Helpers;

    public partial class MaterialsMapDialog
    {
        /// <summary>
        /// The material rows in a scrolled panel, the add and remove buttons under it, then Cancel
        /// and OK; OK answers ResponseType.Ok after OnButtonOkClicked fills the result.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.GTKUtils.Dialogs.MaterialsMapDialog";
            this.Title = Mono.Unix.Catalog.GetString("Materials Map");
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;

            this.vbox2 = new Gtk.VBox(false, 6);
            this.vbox2.BorderWidth = 8;
            this.scrolledwindow1 = new Gtk.ScrolledWindow();
            this.scrolledwindow1.ShadowType = Gtk.ShadowType.In;
            this.panel = new Gtk.VBox(false, 6);
            // panel is a plain VBox with no scrolling of its own, so it goes into the scrolled
            // window through a viewport, and the rows packed into it scroll together.
            this.scrolledwindow1.AddWithViewport(this.panel);
            this.vbox2.PackStart(this.scrolledwindow1, true, true, 0);

            this.hbox1 = new Gtk.HBox(false, 6);
            this.bMinus = new Gtk.Button(new Gtk.Image(ResourceIcon("Icons/minus.png")));
            this.bMinus.TooltipMarkup = "Remove Material";
            // PackEnd fills from the right, so bMinus, packed first, ends up rightmost with bPlus
            // to its left; hbox1 is packed the same way at the bottom of vbox2.
            this.hbox1.PackEnd(this.bMinus, false, false, 0);
            this.bPlus = new Gtk.Button(new Gtk.Image(ResourceIcon("Icons/plus.png")));
            this.bPlus.TooltipMarkup = "Add Material";
            this.hbox1.PackEnd(this.bPlus, false, false, 0);
            this.vbox2.PackEnd(this.hbox1, false, false, 0);
            this.VBox.PackStart(this.vbox2, true, true, 0);

            this.buttonCancel = (Gtk.Button)this.AddButton("gtk-cancel", Gtk.ResponseType.Cancel);
            this.buttonOk = (Gtk.Button)this.AddButton("gtk-ok", Gtk.ResponseType.Ok);

            this.Child.ShowAll();
            // The default size is set before Show, so the window first appears at 400 by 400.
            this.DefaultWidth = 400;
            this.DefaultHeight = 400;
            this.Show();
            this.bPlus.Clicked += new System.EventHandler(this.OnBPlusClicked);
            this.bMinus.Clicked += new System.EventHandler(this.OnBMinusClicked);
            this.buttonOk.Clicked += new System.EventHandler(this.OnButtonOkClicked);
        }

        /// <summary>
        /// Joins the base directory with the path FileUtils.GetResourcePath returns for
        /// relativePath; the Pixbuf constructor throws if that file can't be loaded, which stops
        /// Build.
        /// </summary>
        private static Gdk.Pixbuf ResourceIcon(string relativePath)
        {
            return new Gdk.Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath(relativePath)));
        }
    }
}
