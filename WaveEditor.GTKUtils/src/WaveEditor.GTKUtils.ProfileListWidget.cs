/*
 * Lays out the profile editor as a vertical split. The upper pane holds the profile tree in a
 * scrolled window, with the add and remove buttons below it, and the lower pane holds the property
 * panel. Build creates the widgets that the constructor later configures, such as the tree's
 * column and model. It ends by wiring the buttons to OnAddButtonClicked and OnDeleteButtonClicked.
 */
namespace WaveEditor.GTKUtils
{
    public partial class ProfileListWidget
    {
        private global::Gtk.VPaned vpaned1;
        private global::Gtk.VBox vbox1;
        private global::Gtk.ScrolledWindow GtkScrolledWindow;
        private global::Gtk.TreeView profilesTree;
        private global::Gtk.HBox hbox1;
        private global::Gtk.Button deleteButton;
        private global::Gtk.Button addButton;
        private global::WaveEditor.GTKUtils.Widgets.PropertyPanel profileProperties;

        protected virtual void Build()
        {
            global::Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.GTKUtils.ProfileListWidget";

            // Container child WaveEditor.GTKUtils.ProfileListWidget
            this.vpaned1 = new global::Gtk.VPaned();
            this.vpaned1.CanFocus = true;
            this.vpaned1.Name = "vpaned1";
            // This is only the starting value. The constructor's SizeAllocated handler moves the
            // divider on every allocation.
            this.vpaned1.Position = 300;
            this.vpaned1.BorderWidth = 8u;

            // Container child vpaned1
            this.vbox1 = new global::Gtk.VBox();
            // Asks for at least 300 pixels of height for the list pane.
            this.vbox1.HeightRequest = 300;
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;
            this.vbox1.BorderWidth = 8u;

            // Container child vbox1
            this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;

            // Container child GtkScrolledWindow
            this.profilesTree = new global::Gtk.TreeView();
            this.profilesTree.CanFocus = true;
            this.profilesTree.Name = "profilesTree";
            // Headers are hidden, so the column title set in the constructor never shows.
            this.profilesTree.HeadersVisible = false;
            this.GtkScrolledWindow.Add(this.profilesTree);
            this.vbox1.Add(this.GtkScrolledWindow);
            var scrolledChild = (global::Gtk.Box.BoxChild)this.vbox1[this.GtkScrolledWindow];
            scrolledChild.Position = 0;

            // Container child vbox1
            this.hbox1 = new global::Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            // Container child hbox1
            this.deleteButton = new global::Gtk.Button();
            this.deleteButton.CanFocus = true;
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseUnderline = true;
            var deleteImage = new global::Gtk.Image();
            // Icons are read straight from files under the application's base directory, so those
            // files must be present there when Build runs.
            deleteImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/minus.png"));
            this.deleteButton.Image = deleteImage;
            this.hbox1.Add(this.deleteButton);
            var deleteChild = (global::Gtk.Box.BoxChild)this.hbox1[this.deleteButton];
            // Packing from the end keeps both buttons at the far edge of the row.
            deleteChild.PackType = global::Gtk.PackType.End;
            deleteChild.Position = 1;
            deleteChild.Expand = false;
            deleteChild.Fill = false;

            // Container child hbox1
            this.addButton = new global::Gtk.Button();
            this.addButton.CanFocus = true;
            this.addButton.Name = "addButton";
            this.addButton.UseUnderline = true;
            var addImage = new global::Gtk.Image();
            addImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/plus.png"));
            this.addButton.Image = addImage;
            this.hbox1.Add(this.addButton);
            var addChild = (global::Gtk.Box.BoxChild)this.hbox1[this.addButton];
            addChild.PackType = global::Gtk.PackType.End;
            addChild.Position = 2;
            addChild.Expand = false;
            addChild.Fill = false;
            this.vbox1.Add(this.hbox1);
            var buttonsChild = (global::Gtk.Box.BoxChild)this.vbox1[this.hbox1];
            buttonsChild.Position = 1;
            // The button row keeps its natural height, so all extra height in the pane goes to the
            // tree.
            buttonsChild.Expand = false;
            buttonsChild.Fill = false;
            this.vpaned1.Add(this.vbox1);
            var listChild = (global::Gtk.Paned.PanedChild)this.vpaned1[this.vbox1];
            // With Resize off, the list pane does not grow when the split is enlarged, so the
            // extra height goes to the property panel.
            listChild.Resize = false;

            // Container child vpaned1
            this.profileProperties = new global::WaveEditor.GTKUtils.Widgets.PropertyPanel();
            this.profileProperties.Events = global::Gdk.EventMask.ButtonPressMask;
            this.profileProperties.Name = "profileProperties";
            this.profileProperties.Mask = 0;
            this.vpaned1.Add(this.profileProperties);
            this.Add(this.vpaned1);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            // The widget is hidden when built, so the code that places it must show it.
            this.Hide();
            // Handlers are connected last, once both buttons exist.
            this.addButton.Clicked += new global::System.EventHandler(this.OnAddButtonClicked);
            this.deleteButton.Clicked += new global::System.EventHandler(this.OnDeleteButtonClicked);
        }
    }
}
