/*
 * Shows an undecorated login window that first tries to restore a saved session and otherwise lets
 * the user sign in with email and password through the authentication service. The constructor
 * builds the widgets and hides the window with zero opacity. It then schedules RecoverSession on a
 * one-shot 100 ms timer, and the window becomes visible only once that recovery reports back on
 * the GTK thread. RecoverSession and Login both map the service's AuthenticationResult onto
 * SetErrorText, GrantAccess or ShowPolicyUpdate; the latter two queue this window's destruction
 * before opening the main window or the policy dialog. The Loading property and SetErrorText share
 * the single errorLabel, so whichever wrote last decides what it shows.
 */
using System;
using Gtk;
using Gdk;
using WaveEditor.GTKUtils.Helpers;
using WaveEditor.GTKUtils.Widgets;
using WaveEditor.Core;
using WaveEditor.Core.Services;
using Mono.Unix;
using System.IO;
using System.Reflection;

namespace WaveEditor {
    public class LoginWindow : Gtk.Window {
        /// <summary>
        /// Neutral color for the Loading... message; despite the field name, its value comes from
        /// the current theme's text color.
        /// </summary>
        static Gdk.Color black = ThemeHelper.TextColorTheme();
        /// <summary>
        /// Full-intensity red, used by SetErrorText for every error message.
        /// </summary>
        static Gdk.Color red = new Gdk.Color(255, 0, 0);

        /// <summary>
        /// Every widget field is created and packed in Build; the constructor reads several of
        /// them, so Build must run before any other use.
        /// </summary>
        private Gtk.VBox mainContainer;
        private Gtk.Frame frame1;
        private Gtk.Alignment GtkAlignment;
        private Gtk.VBox vbox2;
        private Gtk.HBox hbox3;
        private Gtk.Image logo;
        private Gtk.VBox vbox3;
        private Gtk.Label name;
        private Gtk.Label version;
        private Gtk.Table table1;
        private Gtk.Label label1;
        private Gtk.Label label2;
        private Gtk.Entry passwordEntry;
        private Gtk.CheckButton rememberCheckbox;
        private Gtk.Entry userEntry;
        private Gtk.HBox hbox1;
        private Gtk.Label errorLabel;
        private Gtk.Button login;
        private Gtk.Button cancel;
        private Gtk.HBox hbox2;
        private Gtk.Label label3;
        private Gtk.Button account;
        private Gtk.Label GtkLabel4;

        /// <summary>
        /// Write-only busy flag. True disables the Login button and replaces the status line with
        /// Loading... in the theme color. False only re-enables the button and leaves whatever
        /// SetErrorText wrote, so an error from the attempt stays visible.
        /// </summary>
        public bool Loading {
            set {
                this.login.Sensitive = !value;

                if (value) {
                    this.errorLabel.Visible = true;
                    this.errorLabel.ModifyFg(Gtk.StateType.Normal, black);
                    this.errorLabel.Text = "Loading...";
                }
            }
        }

        /// <summary>
        /// Build must run first because every following line touches widgets it creates.
        /// </summary>
        public LoginWindow() : base(Gtk.WindowType.Toplevel) {
            this.Build();
            // The window stays fully transparent until RecoverSession's callback sets Opacity back
            // to 1, so the form is not seen while a saved session is being checked.
            this.Opacity = 0;
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/AppIcon.ico"));
            // Build attaches a placeholder bold label as the frame title; clearing it here leaves
            // the frame with no title.
            this.frame1.LabelWidget = null;
            this.version.ModifyFont(Pango.FontDescription.FromString("Arial 10"));

            string formattedVersionString = string.Format("<i>Version {0}</i>", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            this.version.Text = formattedVersionString;
            this.version.UseMarkup = true;

            this.userEntry.GrabFocus();

            // Build leaves hbox2 empty, so the password-reset link is packed here. ShowAll is
            // needed because Build's own ShowAll ran before this widget existed.
            HyperLink forgetLink = new HyperLink("Forgot password?");
            forgetLink.Clicked += (s, o) => {
                WaveEditorServices.ProcessService.StartUrl("http://www.accounts.example/Account/ResetPassword");
            };
            this.hbox2.PackStart(forgetLink, false, false, 0);
            this.hbox2.ShowAll();

            // One-shot timer: returning false removes it after the first call, so session recovery
            // starts once, about 100 ms after construction, from the GTK main loop rather than
            // inside the constructor.
            GLib.Timeout.Add (100, () => {
                this.RecoverSession();
                return false;
            });
        }

        private void OnTextFocused(object o, EventArgs args) {
            this.SetErrorText(null);
        }

        /// <summary>
        /// Any key release clears the error line, and releasing Return also submits, the same as
        /// clicking Login. The base handler still runs, so normal key processing is kept.
        /// </summary>
        protected override bool OnKeyReleaseEvent(EventKey evnt) {
            this.SetErrorText(null);

            if (evnt.Key == Gdk.Key.Return) {
                this.Login();
            }

            return base.OnKeyReleaseEvent(evnt);
        }

        /// <summary>
        /// Asks the authentication service to restore an earlier session without user input. The
        /// continuation is marshalled back with Gtk.Application.Invoke because widgets are touched
        /// only on the GTK thread. A result value not listed in the switch only makes the window
        /// visible, leaving the form for manual login.
        /// </summary>
        public async void RecoverSession ()
        {
            AuthenticationService.AuthenticationResult returnedResult = await WaveEditorServices.AuthenticationService.RecoverSessionAsync ();            
            AuthenticationService.AuthenticationResult result = returnedResult;
            
            Gtk.Application.Invoke(delegate {                
                // Revealed on every outcome; on LoginOk the window is also queued for destruction
                // by GrantAccess.
                this.Opacity = 1;
                switch (result)
                {
                case AuthenticationService.AuthenticationResult.InternetConnectionError:
                    this.SetErrorText("Internet Connection off");
                    break;
                case AuthenticationService.AuthenticationResult.AuthenticationError:
                    this.SetErrorText("User or Password incorrect");
                    break;
                case AuthenticationService.AuthenticationResult.DeserializerError:
                    this.SetErrorText("Invalid response");
                    break;
                case AuthenticationService.AuthenticationResult.LoginOk:
                    this.GrantAccess();
                    break;
                case AuthenticationService.AuthenticationResult.AgreeProtectionPolicy:
                    this.ShowPolicyUpdate();
                    break;
                }
            });
        }

        private void OnCancelClicked(object sender, EventArgs e) {
            Gtk.Application.Quit();
        }

        private void OnLoginClicked(object sender, EventArgs e) {
            this.Login();
        }

        /// <summary>
        /// Runs one login attempt. Loading is set and focus is moved to the Login button before the
        /// work is deferred to a one-shot 100 ms timer. Deferring returns control to the main loop
        /// first, so the disabled button and Loading... text can be drawn before the authentication
        /// call is waited on with .Result.
        /// </summary>
        private void Login() {
            this.Loading = true;
            this.login.GrabFocus();

            GLib.Timeout.Add (100, () => {
             // Both fields must be non-empty; if either is empty, no request is made and only the
             // Empty User/Password message is shown. The Keep me logged in state is handed to the
             // service together with the credentials.
             if (!string.IsNullOrEmpty(this.userEntry.Text) && !string.IsNullOrEmpty(this.passwordEntry.Text)) {                
                var evaluateResult = WaveEditorServices.AuthenticationService.Authenticate(this.userEntry.Text, this.passwordEntry.Text, rememberCheckbox.Active).Result;
                switch (evaluateResult)
                {
                case AuthenticationService.AuthenticationResult.InternetConnectionError:
                    this.SetErrorText("Internet Connection off");
                    break;
                case AuthenticationService.AuthenticationResult.AuthenticationError:
                    this.SetErrorText("User or Password incorrect");
                    break;
                case AuthenticationService.AuthenticationResult.DeserializerError:
                    // Same result value as RecoverSession's Invalid response case, but worded
                    // differently here.
                    this.SetErrorText("Deserializer message error");
                    break;
                case AuthenticationService.AuthenticationResult.LoginOk:
                    this.GrantAccess();
                    break;
                case AuthenticationService.AuthenticationResult.AgreeProtectionPolicy:
                    this.ShowPolicyUpdate();
                    break;
                }
                } else {
                    this.SetErrorText("Empty User/Password");
                }
                // Runs on every path, including after GrantAccess or ShowPolicyUpdate, and
                // re-enables the Login button; returning false stops the timer after this single
                // run.
                this.Loading = false;
                return false;
            });
        }

        /// <summary>
        /// Queues destruction of the login window through Invoke, so it happens when the main loop
        /// next processes invocations rather than immediately. It then runs PolicyDialog and waits
        /// for its response. An Ok response opens the account login page in the browser, and every
        /// response ends with the application quitting.
        /// </summary>
        private void ShowPolicyUpdate(){
            Gtk.Application.Invoke (delegate {
                this.Destroy();
            });

            var message = new PolicyDialog ();
            var result = message.Run ();
            if (result == (int)Gtk.ResponseType.Ok)
            {
                WaveEditorServices.ProcessService.StartUrl("https://accounts.example/Account/Login");
            }

            Gtk.Application.Quit();
        }

        /// <summary>
        /// Opens the account registration page through the process service.
        /// </summary>
        protected void OnAccountClicked(object sender, EventArgs e)
        {
            WaveEditorServices.ProcessService.StartUrl("http://accounts.example/Account/Register");
        }

        /// <summary>
        /// Null hides the status line; any other text is wrapped in bold markup and painted red,
        /// replacing a Loading... message.
        /// </summary>
        private void SetErrorText(string text) {
            if (text != null) {
                this.errorLabel.Visible = true;
                this.errorLabel.Text = string.Format("<b>{0}</b>", text);
                this.errorLabel.UseMarkup = true;
                this.errorLabel.ModifyFg(Gtk.StateType.Normal, red);
            }
            else {
                this.errorLabel.Visible = false;
            }
        }

        /// <summary>
        /// Hands over to the main editor. The login window's destruction is queued through Invoke,
        /// then a MainWindow is created with MainClass.loadProject as its InitProject and shown.
        /// </summary>
        private void GrantAccess() {
            Gtk.Application.Invoke(delegate {
                this.Destroy();
            });
            
            MainWindow newWindow = new MainWindow ();
            newWindow.InitProject = MainClass.loadProject;           
           
            // MainClass.options may be null, in which case no follow-up flag is set. Otherwise
            // AfterLoad selects at most one of the three flags on the new window, and any other
            // mode sets none.
            if (MainClass.options != null) {
                switch (MainClass.options.AfterLoad) 
                {
                    case AfterLoadMode.Simulate:
                        newWindow.AfterLoadSimulate = true;
                        break;
                    case AfterLoadMode.BuildRun:
                        newWindow.AfterLoadBuildRun = true;
                        break;
                    case AfterLoadMode.OpenSolution:
                        newWindow.AfterLoadOpenSolution = true;
                        break;
                    default:
                        break;
                }
            }

            newWindow.Show();
        }

        /// <summary>
        /// Creates and packs every widget of the form, then shows the window and wires the three
        /// button handlers. Top to bottom, vbox2 holds: the logo with name and version, the
        /// credentials table, and the status line with Login and Cancel. After those come the link
        /// row filled by the constructor, the or separator and the Create a new Account button.
        /// </summary>
        protected virtual void Build ()
        {
            this.WidthRequest = 400;
            this.Name = "WaveEditor.LoginWindow";
            this.Title = Catalog.GetString ("Login");
            this.WindowPosition = Gtk.WindowPosition.Center;
            this.Resizable = false;
            this.AllowGrow = false;
            this.DefaultWidth = 400;
            this.DefaultHeight = 315;
            this.Decorated = false;

            this.mainContainer = new Gtk.VBox ();
            this.mainContainer.Name = "mainContainer";
            this.mainContainer.Spacing = 6;

            this.frame1 = new Gtk.Frame ();
            this.frame1.Name = "frame1";
            this.frame1.ShadowType = Gtk.ShadowType.Out;

            this.GtkAlignment = new Gtk.Alignment (0F, 0F, 1F, 1F);
            this.GtkAlignment.Name = "GtkAlignment";

            this.vbox2 = new Gtk.VBox ();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 5;
            this.vbox2.BorderWidth = 15;

            this.hbox3 = new Gtk.HBox ();
            this.hbox3.Name = "hbox3";
            this.hbox3.Spacing = 6;

            this.logo = new Gtk.Image ();
            this.logo.WidthRequest = 100;
            this.logo.HeightRequest = 110;
            this.logo.Name = "logo";
            this.logo.Pixbuf = new Gdk.Pixbuf (System.IO.Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "./Resources/logoAbout.png"));
            this.hbox3.Add (this.logo);
            Gtk.Box.BoxChild logoChild = ((Gtk.Box.BoxChild)(this.hbox3 [this.logo]));
            logoChild.Position = 0;
            logoChild.Expand = false;
            logoChild.Fill = false;

            this.vbox3 = new Gtk.VBox ();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;

            this.name = new Gtk.Label ();
            this.name.Name = "name";
            this.name.Xalign = 1F;
            this.name.LabelProp = Catalog.GetString ("<b>Wave Visual Editor</b>");
            this.name.UseMarkup = true;
            this.vbox3.Add (this.name);
            Gtk.Box.BoxChild nameChild = ((Gtk.Box.BoxChild)(this.vbox3 [this.name]));
            nameChild.Position = 0;
            nameChild.Expand = false;
            nameChild.Fill = false;

            this.version = new Gtk.Label ();
            this.version.Name = "version";
            this.version.Xalign = 1F;
            this.version.LabelProp = Catalog.GetString ("<i>Version X</i>");
            this.version.UseMarkup = true;
            this.vbox3.Add (this.version);
            Gtk.Box.BoxChild versionChild = ((Gtk.Box.BoxChild)(this.vbox3 [this.version]));
            versionChild.Position = 1;
            versionChild.Expand = false;
            versionChild.Fill = false;

            this.hbox3.Add (this.vbox3);
            Gtk.Box.BoxChild vbox3Child = ((Gtk.Box.BoxChild)(this.hbox3 [this.vbox3]));
            vbox3Child.PackType = Gtk.PackType.End;
            vbox3Child.Position = 1;
            vbox3Child.Expand = false;
            vbox3Child.Fill = false;

            this.vbox2.Add (this.hbox3);
            Gtk.Box.BoxChild hbox3Child = ((Gtk.Box.BoxChild)(this.vbox2 [this.hbox3]));
            hbox3Child.Position = 0;
            hbox3Child.Expand = false;
            hbox3Child.Fill = false;

            // Three rows by two columns. Row 0 holds the Email label and userEntry, row 1 the
            // Password label and passwordEntry, and row 2 only the checkbox in the right column.
            // label1 and userEntry keep the default attachment at the top row.
            this.table1 = new Gtk.Table (3, 2, false);
            this.table1.Name = "table1";
            this.table1.RowSpacing = 6;
            this.table1.ColumnSpacing = 6;

            this.label1 = new Gtk.Label ();
            this.label1.Name = "label1";
            this.label1.Xalign = 0F;
            this.label1.LabelProp = Catalog.GetString ("Email");
            this.table1.Add (this.label1);
            Gtk.Table.TableChild label1Child = ((Gtk.Table.TableChild)(this.table1 [this.label1]));
            label1Child.XPadding = 15;
            label1Child.XOptions = Gtk.AttachOptions.Fill;
            label1Child.YOptions = Gtk.AttachOptions.Fill;

            this.label2 = new Gtk.Label ();
            this.label2.Name = "label2";
            this.label2.Xalign = 0F;
            this.label2.LabelProp = Catalog.GetString ("Password");
            this.table1.Add (this.label2);
            Gtk.Table.TableChild label2Child = ((Gtk.Table.TableChild)(this.table1 [this.label2]));
            label2Child.TopAttach = 1;
            label2Child.BottomAttach = 2;
            label2Child.XPadding = 15;
            label2Child.XOptions = Gtk.AttachOptions.Fill;
            label2Child.YOptions = Gtk.AttachOptions.Fill;

            this.passwordEntry = new Gtk.Entry ();
            this.passwordEntry.CanFocus = true;
            this.passwordEntry.Name = "passwordEntry";
            this.passwordEntry.IsEditable = true;
            // Visibility false masks each typed character with InvisibleChar.
            this.passwordEntry.Visibility = false;
            this.passwordEntry.InvisibleChar = '●';
            this.table1.Add (this.passwordEntry);
            Gtk.Table.TableChild passwordEntryChild = ((Gtk.Table.TableChild)(this.table1 [this.passwordEntry]));
            passwordEntryChild.TopAttach = 1;
            passwordEntryChild.BottomAttach = 2;
            passwordEntryChild.LeftAttach = 1;
            passwordEntryChild.RightAttach = 2;
            passwordEntryChild.YOptions = Gtk.AttachOptions.Fill;

            this.rememberCheckbox = new Gtk.CheckButton ();
            this.rememberCheckbox.CanFocus = true;
            this.rememberCheckbox.Name = "rememberCheckbox";
            this.rememberCheckbox.Label = Catalog.GetString ("Keep me logged in");
            this.rememberCheckbox.DrawIndicator = true;
            this.rememberCheckbox.UseUnderline = true;
            this.table1.Add (this.rememberCheckbox);
            Gtk.Table.TableChild rememberCheckboxChild = ((Gtk.Table.TableChild)(this.table1 [this.rememberCheckbox]));
            rememberCheckboxChild.TopAttach = 2;
            rememberCheckboxChild.BottomAttach = 3;
            rememberCheckboxChild.LeftAttach = 1;
            rememberCheckboxChild.RightAttach = 2;
            rememberCheckboxChild.YOptions = Gtk.AttachOptions.Fill;

            this.userEntry = new Gtk.Entry ();
            this.userEntry.CanFocus = true;
            this.userEntry.Name = "userEntry";
            this.userEntry.IsEditable = true;
            this.userEntry.InvisibleChar = '●';
            this.table1.Add (this.userEntry);
            Gtk.Table.TableChild userEntryChild = ((Gtk.Table.TableChild)(this.table1 [this.userEntry]));
            userEntryChild.LeftAttach = 1;
            userEntryChild.RightAttach = 2;
            userEntryChild.YOptions = Gtk.AttachOptions.Fill;

            this.vbox2.Add (this.table1);
            Gtk.Box.BoxChild table1Child = ((Gtk.Box.BoxChild)(this.vbox2 [this.table1]));
            table1Child.Position = 1;
            table1Child.Expand = false;
            table1Child.Fill = false;

            this.hbox1 = new Gtk.HBox ();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            // Status line shared by the Loading... message and the error messages; it starts
            // empty.
            this.errorLabel = new Gtk.Label ();
            this.errorLabel.Name = "errorLabel";
            this.hbox1.Add (this.errorLabel);
            Gtk.Box.BoxChild errorLabelChild = ((Gtk.Box.BoxChild)(this.hbox1 [this.errorLabel]));
            errorLabelChild.Position = 0;
            errorLabelChild.Expand = false;
            errorLabelChild.Fill = false;

            this.login = new Gtk.Button ();
            this.login.WidthRequest = 80;
            this.login.CanFocus = true;
            this.login.Name = "login";
            this.login.UseUnderline = true;
            this.login.Label = Catalog.GetString ("Login");
            this.hbox1.Add (this.login);
            Gtk.Box.BoxChild loginChild = ((Gtk.Box.BoxChild)(this.hbox1 [this.login]));
            // Login and Cancel are both packed at the end of the row, so they sit at the right
            // edge while errorLabel stays at the left.
            loginChild.PackType = Gtk.PackType.End;
            loginChild.Position = 2;
            loginChild.Expand = false;
            loginChild.Fill = false;

            this.cancel = new Gtk.Button ();
            this.cancel.WidthRequest = 80;
            this.cancel.CanFocus = true;
            this.cancel.Name = "cancel";
            this.cancel.UseUnderline = true;
            this.cancel.Label = Catalog.GetString ("Cancel");
            this.hbox1.Add (this.cancel);
            Gtk.Box.BoxChild cancelChild = ((Gtk.Box.BoxChild)(this.hbox1 [this.cancel]));
            cancelChild.PackType = Gtk.PackType.End;
            cancelChild.Position = 3;
            cancelChild.Expand = false;
            cancelChild.Fill = false;

            this.vbox2.Add (this.hbox1);
            Gtk.Box.BoxChild hbox1Child = ((Gtk.Box.BoxChild)(this.vbox2 [this.hbox1]));
            hbox1Child.Position = 2;
            hbox1Child.Expand = false;
            hbox1Child.Fill = false;

            this.hbox2 = new Gtk.HBox ();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;
            this.vbox2.Add (this.hbox2);
            Gtk.Box.BoxChild hbox2Child = ((Gtk.Box.BoxChild)(this.vbox2 [this.hbox2]));
            hbox2Child.Position = 3;
            hbox2Child.Padding = 1;

            this.label3 = new Gtk.Label ();
            this.label3.HeightRequest = 14;
            this.label3.Name = "label3";
            this.label3.LabelProp = Catalog.GetString ("<i>___________________________________ or ___________________________________</i>");
            this.label3.UseMarkup = true;
            this.vbox2.Add (this.label3);
            Gtk.Box.BoxChild label3Child = ((Gtk.Box.BoxChild)(this.vbox2 [this.label3]));
            label3Child.Position = 4;
            label3Child.Expand = false;
            label3Child.Fill = false;

            this.account = new Gtk.Button ();
            this.account.HeightRequest = 50;
            this.account.CanFocus = true;
            this.account.Name = "account";
            this.account.UseUnderline = true;
            this.account.Label = Catalog.GetString ("Create a new Account");
            this.vbox2.Add (this.account);
            Gtk.Box.BoxChild accountChild = ((Gtk.Box.BoxChild)(this.vbox2 [this.account]));
            accountChild.Position = 5;
            accountChild.Expand = false;
            accountChild.Fill = false;
            accountChild.Padding = 8;

            this.GtkAlignment.Add (this.vbox2);
            this.frame1.Add (this.GtkAlignment);

            this.GtkLabel4 = new Gtk.Label ();
            this.GtkLabel4.Name = "GtkLabel4";
            this.GtkLabel4.LabelProp = Catalog.GetString ("<b>GtkFrame</b>");
            this.GtkLabel4.UseMarkup = true;
            // This title label is removed again by the constructor.
            this.frame1.LabelWidget = this.GtkLabel4;

            this.mainContainer.Add (this.frame1);
            Gtk.Box.BoxChild frame1Child = ((Gtk.Box.BoxChild)(this.mainContainer [this.frame1]));
            frame1Child.Position = 0;

            this.Add (this.mainContainer);
            if ((this.Child != null)) {
                this.Child.ShowAll ();
            }
            this.Show ();

            // Handlers are attached last, after the window is already shown; Return presses are
            // handled separately in OnKeyReleaseEvent.
            this.cancel.Clicked += new System.EventHandler (this.OnCancelClicked);
            this.login.Clicked += new System.EventHandler (this.OnLoginClicked);
            this.account.Clicked += new System.EventHandler (this.OnAccountClicked);
        }
    }
}
