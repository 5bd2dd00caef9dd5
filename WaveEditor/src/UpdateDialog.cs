/*
 * Shows a version string taken from a result dictionary, together with a checkbox that mirrors the
 * authentication service's AutomaticUpdates setting. Toggling the checkbox writes the new value
 * back to that service.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Gtk;
using Gdk;
using WaveEditor.Core;

namespace WaveEditor {
    public partial class UpdateDialog : Gtk.Dialog {
        private HBox hbox1;
        
        private Gtk.Image logo;
        
        private VBox vbox2;
        
        private Label name;
        
        private Label version;
        
        private Label label1;
        
        private CheckButton initCheck;
        
        private Button buttonCancel;
        
        private Button buttonOk;
        
        /// <summary>
        /// result must contain a Version key, since the Dictionary indexer throws
        /// KeyNotFoundException otherwise. The checkbox starts from the stored setting.
        /// </summary>
        public UpdateDialog(Dictionary<string, string> result) {
            this.Build();
            this.SetIconFromFile (System.IO.Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.name.ModifyFont(Pango.FontDescription.FromString("Arial 18"));
            this.version.ModifyFont(Pango.FontDescription.FromString("Arial 10"));
            
            string info = result ["Version"];            
            string formattedVersionString = string.Format("<i>Version {0}</i>", info);
            this.version.Text = formattedVersionString;
            this.version.UseMarkup = true;
            this.initCheck.Active = WaveEditorServices.AuthenticationService.AutomaticUpdates;
        }
        
        /// <summary>
        /// Writes back only when the values differ, so a toggle that merely matches the stored
        /// setting causes no write.
        /// </summary>
        private void OnToggled(object sender, EventArgs e) {
            if (WaveEditorServices.AuthenticationService.AutomaticUpdates != this.initCheck.Active) {
                WaveEditorServices.AuthenticationService.AutomaticUpdates = this.initCheck.Active;
            }
        }
    }
}
