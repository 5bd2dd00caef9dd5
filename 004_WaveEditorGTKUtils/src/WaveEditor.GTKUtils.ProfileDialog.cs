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
    }
}
