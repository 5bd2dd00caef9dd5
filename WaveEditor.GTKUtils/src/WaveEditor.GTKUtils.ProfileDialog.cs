/*
 * Lays out the profile dialog. Three rows, each a fixed-width label beside an expanding field, are
 * stacked in vbox2 inside the dialog's content area, with Cancel and OK in the button area.
 */
namespace WaveEditor.GTKUtils
{
    public partial class ProfileDialog
    {
        private global::Gtk.VBox vbox2;
        private global::Gtk.HBox hbox2;
        private global::Gtk.Label lPlatforms;
        private global::Gtk.ComboBox cPlatforms;
        private global::Gtk.HBox hbox1;
        private global::Gtk.Label lName;
        private global::Gtk.Entry eName;
        private global::Gtk.HBox hbox3;
        private global::Gtk.Label lLauncherType;
        private global::Gtk.ComboBox cLauncherType;
        private global::Gtk.Button buttonCancel;
        private global::Gtk.Button buttonOk;

        /// <summary>
        /// Three labelled rows (platform, name, launcher) above Cancel and OK. Both combo boxes
        /// are text combos, which AppendText, ActiveText and the ListStore model need; OK answers
        /// ResponseType.Ok.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.GTKUtils.ProfileDialog";
            // The title goes through Catalog.GetString, so it can be translated, while the row
            // labels are plain text.
            this.Title = global::Mono.Unix.Catalog.GetString("New profile");
            this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
            // Modal blocks input to other windows of the application while the dialog is open.
            this.Modal = true;

            // vbox2 must exist before any Row call, because Row packs each row into it. Rows
            // appear in the order they are created.
            this.vbox2 = new global::Gtk.VBox(false, 6);
            this.vbox2.BorderWidth = 8;
            this.cPlatforms = global::Gtk.ComboBox.NewText();
            this.hbox2 = this.Row(this.lPlatforms = new global::Gtk.Label("Platform"), this.cPlatforms);
            this.eName = new global::Gtk.Entry();
            this.hbox1 = this.Row(this.lName = new global::Gtk.Label("Name"), this.eName);
            this.cLauncherType = global::Gtk.ComboBox.NewText();
            this.hbox3 = this.Row(this.lLauncherType = new global::Gtk.Label("Launcher"), this.cLauncherType);
            this.VBox.PackStart(this.vbox2, true, true, 0);

            this.buttonCancel = (global::Gtk.Button)this.AddButton("gtk-cancel", global::Gtk.ResponseType.Cancel);
            // The OK button is kept so that the constructor can switch its sensitivity as the name
            // changes.
            this.buttonOk = (global::Gtk.Button)this.AddButton("gtk-ok", global::Gtk.ResponseType.Ok);

            this.Child.ShowAll();
            this.DefaultWidth = 360;
            // The dialog is shown inside Build, so it is already visible once constructed, before
            // Run is called.
            this.Show();
        }

        private global::Gtk.HBox Row(global::Gtk.Label label, global::Gtk.Widget field)
        {
            var row = new global::Gtk.HBox(false, 6);
            // A 100-pixel label width lines the three fields up in one column, and Xalign 0 puts
            // the label text at the left.
            label.WidthRequest = 100;
            label.Xalign = 0f;
            row.PackStart(label, false, false, 0);
            // Only the field expands and fills, taking whatever width the label leaves.
            row.PackStart(field, true, true, 0);
            this.vbox2.PackStart(row, false, false, 0);
            return row;
        }
    }
}
