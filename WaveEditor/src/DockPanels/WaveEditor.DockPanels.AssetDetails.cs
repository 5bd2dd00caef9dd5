/*
 * Builds the panel's widget tree and wires its handlers. A vertical box holds three parts: a top
 * bar with the menu button, the filter entry and the "Columns" slider, then a scrolled viewport
 * whose inner `panel` box receives the preview rows from GenerateView, then a footer label for the
 * current path. The constructor calls Build first, and every later method relies on the fields it
 * assigns.
 */
namespace WaveEditor.DockPanels
{
    public partial class AssetDetails
    {
        private global::Gtk.VBox vbox1;
        private global::Gtk.HBox hbox1;
        private global::Gtk.Button MenuButton;
        private global::Gtk.Entry filterEntry;
        private global::Gtk.HBox hbox2;
        private global::Gtk.Label lColumns;
        private global::Gtk.HScale hZoom;
        private global::Gtk.ScrolledWindow scrolledwindow1;
        private global::Gtk.EventBox eventPanel;
        private global::Gtk.VBox panel;
        private global::Gtk.HBox hbox4;
        private global::Gtk.Label lPath;

        protected virtual void Build()
        {
            // Stetic's attach helper is called on this bin before any child is added.
            global::Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.DockPanels.AssetDetails";

            this.vbox1 = new global::Gtk.VBox();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;
            this.vbox1.BorderWidth = 12;

            this.hbox1 = new global::Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.MenuButton = new global::Gtk.Button();
            this.MenuButton.TooltipMarkup = "Create component";
            this.MenuButton.HeightRequest = 0;
            this.MenuButton.CanFocus = true;
            this.MenuButton.Name = "MenuButton";
            this.MenuButton.UseUnderline = true;
            global::Gtk.Image menuButtonImage = new global::Gtk.Image();
            // The initial icon is loaded from a fixed dark-theme path; SetThemeIcons replaces it
            // right after Build.
            menuButtonImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/plus.png"));
            this.MenuButton.Image = menuButtonImage;
            this.hbox1.Add(this.MenuButton);
            global::Gtk.Box.BoxChild menuButtonChild = ((global::Gtk.Box.BoxChild)(this.hbox1[this.MenuButton]));
            menuButtonChild.Position = 0;
            menuButtonChild.Expand = false;
            menuButtonChild.Fill = false;

            this.filterEntry = new global::Gtk.Entry();
            this.filterEntry.WidthRequest = 50;
            this.filterEntry.CanFocus = true;
            this.filterEntry.Name = "filterEntry";
            // The starting text matches defaultFilterText when the catalog returns it
            // untranslated, so the entry opens in its placeholder state.
            this.filterEntry.Text = global::Mono.Unix.Catalog.GetString("Filter Assets...");
            this.filterEntry.IsEditable = true;
            // Character used to mask input when visibility is turned off; the entry stays visible
            // here.
            this.filterEntry.InvisibleChar = '●';
            this.hbox1.Add(this.filterEntry);
            global::Gtk.Box.BoxChild filterEntryChild = ((global::Gtk.Box.BoxChild)(this.hbox1[this.filterEntry]));
            filterEntryChild.Position = 1;

            this.hbox2 = new global::Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;

            this.lColumns = new global::Gtk.Label();
            this.lColumns.Name = "lColumns";
            this.lColumns.LabelProp = global::Mono.Unix.Catalog.GetString("Columns");
            this.hbox2.Add(this.lColumns);
            global::Gtk.Box.BoxChild lColumnsChild = ((global::Gtk.Box.BoxChild)(this.hbox2[this.lColumns]));
            lColumnsChild.Position = 0;
            lColumnsChild.Expand = false;
            lColumnsChild.Fill = false;

            this.hZoom = new global::Gtk.HScale(null);
            this.hZoom.WidthRequest = 100;
            this.hZoom.CanFocus = true;
            this.hZoom.Name = "hZoom";
            // The column slider ranges from 1 to 8 in whole steps; the value 4 set here is
            // replaced by the constructor's currentNColumns.
            this.hZoom.Adjustment.Lower = 1D;
            this.hZoom.Adjustment.Upper = 8D;
            this.hZoom.Adjustment.PageIncrement = 10D;
            this.hZoom.Adjustment.StepIncrement = 1D;
            this.hZoom.Adjustment.Value = 4D;
            this.hZoom.DrawValue = true;
            // No decimals, so the value drawn at the left reads as a whole column count.
            this.hZoom.Digits = 0;
            this.hZoom.ValuePos = global::Gtk.PositionType.Left;
            this.hbox2.Add(this.hZoom);
            global::Gtk.Box.BoxChild hZoomChild = ((global::Gtk.Box.BoxChild)(this.hbox2[this.hZoom]));
            hZoomChild.Position = 1;

            this.hbox1.Add(this.hbox2);
            global::Gtk.Box.BoxChild hbox2Child = ((global::Gtk.Box.BoxChild)(this.hbox1[this.hbox2]));
            hbox2Child.Position = 2;

            this.vbox1.Add(this.hbox1);
            global::Gtk.Box.BoxChild hbox1Child = ((global::Gtk.Box.BoxChild)(this.vbox1[this.hbox1]));
            hbox1Child.Position = 0;
            hbox1Child.Expand = false;
            hbox1Child.Fill = false;

            this.scrolledwindow1 = new global::Gtk.ScrolledWindow();
            this.scrolledwindow1.CanFocus = true;
            this.scrolledwindow1.Name = "scrolledwindow1";
            this.scrolledwindow1.ShadowType = global::Gtk.ShadowType.In;
            // The viewport lets the scrolled window scroll a box that has no native scrolling.
            global::Gtk.Viewport viewport = new global::Gtk.Viewport();
            viewport.ShadowType = global::Gtk.ShadowType.None;

            // The event box gives the grid area its own window so right-clicks reach
            // eventPanel_ButtonReleaseEvent.
            this.eventPanel = new global::Gtk.EventBox();
            this.eventPanel.Name = "eventPanel";

            // GenerateView adds and removes its row boxes here.
            this.panel = new global::Gtk.VBox();
            this.panel.Name = "panel";
            this.panel.Spacing = 6;
            this.eventPanel.Add(this.panel);
            viewport.Add(this.eventPanel);
            this.scrolledwindow1.Add(viewport);
            this.vbox1.Add(this.scrolledwindow1);
            global::Gtk.Box.BoxChild scrolledwindow1Child = ((global::Gtk.Box.BoxChild)(this.vbox1[this.scrolledwindow1]));
            scrolledwindow1Child.Position = 1;

            this.hbox4 = new global::Gtk.HBox();
            this.hbox4.Name = "hbox4";
            this.hbox4.Spacing = 6;

            this.lPath = new global::Gtk.Label();
            this.lPath.Name = "lPath";
            this.lPath.Xalign = 0F;
            this.lPath.UseMarkup = true;
            // Ellipsizing at the start keeps the end of a long path readable.
            this.lPath.Ellipsize = global::Pango.EllipsizeMode.Start;
            this.hbox4.Add(this.lPath);
            global::Gtk.Box.BoxChild lPathChild = ((global::Gtk.Box.BoxChild)(this.hbox4[this.lPath]));
            lPathChild.Position = 0;

            this.vbox1.Add(this.hbox4);
            global::Gtk.Box.BoxChild hbox4Child = ((global::Gtk.Box.BoxChild)(this.vbox1[this.hbox4]));
            hbox4Child.Position = 2;
            hbox4Child.Expand = false;
            hbox4Child.Fill = false;

            this.Add(this.vbox1);
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            // The panel itself starts hidden while its children are already shown, so showing the
            // panel later displays everything.
            this.Hide();

            // Handlers are attached after the tree is complete, so building the widgets raises
            // none of them.
            this.MenuButton.Clicked += new global::System.EventHandler(this.OnMenuButtonClicked);
            this.filterEntry.Changed += new global::System.EventHandler(this.OnFilterEntryChanged);
            this.filterEntry.FocusInEvent += new global::Gtk.FocusInEventHandler(this.OnFilterEntryFocusInEvent);
            this.filterEntry.FocusOutEvent += new global::Gtk.FocusOutEventHandler(this.OnFilterEntryFocusOutEvent);
            this.hZoom.ValueChanged += new global::System.EventHandler(this.OnHZoomValueChanged);
        }
    }
}
