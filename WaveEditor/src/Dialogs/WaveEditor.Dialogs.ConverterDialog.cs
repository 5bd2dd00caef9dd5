/*
 * Builds the Converter dialog: a caption, a platform tree view in a scrolled window and a progress
 * bar, with Cancel and Convert buttons. It is not made modal and connects no handlers, so the
 * dialog reports only the response of the button pressed.
 */
namespace WaveEditor.Dialogs
{
    using Gtk;
    using Mono.Unix;

    public partial class ConverterDialog
    {
        /// <summary>
        /// A caption over the platform list and a progress bar; Cancel and Convert.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.Dialogs.ConverterDialog";
            this.Title = Catalog.GetString("Converter");
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.DefaultWidth = 400;
            this.DefaultHeight = 300;

            this.vbox2 = this.VBox;
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            this.vbox2.BorderWidth = 6;

            this.label1 = new Label(Catalog.GetString("Select the platforms")) { Name = "label1", Xalign = 0F };
            this.vbox2.PackStart(this.label1, false, false, 0);

            this.scrolledwindow2 = new ScrolledWindow() { Name = "scrolledwindow2", ShadowType = ShadowType.In };
            this.platformList = new TreeView() { Name = "platformList", CanFocus = true };
            this.scrolledwindow2.Add(this.platformList);
            this.vbox2.PackStart(this.scrolledwindow2, true, true, 0);

            // The progress bar is packed without expanding, so any extra height goes to the
            // platform list.
            this.progressBar = new ProgressBar() { Name = "progressBar" };
            this.vbox2.PackStart(this.progressBar, false, false, 0);

            this.cancelButton = new Button(Stock.Cancel) { Name = "cancelButton", CanFocus = true };
            this.AddActionWidget(this.cancelButton, ResponseType.Cancel);
            this.convertButton = new Button(Catalog.GetString("Convert")) { Name = "convertButton", CanDefault = true, CanFocus = true };
            // Convert answers ResponseType.Ok, so code running the dialog sees Ok for Convert and
            // Cancel for Cancel.
            this.AddActionWidget(this.convertButton, ResponseType.Ok);

            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
        }
    }
}
