/*
 * Builds the joint dialog's layout: a horizontal pane with the joint name list and its plus and
 * minus buttons on the left, a scrollable property panel on the right, and Cancel and OK buttons
 * in the action area. Joints3DMapDialog's constructor calls Build after setting the icon, then
 * adds the name column and store to tJointNames. The click handlers are connected at the end of
 * Build, after the dialog is shown.
 */
namespace WaveEditor.GTKUtils.Dialogs {
    
    
    public partial class Joints3DMapDialog {
        
        private global::Gtk.HPaned hpaned1;
        
        private global::Gtk.VBox vbox2;
        
        private global::Gtk.ScrolledWindow scrolledwindow1;
        
        /// <summary>
        /// Columns, store and the selection handler are added by the dialog's constructor.
        /// </summary>
        private global::Gtk.TreeView tJointNames;
        
        private global::Gtk.HBox hbox1;
        
        private global::Gtk.Button bMinus;
        
        private global::Gtk.Button bPlus;
        
        private global::Gtk.ScrolledWindow scrolledwindow2;
        
        /// <summary>
        /// Shows the properties of whichever joint is selected in tJointNames.
        /// </summary>
        private global::WaveEditor.GTKUtils.Widgets.PropertyPanel propertyPanel;
        
        private global::Gtk.Button buttonCancel;
        
        private global::Gtk.Button buttonOk;
        
        /// <summary>
        /// Creates every field above; until it runs they are null.
        /// </summary>
        protected virtual void Build() {
            global::Stetic.Gui.Initialize(this);
            // Widget WaveEditor.GTKUtils.Dialogs.Joints3DMapDialog
            this.WidthRequest = 748;
            this.HeightRequest = 482;
            this.Name = "WaveEditor.GTKUtils.Dialogs.Joints3DMapDialog";
            this.Title = global::Mono.Unix.Catalog.GetString("Joints 3D Map");
            // CenterAlways keeps the dialog centred on screen.
            this.WindowPosition = global::Gtk.WindowPosition.CenterAlways;
            // Internal child WaveEditor.GTKUtils.Dialogs.Joints3DMapDialog.VBox
            global::Gtk.VBox w1 = this.VBox;
            w1.Name = "dialog1_VBox";
            w1.BorderWidth = ((uint)(2));
            // Container child dialog1_VBox.Gtk.Box+BoxChild
            this.hpaned1 = new global::Gtk.HPaned();
            this.hpaned1.CanFocus = true;
            this.hpaned1.Name = "hpaned1";
            // The divider starts 259 pixels from the left edge.
            this.hpaned1.Position = 259;
            this.hpaned1.BorderWidth = ((uint)(8));
            // Container child hpaned1.Gtk.Paned+PanedChild
            this.vbox2 = new global::Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            // Container child vbox2.Gtk.Box+BoxChild
            this.scrolledwindow1 = new global::Gtk.ScrolledWindow();
            this.scrolledwindow1.CanFocus = true;
            this.scrolledwindow1.Name = "scrolledwindow1";
            this.scrolledwindow1.ShadowType = global::Gtk.ShadowType.In;
            // Container child scrolledwindow1.Gtk.Container+ContainerChild
            this.tJointNames = new global::Gtk.TreeView();
            this.tJointNames.CanFocus = true;
            this.tJointNames.Name = "tJointNames";
            this.scrolledwindow1.Add(this.tJointNames);
            this.vbox2.Add(this.scrolledwindow1);
            global::Gtk.Box.BoxChild w3 = ((global::Gtk.Box.BoxChild)(this.vbox2[this.scrolledwindow1]));
            w3.Position = 0;
            // Container child vbox2.Gtk.Box+BoxChild
            this.hbox1 = new global::Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;
            // Container child hbox1.Gtk.Box+BoxChild
            this.bMinus = new global::Gtk.Button();
            this.bMinus.TooltipMarkup = "Remove Joint";
            this.bMinus.CanFocus = true;
            this.bMinus.Name = "bMinus";
            this.bMinus.UseUnderline = true;
            global::Gtk.Image w4 = new global::Gtk.Image();
            w4.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/minus.png"));
            this.bMinus.Image = w4;
            this.hbox1.Add(this.bMinus);
            global::Gtk.Box.BoxChild w5 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.bMinus]));
            // Both buttons pack from the end of the row with Expand and Fill off, so they keep
            // their icon size at the right.
            w5.PackType = global::Gtk.PackType.End;
            w5.Position = 1;
            w5.Expand = false;
            w5.Fill = false;
            // Container child hbox1.Gtk.Box+BoxChild
            this.bPlus = new global::Gtk.Button();
            this.bPlus.TooltipMarkup = "Add Joint";
            this.bPlus.CanFocus = true;
            this.bPlus.Name = "bPlus";
            this.bPlus.UseUnderline = true;
            global::Gtk.Image w6 = new global::Gtk.Image();
            w6.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/plus.png"));
            this.bPlus.Image = w6;
            this.hbox1.Add(this.bPlus);
            global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.bPlus]));
            w7.PackType = global::Gtk.PackType.End;
            w7.Position = 2;
            w7.Expand = false;
            w7.Fill = false;
            this.vbox2.Add(this.hbox1);
            global::Gtk.Box.BoxChild w8 = ((global::Gtk.Box.BoxChild)(this.vbox2[this.hbox1]));
            // Packed at the end of vbox2 without expanding, the button row sits below the list,
            // which takes the extra height.
            w8.PackType = global::Gtk.PackType.End;
            w8.Position = 1;
            w8.Expand = false;
            w8.Fill = false;
            this.hpaned1.Add(this.vbox2);
            global::Gtk.Paned.PanedChild w9 = ((global::Gtk.Paned.PanedChild)(this.hpaned1[this.vbox2]));
            // Resize false keeps the list pane's width when the dialog grows, so the extra width
            // goes to the property panel.
            w9.Resize = false;
            // Container child hpaned1.Gtk.Paned+PanedChild
            this.scrolledwindow2 = new global::Gtk.ScrolledWindow();
            this.scrolledwindow2.CanFocus = true;
            this.scrolledwindow2.Name = "scrolledwindow2";
            this.scrolledwindow2.ShadowType = global::Gtk.ShadowType.In;
            // Container child scrolledwindow2.Gtk.Container+ContainerChild
            global::Gtk.Viewport w10 = new global::Gtk.Viewport();
            w10.ShadowType = global::Gtk.ShadowType.None;
            // Container child GtkViewport.Gtk.Container+ContainerChild
            this.propertyPanel = new global::WaveEditor.GTKUtils.Widgets.PropertyPanel();
            // Lets the panel receive mouse button presses.
            this.propertyPanel.Events = global::Gdk.EventMask.ButtonPressMask;
            this.propertyPanel.Name = "propertyPanel";
            this.propertyPanel.Mask = 0;
            w10.Add(this.propertyPanel);
            this.scrolledwindow2.Add(w10);
            this.hpaned1.Add(this.scrolledwindow2);
            w1.Add(this.hpaned1);
            // The pane fills the dialog's content box above the action area.
            global::Gtk.Box.BoxChild w13 = ((global::Gtk.Box.BoxChild)(w1[this.hpaned1]));
            w13.Position = 0;
            // Internal child WaveEditor.GTKUtils.Dialogs.Joints3DMapDialog.ActionArea
            global::Gtk.HButtonBox w14 = this.ActionArea;
            w14.Name = "dialog1_ActionArea";
            w14.Spacing = 10;
            w14.BorderWidth = ((uint)(5));
            w14.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
            // Container child dialog1_ActionArea.Gtk.ButtonBox+ButtonBoxChild
            this.buttonCancel = new global::Gtk.Button();
            this.buttonCancel.CanDefault = true;
            this.buttonCancel.CanFocus = true;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseStock = true;
            this.buttonCancel.UseUnderline = true;
            // With UseStock the label names a stock item, giving the standard translated text and
            // icon.
            this.buttonCancel.Label = "gtk-cancel";
            // Response -6 is Gtk.ResponseType.Cancel and -5 is Ok, the values Run returns when
            // these buttons are pressed.
            this.AddActionWidget(this.buttonCancel, -6);
            global::Gtk.ButtonBox.ButtonBoxChild w15 = ((global::Gtk.ButtonBox.ButtonBoxChild)(w14[this.buttonCancel]));
            w15.Expand = false;
            w15.Fill = false;
            // Container child dialog1_ActionArea.Gtk.ButtonBox+ButtonBoxChild
            this.buttonOk = new global::Gtk.Button();
            this.buttonOk.CanDefault = true;
            this.buttonOk.CanFocus = true;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseStock = true;
            this.buttonOk.UseUnderline = true;
            this.buttonOk.Label = "gtk-ok";
            this.AddActionWidget(this.buttonOk, -5);
            global::Gtk.ButtonBox.ButtonBoxChild w16 = ((global::Gtk.ButtonBox.ButtonBoxChild)(w14[this.buttonOk]));
            w16.Position = 1;
            w16.Expand = false;
            w16.Fill = false;
            if ((this.Child != null)) {
                this.Child.ShowAll();
            }
            this.DefaultWidth = 748;
            this.DefaultHeight = 482;
            // The dialog is shown as soon as Build finishes, unlike AnimationList, which hides
            // itself.
            this.Show();
            // OnButtonOkClicked fills Dictionary when OK is clicked.
            this.bPlus.Clicked += new global::System.EventHandler(this.OnBPlusClicked);
            this.bMinus.Clicked += new global::System.EventHandler(this.OnBMinusClicked);
            this.buttonOk.Clicked += new global::System.EventHandler(this.OnButtonOkClicked);
        }
    }
}
