/*
 * Lays out ListWidget in code: a vertical box holding the scrolled tree view, the legend label, a
 * row with add and remove buttons, and a frame wrapping the PropertyPanel that edits the selected
 * item. ListWidget's constructor calls Build before touching any of these fields, and later
 * removes legend or frame1 from vbox1 when they are not needed. The click handlers are attached
 * last, once both buttons exist.
 */
namespace WaveEditor.GTKUtils
{
    public partial class ListWidget
    {
        private Gtk.VBox vbox1;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TreeView listView;
        private Gtk.Label legend;
        private Gtk.HBox hbox1;
        private Gtk.Button removeButton;
        private Gtk.Button addButton;
        private Gtk.Frame frame1;
        private Gtk.Alignment GtkAlignment2;
        private WaveEditor.GTKUtils.Widgets.PropertyPanel elementPanel;
        private Gtk.Label elementName;

        protected virtual void Build()
        {
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.GTKUtils.ListWidget";

            this.vbox1 = new Gtk.VBox();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;

            this.GtkScrolledWindow = new Gtk.ScrolledWindow();
            // Requests a height of 200 pixels for the list, so it keeps room even with few rows.
            this.GtkScrolledWindow.HeightRequest = 200;
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;

            this.listView = new Gtk.TreeView();
            this.listView.CanFocus = true;
            this.listView.Name = "listView";
            this.GtkScrolledWindow.Add(this.listView);
            this.vbox1.Add(this.GtkScrolledWindow);
            // Box child properties such as position and expansion are set through the BoxChild
            // wrapper that the indexer returns once the widget has been added.
            Gtk.Box.BoxChild scrolledChild = (Gtk.Box.BoxChild)this.vbox1[this.GtkScrolledWindow];
            scrolledChild.Position = 0;

            this.legend = new Gtk.Label();
            this.legend.Name = "legend";
            this.legend.Xalign = 0f;
            this.vbox1.Add(this.legend);
            Gtk.Box.BoxChild legendChild = (Gtk.Box.BoxChild)this.vbox1[this.legend];
            legendChild.Position = 1;
            // The legend and the button row keep their natural height, so the extra space goes to
            // the list and the frame.
            legendChild.Expand = false;
            legendChild.Fill = false;
            legendChild.Padding = 6;

            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.removeButton = new Gtk.Button();
            this.removeButton.CanFocus = true;
            this.removeButton.Name = "removeButton";
            this.removeButton.UseUnderline = true;
            Gtk.Image removeImage = new Gtk.Image();
            // Icon paths are resolved against the application's base directory, so the Resources
            // folder must sit beside the executable.
            removeImage.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/minus.png"));
            this.removeButton.Image = removeImage;
            this.hbox1.Add(this.removeButton);
            Gtk.Box.BoxChild removeChild = (Gtk.Box.BoxChild)this.hbox1[this.removeButton];
            // Both buttons are packed from the end of the row, which places them on its right
            // side.
            removeChild.PackType = Gtk.PackType.End;
            removeChild.Position = 1;
            removeChild.Expand = false;
            removeChild.Fill = false;

            this.addButton = new Gtk.Button();
            this.addButton.CanFocus = true;
            this.addButton.Name = "addButton";
            this.addButton.UseUnderline = true;
            Gtk.Image addImage = new Gtk.Image();
            addImage.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/plus.png"));
            this.addButton.Image = addImage;
            this.hbox1.Add(this.addButton);
            Gtk.Box.BoxChild addChild = (Gtk.Box.BoxChild)this.hbox1[this.addButton];
            addChild.PackType = Gtk.PackType.End;
            addChild.Position = 2;
            addChild.Expand = false;
            addChild.Fill = false;

            this.vbox1.Add(this.hbox1);
            Gtk.Box.BoxChild buttonsChild = (Gtk.Box.BoxChild)this.vbox1[this.hbox1];
            buttonsChild.Position = 2;
            buttonsChild.Expand = false;
            buttonsChild.Fill = false;

            this.frame1 = new Gtk.Frame();
            this.frame1.Name = "frame1";

            this.GtkAlignment2 = new Gtk.Alignment(0f, 0f, 1f, 1f);
            this.GtkAlignment2.Name = "GtkAlignment2";
            // Indents the property panel 12 pixels inside the frame.
            this.GtkAlignment2.LeftPadding = 12;

            this.elementPanel = new WaveEditor.GTKUtils.Widgets.PropertyPanel();
            this.elementPanel.Events = Gdk.EventMask.ButtonPressMask;
            this.elementPanel.Name = "elementPanel";
            this.elementPanel.Mask = 0;
            this.GtkAlignment2.Add(this.elementPanel);
            this.frame1.Add(this.GtkAlignment2);

            this.elementName = new Gtk.Label();
            this.elementName.Name = "elementName";
            // Placeholder text; ListWidget later sets the item type's name in its place.
            this.elementName.LabelProp = Mono.Unix.Catalog.GetString("<b>GtkFrame</b>");
            this.elementName.UseMarkup = true;
            this.frame1.LabelWidget = this.elementName;

            this.vbox1.Add(this.frame1);
            Gtk.Box.BoxChild frameChild = (Gtk.Box.BoxChild)this.vbox1[this.frame1];
            frameChild.Position = 3;

            // ShowAll on the child makes the inner widgets visible, while Hide keeps this
            // container hidden until its parent shows it.
            this.Add(this.vbox1);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            this.Hide();

            this.addButton.Clicked += this.OnAddClicked;
            this.removeButton.Clicked += this.OnRemoveClicked;
        }
    }
}
