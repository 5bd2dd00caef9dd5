/*
 * Builds the update-offer dialog's widgets in code: a row with the logo on the left and, on the
 * right, a column holding the name, a version line, the download question and a checkbox kept at
 * the column's foot, above the dialog's Cancel and OK buttons. Each button answers with its
 * matching response type, and toggling the checkbox calls OnToggled.
 */
namespace WaveEditor
{
    using System;
    using Gtk;
    using Mono.Unix;

    public partial class UpdateDialog
    {
        /// <summary>
        /// Logo beside name, version and a note, the automatic updates check; Cancel and OK.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.UpdateDialog";
            this.Title = Catalog.GetString("Update available");
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.DefaultWidth = 450;

            this.hbox1 = new HBox() { Name = "hbox1", Spacing = 12, BorderWidth = 12 };
            // The logo is read from the Resources folder under the application's base directory,
            // not the working directory; if the file is missing, the Pixbuf constructor throws and
            // Build stops here.
            this.logo = new Image(new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/logoAbout.png"))) { Name = "logo" };
            this.hbox1.PackStart(this.logo, false, false, 0);
            this.vbox2 = new VBox() { Name = "vbox2", Spacing = 6 };
            this.name = new Label(Catalog.GetString("Wave Visual Editor")) { Name = "name", Xalign = 0F };
            // UseMarkup parses this label's text as Pango markup, which is how the placeholder is
            // set in italics.
            this.version = new Label(Catalog.GetString("<i>Version X</i>")) { Name = "version", Xalign = 0F, UseMarkup = true };
            this.label1 = new Label(Catalog.GetString("A new version is available. Do you want to download it?")) { Name = "label1", Xalign = 0F, Wrap = true };
            this.initCheck = new CheckButton(Catalog.GetString("Check for updates on start")) { Name = "initCheck", CanFocus = true };
            this.vbox2.PackStart(this.name, false, false, 0);
            this.vbox2.PackStart(this.version, false, false, 0);
            this.vbox2.PackStart(this.label1, false, false, 0);
            // PackEnd keeps the checkbox at the bottom of the column however tall the row grows.
            this.vbox2.PackEnd(this.initCheck, false, false, 0);
            this.hbox1.PackStart(this.vbox2, true, true, 0);
            this.VBox.PackStart(this.hbox1, true, true, 0);

            this.buttonCancel = new Button(Stock.Cancel) { Name = "buttonCancel", CanFocus = true };
            this.AddActionWidget(this.buttonCancel, ResponseType.Cancel);
            this.buttonOk = new Button(Stock.Ok) { Name = "buttonOk", CanDefault = true, CanFocus = true };
            this.AddActionWidget(this.buttonOk, ResponseType.Ok);

            // ShowAll on the child makes every packed widget visible; Build never shows the dialog
            // window itself.
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.initCheck.Toggled += new EventHandler(this.OnToggled);
        }
    }
}
