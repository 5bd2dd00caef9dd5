using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Gtk;
using Pango;

namespace WaveEditor.Dialogs
{
	/// <summary>
	/// About dialog
	/// </summary>
	public partial class About : Dialog
    {
        VBox vbox2;
        HBox hbox1;
        Image logo;
        VBox vbox3;
        Label name;
        Label version;
        Label license;
        HBox hbox2;
        Button webButton;
        Button facebookButton;
        Button twitterButton;
        VBox vbox5;
        ScrolledWindow scrolledwindow1;
        Expander moreDetails;
        VBox content;
        VBox developerTeam;
        Label label2;
        ScrolledWindow GtkScrolledWindow1;
        TextView textview2;
        VBox SpecialThanks;
        Label label1;
        ScrolledWindow GtkScrolledWindow;
        TextView textview1;
        Label GtkLabel4;
        Button cerrarButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="WaveEditor.Dialogs.About"/> class.
		/// </summary>
		public About()
		{
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.Build();
			// Font names are Pango strings that combine family and point size.
			this.name.ModifyFont(FontDescription.FromString("Arial 28"));
			this.version.ModifyFont(FontDescription.FromString("Arial 10"));
			Version ver = Assembly.GetExecutingAssembly().GetName().Version;
			// Only Major, Minor and Build are shown; the Revision part of the assembly version is
			// left out.
			this.version.Text = string.Format("<i>Version {0}.{1}.{2}</i>", ver.Major, ver.Minor, ver.Build);
			// UseMarkup must be set for the italic tags in the text to render instead of showing
			// as literal text.
			this.version.UseMarkup = true;
			// The close button gets initial focus, so pressing Enter closes the dialog.
			this.cerrarButton.GrabFocus();
		}

		/// <summary>
		/// Call the browser with web link
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		protected void OnWebButtonClicked(object sender, EventArgs e)
		{
			// Process.Start with a URL opens it in the system's default browser.
			Process.Start("http://product.example");
		}

		/// <summary>
		/// Call the browser with facebook link
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		protected void OnFacebookButtonClicked(object sender, EventArgs e)
		{
			Process.Start("https://www.facebook.com/exampleproduct");
		}

		/// <summary>
		/// Call the browser with twitter link
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		protected void OnTwitterButtonClicked(object sender, EventArgs e)
		{
			Process.Start("https://twitter.com/ExampleProductTeam");
		}

		/// <summary>
		/// Manage the more detail action
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		protected void OnMoreDetailsActivated(object sender, EventArgs e)
		{
			// Expanded already holds the new state when this handler runs, so the dialog grows to
			// show the details and shrinks back when they are hidden.
			if (this.moreDetails.Expanded)
			{
				this.HeightRequest = 550;
			}
			else
			{
				this.HeightRequest = 380;
			}
		}
	}
}
