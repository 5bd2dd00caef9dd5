/*
 * Shows the start page with fixed web links, New and Open Project links, the recent projects list
 * and up to three news items from a web feed. Project actions destroy the dialog first and then
 * send a message through MessengerService for other code to handle. GetNews runs as a
 * fire-and-forget async method: the feed is read on a pool thread, and the news widgets are built
 * later on the GTK thread. If the feed fails to load, the news panel stays empty and the dialog
 * works as usual.
 */
using System;
using System.ServiceModel.Syndication;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.GTKUtils.Widgets;
using WaveEditor.Core.ViewModels;
using WaveEngine.Framework;

namespace WaveEditor
{
    using Gdk;
    using Gtk;

    public partial class StartPageDialog : Dialog
    {
        /// <summary>
        /// The news loop stops after packing this many feed items.
        /// </summary>
        const int MAX_NEWS = 3;
        /// <summary>
        /// Summaries are cut to this many characters, and "..." is appended whether or not they
        /// were cut.
        /// </summary>
        const int MAX_SUMMARY_CHARS = 300;

        static Color gray = new Color(100, 100, 100);
        /// <summary>
        /// One font instance shared by every summary label.
        /// </summary>
        static Pango.FontDescription italicFont = new Pango.FontDescription()
        {
            Style = Pango.Style.Italic
        };

        private Gtk.VBox vbox2;
        private Gtk.Label WelcomeTitle;
        private Gtk.HBox hbox3;
        private Gtk.VBox vbox3;
        private Gtk.Frame StartPanel;
        private Gtk.Alignment GtkAlignment;
        private Gtk.VBox vbox4;
        private Gtk.Label StartTitle;
        private Gtk.Frame RecentFrame;
        private Gtk.Alignment GtkAlignment1;
        private Gtk.VBox recentPanel;
        private Gtk.Label RecentTitle;
        private Gtk.VBox vbox6;
        private Gtk.Frame NewsFrame;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.Alignment GtkAlignment2;
        private Gtk.VBox NewsPanel;
        private Gtk.Label NewsTitle;
        private Gtk.Frame GettingStartFrame;
        private Gtk.Alignment GtkAlignment3;
        private Gtk.VBox GetttingStartPanel;
        private Gtk.HBox hbox1;
        private Gtk.Button GettingStartImage;
        private Gtk.VBox vbox5;
        private Gtk.Label label1;
        private Gtk.Label label2;
        private Gtk.Label GettingStartTitle;
        private Gtk.HBox hbox2;
        private Gtk.Label label3;
        private Gtk.Image waveIcon;
        private Gtk.Button buttonOk;

        public StartPageDialog() : base()
        {
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));

            // Creates the title labels, panels and hbox2/vbox4 that the code below styles and
            // fills.
            this.Build();

            this.WelcomeTitle.ModifyFont(Pango.FontDescription.FromString("Arial 24"));
            this.StartTitle.ModifyFont(Pango.FontDescription.FromString("Arial 14"));
            this.RecentTitle.ModifyFont(Pango.FontDescription.FromString("Arial 14"));
            this.NewsTitle.ModifyFont(Pango.FontDescription.FromString("Arial 14"));
            this.GettingStartTitle.ModifyFont(Pango.FontDescription.FromString("Arial 14"));

            // The same variable is reused for each link; the click lambdas do not read it, so
            // reassigning it does not affect earlier handlers.
            HyperLink button = new HyperLink("Community");
            button.Clicked += (s, o) =>
            {
                WaveEditorServices.ProcessService.StartUrl(@"http://forum.example/");
            };
            this.hbox2.PackStart(button, false, false, 0);

            button = new HyperLink("Documentation");
            button.Clicked += (s, o) =>
            {
                WaveEditorServices.ProcessService.StartUrl(@"https://docs.example/Documentation/wiki");
            };
            this.hbox2.PackStart(button, false, false, 0);

            button = new HyperLink("Samples");
            button.Clicked += (s, o) =>
            {
                WaveEditorServices.ProcessService.StartUrl(@"https://samples.example/QuickStarters");
            };
            this.hbox2.PackStart(button, false, false, 0);

            button = new HyperLink("New Project");
            button.Xalign = 0;
            button.Clicked += (s, o) =>            
            {
                // The dialog is destroyed before the message is sent, so it is already gone when
                // the new-project handling starts.
                this.Destroy();
                WaveEditorServices.MessengerService.Send(new NewProjectMessage());
            };
            this.vbox4.PackStart(button, false, false, 0);

            button = new HyperLink("Open Project");
            button.Xalign = 0;
            button.Clicked += (s, o) =>
            {
                this.Destroy();
                WaveEditorServices.MessengerService.Send(new OpenProjectMessage());
            };
            this.vbox4.PackStart(button, false, false, 0);

            // Recent projects are added in the same call; news arrives later and shows its own
            // panel, because ShowAll below has already run by then.
            this.GetRecentProjects();
            this.GetNews();

            this.ShowAll();
        }

        /// <summary>
        /// Adds one link per recent project, labelled with its file name without extension, so
        /// "C:/Games/Tank.wproj" shows as "Tank".
        /// </summary>
        private void GetRecentProjects()
        {
            var projects = WaveEditorServices.ConfigurationService.RecentProjects;

            if (projects.Count > 0)
            {
                foreach (var recent in projects)
                {
                    var recentButton = new HyperLink(System.IO.Path.GetFileNameWithoutExtension(recent.Path));
                    // The foreach variable is a new one each pass in C# 5 and later, so each
                    // button loads its own project path.
                    recentButton.Clicked += (s, e) =>
                        {
                            this.Destroy();
                            WaveEditorServices.MessengerService.Send(new LoadProjectMessage(recent.Path));
                        };
                    recentButton.SetAlignment(0, 0.5f);
                    this.recentPanel.PackStart(recentButton, false, false, 0);
                }
            }
        }

        private async void GetNews()
        {           
            // Empty until the feed loads.
            var feed = new SyndicationFeed();
            try
            {
                // The network read runs off the GTK thread so the dialog stays responsive while
                // the feed downloads.
                feed = await Task.Run(() =>
                {
                    var reader = System.Xml.XmlReader.Create(new Uri(@"http://news.example/feed/").AbsoluteUri);
                    var loaded = SyndicationFeed.Load(reader);
                    reader.Close();
                    return loaded;
                });
            }
            catch (Exception)
            {
                // Internet is not available
                // It is a common exception if the user do not have access to internet 
            }

            // GTK# 2 sets no SynchronizationContext, so the await resumes on a pool thread: the
            // widgets are built on the GTK thread, where a bad item is swallowed as before.
            Gtk.Application.Invoke(delegate
            {
                try
                {
                    // Counted before the check at the bottom, so items 1, 2 and 3 are packed and
                    // the loop breaks right after the third.
                    int newsCount = 0;
                    foreach (var album in feed.Items)
                    {
                        newsCount++;
                        var box = new Gtk.VBox();
                        var titleButton = new HyperLink(album.Title.Text);
                        titleButton.Clicked += (o, args) =>
                        {
                            var link = album.Links[0].Uri;
                            // Only absolute http or https links are opened; other schemes and
                            // relative links do nothing when clicked.
                            if (IsWebLink(link))
                            {
                                WaveEditorServices.ProcessService.StartUrl(link.ToString());
                            }
                        };
                        titleButton.SetAlignment(0, 0.5f);
                        box.PackStart(titleButton, false, false, 0);
                        // The lazy pattern removes each tag separately, so "<p>Hi
                        // <b>there</b></p>" becomes "Hi there".
                        var noHTMLString = Regex.Replace(album.Summary.Text, "<.*?>", string.Empty);
                        // Length of the kept prefix: a 450-character summary keeps 300, a
                        // 120-character one keeps all 120.
                        var summaryText = noHTMLString.Length > MAX_SUMMARY_CHARS ? MAX_SUMMARY_CHARS : noHTMLString.Length;
                        var summaryLabel = new Label(string.Format("{0}...", noHTMLString.Substring(0, summaryText)));
                        summaryLabel.WidthRequest = 520;
                        summaryLabel.SetAlignment(0, 0.5f);
                        summaryLabel.Justify = Justification.Fill;
                        summaryLabel.UseMarkup = true;
                        summaryLabel.ModifyText(StateType.Normal, gray);
                        summaryLabel.ModifyFont(italicFont);                        
                        summaryLabel.Wrap = true;
                        box.PackStart(summaryLabel, false, false, 0);
                        this.NewsPanel.PackStart(box, false, false, 0);

                        // An exception in any item ends the loop and is swallowed by the catch
                        // below; items already packed stay on the panel.
                        if (newsCount >= MAX_NEWS)
                        {
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Runs whether or not the feed loaded.
                this.NewsPanel.ShowAll();
            });
        }

        private static bool IsWebLink(Uri link)
        {
            return link != null
                && link.IsAbsoluteUri
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Opens the URL with Process.Start directly rather than going through ProcessService.
        /// </summary>
        protected void OnGettingStartImageClicked(object sender, EventArgs e)
        {            
            System.Diagnostics.Process.Start(@"https://video.example/getting-started");
        }

    }
}
