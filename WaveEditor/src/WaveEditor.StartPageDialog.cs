/*
 * Builds the start page: a welcome title over two columns and a resources row, ended by a single
 * button. The left column holds fixed-width Start and Recent panels, the right column a scrolled
 * News panel and a Getting Started entry with a clickable image; each panel starts with only its
 * title label, leaving entries to be packed in after Build. Build shows the children without
 * calling Show on the dialog and connects only the Getting Started image's click handler.
 */
namespace WaveEditor
{
    using System;
    using Gtk;
    using Mono.Unix;

    public partial class StartPageDialog
    {
        /// <summary>
        /// A welcome title; on the left the start links and the recent projects, on the right
        /// the news and getting started; the link row at the bottom; a close button.
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.StartPageDialog";
            this.Title = Catalog.GetString("Start Page");
            this.WindowPosition = WindowPosition.CenterOnParent;
            // The dialog is not made modal and opens at 900 by 560.
            this.DefaultWidth = 900;
            this.DefaultHeight = 560;

            this.vbox2 = this.VBox;
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            this.vbox2.BorderWidth = 12;

            this.WelcomeTitle = new Label(Catalog.GetString("Welcome to Wave Visual Editor")) { Name = "WelcomeTitle", Xalign = 0F };
            this.vbox2.PackStart(this.WelcomeTitle, false, false, 0);

            this.hbox3 = new HBox() { Name = "hbox3", Spacing = 12 };

            // Left column: start links (added by the constructor) and recent projects.
            this.vbox3 = new VBox() { Name = "vbox3", Spacing = 12, WidthRequest = 280 };
            // Frames with ShadowType.None group the panels without drawing a border.
            this.StartPanel = new Frame() { Name = "StartPanel", ShadowType = ShadowType.None };
            this.GtkAlignment = new Alignment(0F, 0F, 1F, 1F) { Name = "GtkAlignment" };
            this.vbox4 = new VBox() { Name = "vbox4", Spacing = 6 };
            this.StartTitle = new Label(Catalog.GetString("Start")) { Name = "StartTitle", Xalign = 0F };
            this.vbox4.PackStart(this.StartTitle, false, false, 0);
            this.GtkAlignment.Add(this.vbox4);
            this.StartPanel.Add(this.GtkAlignment);
            // The Start panel keeps its natural height, while RecentFrame below is packed to
            // expand and takes the extra height of the left column.
            this.vbox3.PackStart(this.StartPanel, false, false, 0);

            this.RecentFrame = new Frame() { Name = "RecentFrame", ShadowType = ShadowType.None };
            this.GtkAlignment1 = new Alignment(0F, 0F, 1F, 1F) { Name = "GtkAlignment1" };
            this.recentPanel = new VBox() { Name = "recentPanel", Spacing = 6 };
            this.RecentTitle = new Label(Catalog.GetString("Recent")) { Name = "RecentTitle", Xalign = 0F };
            this.recentPanel.PackStart(this.RecentTitle, false, false, 0);
            this.GtkAlignment1.Add(this.recentPanel);
            this.RecentFrame.Add(this.GtkAlignment1);
            this.vbox3.PackStart(this.RecentFrame, true, true, 0);
            // vbox3 is packed without expanding and asks for 280 pixels, so when the window grows
            // the extra width goes to the right column.
            this.hbox3.PackStart(this.vbox3, false, false, 0);

            // Right column: news (filled from the feed) and getting started.
            this.vbox6 = new VBox() { Name = "vbox6", Spacing = 12 };
            this.NewsFrame = new Frame() { Name = "NewsFrame", ShadowType = ShadowType.None };
            this.GtkScrolledWindow = new ScrolledWindow() { Name = "GtkScrolledWindow", ShadowType = ShadowType.None };
            this.GtkAlignment2 = new Alignment(0F, 0F, 1F, 1F) { Name = "GtkAlignment2" };
            this.NewsPanel = new VBox() { Name = "NewsPanel", Spacing = 6 };
            this.NewsTitle = new Label(Catalog.GetString("News")) { Name = "NewsTitle", Xalign = 0F };
            this.NewsPanel.PackStart(this.NewsTitle, false, false, 0);
            this.GtkAlignment2.Add(this.NewsPanel);
            // NewsPanel has no scrolling of its own, so it goes into the scrolled window through a
            // viewport and scrolls once its entries outgrow the frame.
            this.GtkScrolledWindow.AddWithViewport(this.GtkAlignment2);
            this.NewsFrame.Add(this.GtkScrolledWindow);
            // NewsFrame expands, so News takes whatever height the Getting Started frame, packed
            // without expanding, leaves over.
            this.vbox6.PackStart(this.NewsFrame, true, true, 0);

            this.GettingStartFrame = new Frame() { Name = "GettingStartFrame", ShadowType = ShadowType.None };
            this.GtkAlignment3 = new Alignment(0F, 0F, 1F, 1F) { Name = "GtkAlignment3" };
            this.GetttingStartPanel = new VBox() { Name = "GetttingStartPanel", Spacing = 6 };
            this.GettingStartTitle = new Label(Catalog.GetString("Getting Started")) { Name = "GettingStartTitle", Xalign = 0F };
            this.GetttingStartPanel.PackStart(this.GettingStartTitle, false, false, 0);
            this.hbox1 = new HBox() { Name = "hbox1", Spacing = 12 };
            // ReliefStyle.None draws the button without a border, so the logo looks like a plain
            // image yet still raises Clicked.
            this.GettingStartImage = new Button() { Name = "GettingStartImage", CanFocus = true, Relief = ReliefStyle.None };
            // Loads the same logoAbout.png as the About dialog; the Pixbuf constructor throws if
            // it can't be loaded.
            this.GettingStartImage.Image = new Image(new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/logoAbout.png")));
            this.hbox1.PackStart(this.GettingStartImage, false, false, 0);
            this.vbox5 = new VBox() { Name = "vbox5", Spacing = 6 };
            this.label1 = new Label(Catalog.GetString("<b>Getting started video</b>")) { Name = "label1", Xalign = 0F, UseMarkup = true };
            // Wrap lets the description break across lines within the space left beside the image.
            this.label2 = new Label(Catalog.GetString("Learn the basics of the editor: create a project, add entities and components, and run your game.")) { Name = "label2", Xalign = 0F, Wrap = true };
            this.vbox5.PackStart(this.label1, false, false, 0);
            this.vbox5.PackStart(this.label2, false, false, 0);
            this.hbox1.PackStart(this.vbox5, true, true, 0);
            this.GetttingStartPanel.PackStart(this.hbox1, false, false, 0);
            this.GtkAlignment3.Add(this.GetttingStartPanel);
            this.GettingStartFrame.Add(this.GtkAlignment3);
            this.vbox6.PackStart(this.GettingStartFrame, false, false, 0);
            this.hbox3.PackStart(this.vbox6, true, true, 0);
            this.vbox2.PackStart(this.hbox3, true, true, 0);

            // Bottom row: the constructor adds the Community, Documentation and Samples links.
            this.hbox2 = new HBox() { Name = "hbox2", Spacing = 12 };
            this.label3 = new Label(Catalog.GetString("Resources:")) { Name = "label3" };
            this.hbox2.PackStart(this.label3, false, false, 0);
            // waveIcon comes from the DarkTheme resources; PackEnd pins it to the right end of the
            // row, so links packed from the start stay on the left after "Resources:".
            this.waveIcon = new Image(new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/icon.png"))) { Name = "waveIcon" };
            this.hbox2.PackEnd(this.waveIcon, false, false, 0);
            this.vbox2.PackStart(this.hbox2, false, false, 0);

            this.buttonOk = new Button(Stock.Close) { Name = "buttonOk", CanDefault = true, CanFocus = true };
            // The button shows Close but answers ResponseType.Ok.
            this.AddActionWidget(this.buttonOk, ResponseType.Ok);

            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.GettingStartImage.Clicked += new EventHandler(this.OnGettingStartImageClicked);
        }
    }
}
