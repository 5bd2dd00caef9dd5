namespace WaveEditor.Dialogs
{
    using System;
    using Gtk;
    using Mono.Unix;

    public partial class About
    {
        /// <summary>
        /// Logo beside name, version and copyright; the web and social buttons; an expander that
        /// shows the team and the thanks; a close button.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.Dialogs.About";
            this.Title = Catalog.GetString("About");
            this.WindowPosition = WindowPosition.CenterOnParent;
            // With resizing off the user can't drag the window size; HeightRequest sets 380 pixels
            // as the minimum height.
            this.Resizable = false;
            this.DefaultWidth = 500;
            this.HeightRequest = 380;

            // vbox2 is the dialog's own content box, not a new widget, so everything packed into
            // it lands above the action area.
            this.vbox2 = this.VBox;
            this.vbox2.Name = "vbox2";
            this.vbox2.BorderWidth = 6;

            this.hbox1 = new HBox() { Name = "hbox1", Spacing = 12 };
            // The logo loads from Resources under the base directory; the Pixbuf constructor
            // throws if the file can't be loaded, which stops Build.
            this.logo = new Image(new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/logoAbout.png"))) { Name = "logo" };
            this.hbox1.PackStart(this.logo, false, false, 0);

            this.vbox3 = new VBox() { Name = "vbox3", Spacing = 6 };
            this.name = new Label(Catalog.GetString("Wave Visual Editor")) { Name = "name", Xalign = 0F };
            this.version = new Label(Catalog.GetString("<i>Version X</i>")) { Name = "version", Xalign = 0F, UseMarkup = true };
            this.license = new Label(AssemblyVersionInformation.AssemblyCopyright) { Name = "license", Xalign = 0F };
            this.vbox3.PackStart(this.name, false, false, 0);
            this.vbox3.PackStart(this.version, false, false, 0);
            this.vbox3.PackStart(this.license, false, false, 0);

            this.hbox2 = new HBox() { Name = "hbox2", Spacing = 6 };
            this.webButton = new Button(Catalog.GetString("Web")) { Name = "webButton" };
            this.facebookButton = new Button(Catalog.GetString("Facebook")) { Name = "facebookButton" };
            this.twitterButton = new Button(Catalog.GetString("Twitter")) { Name = "twitterButton" };
            this.hbox2.PackStart(this.webButton, false, false, 0);
            this.hbox2.PackStart(this.facebookButton, false, false, 0);
            this.hbox2.PackStart(this.twitterButton, false, false, 0);
            // PackEnd puts the button row at the bottom of vbox3, under the three labels.
            this.vbox3.PackEnd(this.hbox2, false, false, 0);
            this.hbox1.PackStart(this.vbox3, true, true, 0);
            this.vbox2.PackStart(this.hbox1, false, false, 0);

            this.vbox5 = new VBox() { Name = "vbox5", Spacing = 6 };
            // The expander is created without a text label so that GtkLabel4 can be set as its
            // label widget.
            this.moreDetails = new Expander(null) { Name = "moreDetails", CanFocus = true };
            this.GtkLabel4 = new Label(Catalog.GetString("More details")) { Name = "GtkLabel4" };
            this.moreDetails.LabelWidget = this.GtkLabel4;

            this.scrolledwindow1 = new ScrolledWindow() { Name = "scrolledwindow1", ShadowType = ShadowType.None };
            this.content = new VBox() { Name = "content", Spacing = 6 };

            this.developerTeam = new VBox() { Name = "developerTeam", Spacing = 6 };
            this.label2 = new Label(Catalog.GetString("<b>Developer Team</b>")) { Name = "label2", Xalign = 0F, UseMarkup = true };
            // Each text view sits in its own scrolled window 60 pixels high, and both share the
            // outer scrolled window, so long lists scroll inside the expanded area.
            this.GtkScrolledWindow1 = new ScrolledWindow() { Name = "GtkScrolledWindow1", ShadowType = ShadowType.In, HeightRequest = 60 };
            // Not editable and with no cursor, the text views only display their text.
            this.textview2 = new TextView() { Name = "textview2", Editable = false, CursorVisible = false };
            this.GtkScrolledWindow1.Add(this.textview2);
            this.developerTeam.PackStart(this.label2, false, false, 0);
            this.developerTeam.PackStart(this.GtkScrolledWindow1, true, true, 0);

            this.SpecialThanks = new VBox() { Name = "SpecialThanks", Spacing = 6 };
            this.label1 = new Label(Catalog.GetString("<b>Special Thanks</b>")) { Name = "label1", Xalign = 0F, UseMarkup = true };
            this.GtkScrolledWindow = new ScrolledWindow() { Name = "GtkScrolledWindow", ShadowType = ShadowType.In, HeightRequest = 60 };
            this.textview1 = new TextView() { Name = "textview1", Editable = false, CursorVisible = false };
            this.GtkScrolledWindow.Add(this.textview1);
            this.SpecialThanks.PackStart(this.label1, false, false, 0);
            this.SpecialThanks.PackStart(this.GtkScrolledWindow, true, true, 0);

            this.content.PackStart(this.developerTeam, true, true, 0);
            this.content.PackStart(this.SpecialThanks, true, true, 0);
            // content is a VBox and can't scroll by itself, so it goes in through a viewport.
            this.scrolledwindow1.AddWithViewport(this.content);
            this.moreDetails.Add(this.scrolledwindow1);
            this.vbox5.PackStart(this.moreDetails, true, true, 0);
            this.vbox2.PackStart(this.vbox5, true, true, 0);

            this.cerrarButton = new Button(Stock.Close) { Name = "cerrarButton", CanDefault = true, CanFocus = true };
            // The Close button answers ResponseType.Close; CanDefault lets it become the dialog's
            // default button.
            this.AddActionWidget(this.cerrarButton, ResponseType.Close);

            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.webButton.Clicked += new EventHandler(this.OnWebButtonClicked);
            this.facebookButton.Clicked += new EventHandler(this.OnFacebookButtonClicked);
            this.twitterButton.Clicked += new EventHandler(this.OnTwitterButtonClicked);
            // Activated is the event OnMoreDetailsActivated receives when the expander is toggled
            // open or shut.
            this.moreDetails.Activated += new EventHandler(this.OnMoreDetailsActivated);
        }
    }
}
