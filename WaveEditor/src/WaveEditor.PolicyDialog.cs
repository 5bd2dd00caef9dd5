/*
 * Builds the modal privacy policy notice: logo, name and version on top, the wrapped notice text,
 * and one button that answers ResponseType.Ok. There is no Cancel button and Build connects no
 * handlers, so the only other response comes from closing the window.
 */
namespace WaveEditor
{
    using System;
    using Gtk;
    using Mono.Unix;

    public partial class PolicyDialog
    {
        /// <summary>
        /// Logo beside name and version, the privacy text and a button that answers OK (the
        /// caller then opens the account page).
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.PolicyDialog";
            this.Title = Catalog.GetString("Privacy Policy");
            // WindowPosition.Center places the dialog in the middle of the screen, not over a
            // parent window.
            this.WindowPosition = WindowPosition.Center;
            this.Modal = true;
            this.DefaultWidth = 450;

            this.vbox2 = this.VBox;
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 12;
            this.vbox2.BorderWidth = 12;

            this.hbox1 = new HBox() { Name = "hbox1", Spacing = 12 };
            // The same logo file as the About dialog; a file that can't be loaded makes the Pixbuf
            // constructor throw.
            this.logo = new Image(new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/logoAbout.png"))) { Name = "logo" };
            this.hbox1.PackStart(this.logo, false, false, 0);
            this.vbox3 = new VBox() { Name = "vbox3", Spacing = 6 };
            this.name = new Label(Catalog.GetString("Wave Visual Editor")) { Name = "name", Xalign = 0F };
            this.version = new Label(Catalog.GetString("<i>Version X</i>")) { Name = "version", Xalign = 0F, UseMarkup = true };
            this.vbox3.PackStart(this.name, false, false, 0);
            this.vbox3.PackStart(this.version, false, false, 0);
            this.hbox1.PackStart(this.vbox3, true, true, 0);
            this.vbox2.PackStart(this.hbox1, false, false, 0);

            // Wrap needs a width to break lines at; 420 fits inside the default 450 width less the
            // 12-pixel border on each side (426).
            this.privacyLabel = new Label(Catalog.GetString("The privacy policy has changed. Please review and accept it on your account page before you sign in again.")) { Name = "privacyLabel", Wrap = true, WidthRequest = 420 };
            this.vbox2.PackStart(this.privacyLabel, true, true, 0);

            this.gotoWebButton = new Button(Catalog.GetString("Go to the account page")) { Name = "gotoWebButton", CanDefault = true, CanFocus = true };
            this.AddActionWidget(this.gotoWebButton, ResponseType.Ok);

            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
        }
    }
}
