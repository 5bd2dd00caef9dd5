/*
 * Builds the modal font picker: family, style and size tree views side by side over a framed
 * preview label, with Cancel and OK. Build only lays out the widgets and shows the children; it
 * fills no list and connects no handlers, so the lists stay empty and the preview unchanged until
 * that is done after Build.
 */
namespace WaveEditor.Dialogs
{
    using Gtk;
    using Mono.Unix;

    public partial class FontDialog
    {
        /// <summary>
        /// Family, style and size lists side by side over a preview frame; Cancel and OK.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.Dialogs.FontDialog";
            this.Title = Catalog.GetString("Select Font");
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.Modal = true;
            this.DefaultWidth = 600;
            this.DefaultHeight = 400;

            this.vbox2 = this.VBox;
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            this.vbox2.BorderWidth = 6;

            // A homogeneous HBox gives the three lists equal widths, each about a third of the
            // width left after the borders and the 6-pixel gaps.
            this.hbox1 = new HBox(true, 6) { Name = "hbox1" };
            this.scrolledwindow1 = new ScrolledWindow() { Name = "scrolledwindow1", ShadowType = ShadowType.In };
            this.fontFamilyTreeView = new TreeView() { Name = "fontFamilyTreeView", CanFocus = true };
            this.scrolledwindow1.Add(this.fontFamilyTreeView);
            this.scrolledwindow2 = new ScrolledWindow() { Name = "scrolledwindow2", ShadowType = ShadowType.In };
            this.fontStyleTreeView = new TreeView() { Name = "fontStyleTreeView", CanFocus = true };
            this.scrolledwindow2.Add(this.fontStyleTreeView);
            this.scrolledwindow3 = new ScrolledWindow() { Name = "scrolledwindow3", ShadowType = ShadowType.In };
            this.fontSizeTreeView = new TreeView() { Name = "fontSizeTreeView", CanFocus = true };
            this.scrolledwindow3.Add(this.fontSizeTreeView);
            this.hbox1.PackStart(this.scrolledwindow1, true, true, 0);
            this.hbox1.PackStart(this.scrolledwindow2, true, true, 0);
            this.hbox1.PackStart(this.scrolledwindow3, true, true, 0);
            this.vbox2.PackStart(this.hbox1, true, true, 0);

            this.frame1 = new Frame() { Name = "frame1", ShadowType = ShadowType.In };
            // The alignment fills the frame (both scales are 1) but indents the preview 12 pixels
            // from the left.
            this.GtkAlignment2 = new Alignment(0F, 0F, 1F, 1F) { Name = "GtkAlignment2", LeftPadding = 12 };
            // HeightRequest keeps the preview at least 60 pixels tall, and the frame is packed
            // without expanding, so extra height goes to the lists.
            this.preview = new Label(Catalog.GetString("AaBbCcDdEe 0123456789")) { Name = "preview", HeightRequest = 60 };
            this.GtkAlignment2.Add(this.preview);
            this.frame1.Add(this.GtkAlignment2);
            this.GtkLabel2 = new Label(Catalog.GetString("<b>Preview</b>")) { Name = "GtkLabel2", UseMarkup = true };
            // The bold Preview title is a markup label set as the frame's label widget.
            this.frame1.LabelWidget = this.GtkLabel2;
            this.vbox2.PackStart(this.frame1, false, false, 0);

            this.buttonCancel = new Button(Stock.Cancel) { Name = "buttonCancel", CanFocus = true };
            this.AddActionWidget(this.buttonCancel, ResponseType.Cancel);
            this.buttonOk = new Button(Stock.Ok) { Name = "buttonOk", CanDefault = true, CanFocus = true };
            this.AddActionWidget(this.buttonOk, ResponseType.Ok);

            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
        }
    }
}
