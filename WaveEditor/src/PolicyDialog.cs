/*
 * Builds an about-style dialog showing the application icon, name, version and privacy text. Fonts
 * are set on the widgets made by the generated Build, and the version line is built from the
 * running assembly's version. Focus goes to the web button, so pressing Enter activates it first.
 */
using Gtk;
using System;
using System.IO;
using System.Reflection;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEngine.Framework;

namespace WaveEditor
{
    public partial class PolicyDialog : Dialog
    {
        private Gtk.VBox vbox2;
        private Gtk.HBox hbox1;
        private Gtk.Image logo;
        private Gtk.VBox vbox3;
        private Gtk.Label name;
        private Gtk.Label version;
        private Gtk.Label privacyLabel;
        private Gtk.Button gotoWebButton;

        public PolicyDialog() : base()
        {
            // Must run before anything else here, because it creates the labels and button that
            // the font and text calls below use.
            this.Build();

            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));

            this.name.ModifyFont(Pango.FontDescription.FromString("Arial 20"));

            this.version.ModifyFont(Pango.FontDescription.FromString("Arial 10"));

            this.privacyLabel.ModifyFont(Pango.FontDescription.FromString("Arial 12"));

            this.gotoWebButton.ModifyFont(Pango.FontDescription.FromString("Arial 12"));

            var versionInfo = Assembly.GetExecutingAssembly().GetName().Version;
            this.version.Text = string.Format("<i>Version {0}.{1}.{2}</i>", versionInfo.Major, versionInfo.Minor, versionInfo.Build);
            this.version.UseMarkup = true;

            this.gotoWebButton.GrabFocus();
        }
    }
}
