/*
 * A compact status bar shows the signed-in user's name and picture and offers a log-out button.
 * The constructor builds the widgets and puts the part of the authentication user name before '@'
 * in the label. It then starts an asynchronous download of a Gravatar image keyed by an MD5 hash
 * of the full name. Logging out asks for confirmation, saves a project that has changes, resets
 * authentication, quits the GTK loop and requests a restart.
 */
namespace WaveEditor.Widgets 
{
	using System;
	using System.Net;
	using System.Security.Cryptography;
	using System.Text;
	using System.ComponentModel;
	using System.IO;
	using Gtk;
	using WaveEditor.Core;
	using WaveEditor.Core.Services;

	[ToolboxItem(true)]
	public class Login : Gtk.EventBox
	{
		public Menu contextMenu;

		private Gtk.UIManager UIManager;

		private Gtk.Action homeAction;

		private Gtk.Action AccountSettingsAction;

		private Gtk.Action dialogInfoAction;

		private Gtk.Action AccountSettingsAction1;

		private Gtk.Action AccountSettingsAction2;

		private Gtk.Action LogOutAction;

		private Gtk.EventBox eventPanel;

		private Gtk.HBox hbox1;

		private Gtk.Label userName;

		private Gtk.Image photo;

		private Gtk.Button bLogout;

		public Login ()
		{
			// Build must run first, because it creates the label and the image that the following
			// lines write to.
			this.Build ();
			this.ButtonPressEvent += Login_ClientEvent;
			string userName = WaveEditorServices.AuthenticationService.UserName;

			// Split always returns at least one element, so name[0] is the text before the first
			// '@', or the whole name when there is none; "a@b" gives "a".
			string[] name = userName.Split ('@');
			if (name != null && name.Length > 0)
				this.userName.Text = name [0];

			// GetGravatarPhoto is async void, so the constructor returns before any image arrives;
			// the default picture stays in place until then, and for good if the download fails.
			GetGravatarPhoto (userName);
		}

		void Login_ClientEvent (object o, ButtonPressEventArgs args)
		{
		}

		protected void OnBLogoutClicked (object sender, EventArgs e)
		{
			MessageDialog md = new MessageDialog (this.Toplevel as Window, DialogFlags.DestroyWithParent,
				MessageType.Question, ButtonsType.YesNo, "Are your sure that you want to close Wave Visual Editor?");
			md.Title = "Logout";
			md.Modal = false;

			// Run blocks until the user answers; any response other than Yes, including closing
			// the dialog, leaves the session unchanged.
			if (md.Run () == (int)ResponseType.Yes) {
				// Unsaved changes are saved without a further prompt before the session ends.
				if (WaveEditorServices.ProjectService.MadeChanges)
				{
					WaveEditorServices.ProjectService.SaveProject();
				}  
				WaveEditorServices.AuthenticationService.Reset();
				// Quit ends the GTK main loop after authentication has been reset, and the restart
				// is requested last.
				Gtk.Application.Quit();
				WaveEditorServices.ProcessService.Restart();
			}
			md.Destroy ();
		}

		private async void GetGravatarPhoto(string userMail)
		{
			string photohash = HashEmailForGravatar(userMail);
			string url = string.Format("http://www.gravatar.com/avatar/{0}", photohash);
			WebClient request = new WebClient();
            byte[] buffer = null;
            try
            {
			    // A failure in either the download or the image decoding lands in the catch below
			    // and is logged as a warning, and the default picture is kept.
			    buffer = await request.DownloadDataTaskAsync(url);
			
                if(buffer != null)
                {
				    Gdk.Pixbuf photo = new Gdk.Pixbuf (buffer);
				    // Scaled to 24x24 with bilinear filtering so that it fits the 25-pixel-high
				    // bar set in Build.
				    photo = photo.ScaleSimple (24, 24, Gdk.InterpType.Bilinear);
				    this.photo.Pixbuf = photo;
                }
            }
            catch(Exception)
            {
                WaveEditorServices.LogService.WriteWarning("Login", "Error loading user gravatar");
            }
		}

		private string HashEmailForGravatar(string email)
		{
			MD5 md5 = MD5.Create();
 
			
			// Hashes the name exactly as given, in the platform's default encoding, with no
			// trimming or change of case; the 16 MD5 bytes become 32 lowercase hex characters
			// through the "x2" format.
			byte[] hashBytes = md5.ComputeHash(Encoding.Default.GetBytes(email));
 
			
			StringBuilder builder = new StringBuilder();
 
			
			for (int i = 0; i < hashBytes.Length; i++) {
			            builder.Append(hashBytes[i].ToString("x2"));
			        }
			
			return builder.ToString();
	
		}

		/// <summary>
		/// Registers six actions in a UIManager, but only the label, the picture and the button are
		/// placed in the layout.
		/// </summary>
		protected virtual void Build ()
		{
			Stetic.BinContainer container = Stetic.BinContainer.Attach (this);
			this.UIManager = new Gtk.UIManager ();
			Gtk.ActionGroup actionGroup = new Gtk.ActionGroup ("Default");
			this.homeAction = new Gtk.Action ("homeAction", null, null, "gtk-home");
			actionGroup.Add (this.homeAction, null);
			this.AccountSettingsAction = new Gtk.Action ("AccountSettingsAction", Mono.Unix.Catalog.GetString ("Account Settings"), null, null);
			this.AccountSettingsAction.ShortLabel = Mono.Unix.Catalog.GetString ("Account Settings");
			actionGroup.Add (this.AccountSettingsAction, null);
			this.dialogInfoAction = new Gtk.Action ("dialogInfoAction", null, null, "gtk-dialog-info");
			actionGroup.Add (this.dialogInfoAction, null);
			this.AccountSettingsAction1 = new Gtk.Action ("AccountSettingsAction1", Mono.Unix.Catalog.GetString ("Account Settings ..."), null, null);
			this.AccountSettingsAction1.ShortLabel = Mono.Unix.Catalog.GetString ("Account Settings ...");
			actionGroup.Add (this.AccountSettingsAction1, null);
			this.AccountSettingsAction2 = new Gtk.Action ("AccountSettingsAction2", Mono.Unix.Catalog.GetString ("Account Settings ..."), null, null);
			this.AccountSettingsAction2.ShortLabel = Mono.Unix.Catalog.GetString ("Account Settings ...");
			actionGroup.Add (this.AccountSettingsAction2, null);
			this.LogOutAction = new Gtk.Action ("LogOutAction", Mono.Unix.Catalog.GetString ("Log Out"), null, null);
			this.LogOutAction.ShortLabel = Mono.Unix.Catalog.GetString ("Close Section");
			actionGroup.Add (this.LogOutAction, null);
			this.UIManager.InsertActionGroup (actionGroup, 0);
			this.HeightRequest = 25;
			this.Name = "WaveEditor.Widgets.Login";

			this.eventPanel = new Gtk.EventBox ();
			this.eventPanel.Name = "eventPanel";

			this.hbox1 = new Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;

			this.userName = new Gtk.Label ();
			this.userName.Name = "userName";
			this.userName.LabelProp = Mono.Unix.Catalog.GetString ("<b>Username</b>");
			this.userName.UseMarkup = true;
			// Positions 0, 1 and 2 order the name, picture and button from left to right; only the
			// label keeps the default expand and fill, so it takes the spare width.
			this.hbox1.Add (this.userName);
			Gtk.Box.BoxChild userNameChild = (Gtk.Box.BoxChild)this.hbox1 [this.userName];
			userNameChild.Position = 0;

			this.photo = new Gtk.Image ();
			this.photo.Name = "photo";
			// The default picture is loaded from Resources under the application base directory
			// and is shown until a downloaded image replaces it.
			this.photo.Pixbuf = new Gdk.Pixbuf (System.IO.Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "./Resources/defaultUser.png"));
			this.hbox1.Add (this.photo);
			Gtk.Box.BoxChild photoChild = (Gtk.Box.BoxChild)this.hbox1 [this.photo];
			photoChild.Position = 1;
			photoChild.Expand = false;
			photoChild.Fill = false;

			this.bLogout = new Gtk.Button ();
			this.bLogout.CanFocus = true;
			this.bLogout.Name = "bLogout";
			this.bLogout.UseUnderline = true;
			this.bLogout.Relief = Gtk.ReliefStyle.None;
			this.bLogout.Label = Mono.Unix.Catalog.GetString ("Log out");
			this.hbox1.Add (this.bLogout);
			Gtk.Box.BoxChild logoutChild = (Gtk.Box.BoxChild)this.hbox1 [this.bLogout];
			logoutChild.Position = 2;
			logoutChild.Expand = false;
			logoutChild.Fill = false;

			this.eventPanel.Add (this.hbox1);
			this.Add (this.eventPanel);
			// ShowAll makes the inner widgets visible, while Hide below keeps this box itself
			// hidden until the caller shows it.
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
			container.SetUiManager (this.UIManager);
			this.Hide ();
			// The click handler is attached last, after the whole layout exists.
			this.bLogout.Clicked += new EventHandler (this.OnBLogoutClicked);
		}
	}
}
