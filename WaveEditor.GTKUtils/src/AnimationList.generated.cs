/*
 * Lays out the clip list widget: a labelled frame holding the clip tree view, above a row with the
 * add and delete buttons. AnimationList's constructor calls Build first, then adds the tree
 * columns and connects the button handlers to the fields created here.
 */
namespace WaveEditor.GTKUtils {
    
    
    public partial class AnimationList {
        
        /// <summary>
        /// Outer vertical box, with the frame on top and the button row below.
        /// </summary>
        private global::Gtk.VBox vbox3;
        
        private global::Gtk.Frame frame2;
        
        private global::Gtk.Alignment GtkAlignment2;
        
        /// <summary>
        /// Gets its columns and store from the AnimationList constructor, not here.
        /// </summary>
        private global::Gtk.TreeView clipsTreeView;
        
        private global::Gtk.Label GtkLabel2;
        
        private global::Gtk.HBox hbox2;
        
        private global::Gtk.Button addButton;
        
        private global::Gtk.Button deleteButton;
        
        /// <summary>
        /// Must run before any use of the fields above, which stay null until it does.
        /// </summary>
        protected virtual void Build() {
            global::Stetic.Gui.Initialize(this);
            // Widget WaveEditor.GTKUtils.AnimationList
            global::Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.GTKUtils.AnimationList";
            // Container child WaveEditor.GTKUtils.AnimationList.Gtk.Container+ContainerChild
            this.vbox3 = new global::Gtk.VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            // Container child vbox3.Gtk.Box+BoxChild
            this.frame2 = new global::Gtk.Frame();
            this.frame2.Name = "frame2";
            // Container child frame2.Gtk.Container+ContainerChild
            this.GtkAlignment2 = new global::Gtk.Alignment(0F, 0F, 1F, 1F);
            this.GtkAlignment2.Name = "GtkAlignment2";
            this.GtkAlignment2.TopPadding = ((uint)(5));
            // Container child GtkAlignment2.Gtk.Container+ContainerChild
            this.clipsTreeView = new global::Gtk.TreeView();
            this.clipsTreeView.CanFocus = true;
            this.clipsTreeView.Name = "clipsTreeView";
            this.GtkAlignment2.Add(this.clipsTreeView);
            this.frame2.Add(this.GtkAlignment2);
            // Container child frame2.Gtk.Container+ContainerChild
            this.GtkLabel2 = new global::Gtk.Label();
            this.GtkLabel2.Name = "GtkLabel2";
            // Catalog.GetString looks the label up in the translation catalog, and UseMarkup lets
            // it carry Pango markup.
            this.GtkLabel2.LabelProp = global::Mono.Unix.Catalog.GetString("Animations");
            this.GtkLabel2.UseMarkup = true;
            this.frame2.LabelWidget = this.GtkLabel2;
            this.vbox3.Add(this.frame2);
            global::Gtk.Box.BoxChild w3 = ((global::Gtk.Box.BoxChild)(this.vbox3[this.frame2]));
            w3.Position = 0;
            // Container child vbox3.Gtk.Box+BoxChild
            this.hbox2 = new global::Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            // Container child hbox2.Gtk.Box+BoxChild
            this.addButton = new global::Gtk.Button();
            this.addButton.CanFocus = true;
            this.addButton.Name = "addButton";
            this.addButton.UseUnderline = true;
            global::Gtk.Image w4 = new global::Gtk.Image();
            // Icons load from a path relative to the application base directory, not the working
            // directory.
            w4.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/plus.png"));
            this.addButton.Image = w4;
            this.hbox2.Add(this.addButton);
            global::Gtk.Box.BoxChild w5 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.addButton]));
            // PackType End with Expand and Fill false keeps both buttons at their natural size at
            // the right end of the row.
            w5.PackType = global::Gtk.PackType.End;
            w5.Position = 1;
            w5.Expand = false;
            w5.Fill = false;
            // Container child hbox2.Gtk.Box+BoxChild
            this.deleteButton = new global::Gtk.Button();
            this.deleteButton.CanFocus = true;
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseUnderline = true;
            global::Gtk.Image w6 = new global::Gtk.Image();
            w6.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/minus.png"));
            this.deleteButton.Image = w6;
            this.hbox2.Add(this.deleteButton);
            global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.hbox2[this.deleteButton]));
            w7.PackType = global::Gtk.PackType.End;
            w7.Position = 2;
            w7.Expand = false;
            w7.Fill = false;
            this.vbox3.Add(this.hbox2);
            global::Gtk.Box.BoxChild w8 = ((global::Gtk.Box.BoxChild)(this.vbox3[this.hbox2]));
            // The button row does not expand, so extra height goes to the frame with the tree.
            w8.Position = 1;
            w8.Expand = false;
            w8.Fill = false;
            this.Add(this.vbox3);
            if ((this.Child != null)) {
                this.Child.ShowAll();
            }
            // Children are shown but the widget itself is left hidden; whoever adds it must call
            // Show or ShowAll on it.
            this.Hide();
        }
    }
}
