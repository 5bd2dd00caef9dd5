/*
 * A modal dialog that asks for a new profile's platform, name and launcher, and hands them back
 * through its properties after Run. Each platform change proposes a free name from the owning list
 * and reloads the launchers that platform offers. OK is enabled only while the name is not blank.
 */
using System;
using System.IO;
using System.Linq;
using Gtk;
using WaveEngine.Common;
using WaveEngine.Framework.Models;

namespace WaveEditor.GTKUtils
{
    public partial class ProfileDialog : Dialog
    {
        private ProfileListWidget owner;
        public string ProfileName { get => this.eName.Text; }
        /// <summary>
        /// Parses the combo text back to the enum. This works because the combo is filled only with
        /// PlatformType names.
        /// </summary>
        public PlatformType platform { get => (PlatformType)Enum.Parse(typeof(PlatformType), this.cPlatforms.ActiveText); }
        public string LauncherType { get => this.cLauncherType.ActiveText; }

        public ProfileDialog(ProfileListWidget owner)
        {
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));

            this.Build();

            this.owner = owner;

            foreach (var item in Enum.GetValues(typeof(PlatformType)).Cast<PlatformType>().ToList())
            {
                this.cPlatforms.AppendText(item.ToString());
            }

            // The first platform is selected before Changed is subscribed, so RefreshProfileDialog
            // is called directly to fill the name and launchers the first time.
            this.cPlatforms.Active = 0;

            this.RefreshProfileDialog();
            // Removing the handler before adding it keeps exactly one subscription.
            this.cPlatforms.Changed -= this.CPlatforms_Changed;
            this.cPlatforms.Changed += this.CPlatforms_Changed;

            this.eName.Changed += (e, args) =>
            {
                this.buttonOk.Sensitive = !string.IsNullOrWhiteSpace(this.ProfileName);
            };
        }

        private void CPlatforms_Changed(object sender, EventArgs e)
        {
            this.RefreshProfileDialog();
        }

        private void RefreshProfileDialog()
        {
            // Replaces any name the user typed with a fresh suggestion for the newly chosen
            // platform.
            this.eName.Text = this.owner.GetValidProfileName(this.cPlatforms.ActiveText);
            var launchers = DefaultPlatformProfile.GetPlatformLaunchers(this.platform);

            (this.cLauncherType.Model as Gtk.ListStore).Clear();
            // When the platform has no launchers, the combo stays empty and LauncherType has no
            // active entry to report.
            if (launchers != null)
            {
                foreach (var item in launchers)
                {
                    this.cLauncherType.AppendText(item);
                }

                this.cLauncherType.Active = 0;
            }
        }
    }
}
