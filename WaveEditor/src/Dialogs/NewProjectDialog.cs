/*
 * A GTK dialog that collects a project name, a target folder, an engine version and a set of
 * platforms, then asks the project service to create the project. The constructor fills the folder
 * from a static field shared across dialog instances, falling back to the "DefaultWorkSpace"
 * preference. It then starts an async wait for the version list, keeping the combo box disabled
 * until the versions are appended on the GTK main loop. Each change to name, folder or version
 * re-runs HandleState, which gates the OK button and shows a validation message. Creation runs in
 * NewProject, reached from OnNewProject or from a released Enter key while OK is enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gdk;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTK.Controls;
using WaveEngine.Common;
using WaveEngine.Framework.Services;

namespace WaveEditor.Dialogs
{
    public partial class NewProjectDialog : Dialog
    {
        /// <summary>
        /// Static, so a dialog opened later starts with the folder last chosen in OnSelectFolder or
        /// last typed and kept by HandleState.
        /// </summary>
        private static string currentWorkspaceFolder;

        private Table table1;

        private Button buttonBrowse;

        private Entry folderEntry;

        private Label label1;

        private Label label2;

        private Label label4;

        private Entry nameEntry;

        private ComboBox versionsControl;

        private Label errorLabel;

        private Label label3;

        private HBox hbox2;

        private ToggleButton windowsButton;

        private ToggleButton macButton;

        private ToggleButton linuxButton;

        private ToggleButton androidButton;

        private ToggleButton iosButton;

        private ToggleButton uwpButton;

        private Button buttonCancel;

        private Button buttonOk;

        public NewProjectDialog()
        {
            SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.Build();

            // Windows platform cannot be deselect
            this.windowsButton.Sensitive = false;
            this.windowsButton.Active = true;

            if (!string.IsNullOrEmpty(currentWorkspaceFolder))
            {
                folderEntry.Text = currentWorkspaceFolder;
            }
            else
            {
                // The preference value is cast with as, so a non-string value becomes null and the
                // folder entry stays empty.
                currentWorkspaceFolder = WaveEditorServices.ConfigurationService.GetPreferenceProperty("DefaultWorkSpace") as string;
                if (!string.IsNullOrEmpty(currentWorkspaceFolder))
                {
                    folderEntry.Text = currentWorkspaceFolder;
                }
            }

            // Runs before any version is loaded; with no active version text the OK button stays
            // disabled.
            this.HandleState();
            // Not awaited: this async void method returns at its first await, so the constructor
            // finishes while versions are still loading.
            this.WaitVersions();
        }

        private async void WaitVersions()
        {
            this.versionsControl.Sensitive = false;
            this.ShowVersionsText();
            await WaveEditorServices.ProjectService.WaitWaveVersions();

            // The widget updates are posted to the GTK main loop through Application.Invoke
            // instead of being made directly in the code after the await.
            Application.Invoke(delegate
            {
                foreach (var version in WaveEditorServices.ProjectService.Versions)
                {
                    this.versionsControl.AppendText(version);
                }

                // When the list has entries, selecting the first one gives a non-empty ActiveText,
                // so the HandleState call below can enable OK.
                this.versionsControl.Active = 0;
                this.versionsControl.Sensitive = true;
                // Replaces the "Getting Wave versions..." status with an empty message and
                // switches the label back to red error styling.
                this.SetError(null);
                this.HandleState();
            });
        }

        protected void OnProjectNameChanged(object sender, EventArgs e)
        {
            this.HandleState();
        }

        protected void OnProjectFolderChanged(object sender, EventArgs e)
        {
            this.HandleState();
        }

        protected void OnSelectFolder(object sender, EventArgs e)
        {
            FileChooserDialog fcd = new FileChooserDialog(
                "Select Folder",
                this,
                FileChooserAction.SelectFolder);

            fcd.AddButton("Cancel", ResponseType.Cancel);
            fcd.AddButton("Select", ResponseType.Ok);

            fcd.SelectMultiple = false;

            // Run blocks until the chooser answers; only Select with a non-empty filename changes
            // the folder entry and the shared folder.
            if (fcd.Run() == (int)ResponseType.Ok)
            {
                if (!string.IsNullOrEmpty(fcd.Filename))
                {
                    this.folderEntry.Text = fcd.Filename;
                    currentWorkspaceFolder = fcd.Filename;
                }
            }

            ((Widget)fcd).Destroy();
        }

        /// <summary>
        /// Enables OK only with an existing folder, a name, a chosen version and a name and path
        /// accepted by ProjectVM (the path with the folder name that the project service makes from
        /// the name); the first failing check sets the message shown.
        /// </summary>
        private void HandleState()
        {
            // Stays null when one of the first four checks fails, so an empty name, an empty or
            // missing folder or no version disables OK with a blank message. CheckName and
            // CheckPath are reached in that order through the short-circuit || and are the only
            // checks that write it.
            string error = null;

            // Set OK button sensitive
            if (string.IsNullOrEmpty(this.folderEntry.Text) ||
                string.IsNullOrEmpty(this.nameEntry.Text) ||
                !Directory.Exists(folderEntry.Text) ||
                string.IsNullOrEmpty(this.versionsControl.ActiveText) ||
                !ProjectVM.CheckName(this.nameEntry.Text, out error) ||
                !ProjectVM.CheckPath(this.folderEntry.Text, WaveEditorServices.ProjectService.CheckProjectName(this.nameEntry.Text), out error))
            {
                this.buttonOk.Sensitive = false;
            }
            else
            {
                this.buttonOk.Sensitive = true;
            }

            this.SetError(error);

            if (!string.IsNullOrEmpty(this.folderEntry.Text))
            {
                // Copies the typed text into the shared folder whenever it is non-empty, even when
                // the folder failed validation.
                currentWorkspaceFolder = this.folderEntry.Text;
            }
        }

        private void ShowVersionsText()
        {
            this.errorLabel.UseMarkup = true;
            // Black for this status text; SetError switches the same label to red.
            this.errorLabel.ModifyFg(StateType.Normal, new Color(0, 0, 0));
            this.errorLabel.Text = "Getting Wave versions...";
        }

        private void SetError(string error)
        {
            this.errorLabel.UseMarkup = true;
            this.errorLabel.ModifyFg(StateType.Normal, new Color(255, 0, 0));
            this.errorLabel.Text = error != null ? error : string.Empty;
        }

        protected void OnNewProject(object sender, EventArgs e)
        {
            this.NewProject();
        }

        /// <summary>
        /// Builds the platform list in the order of the checks below. The constructor sets Windows
        /// active and insensitive, so Windows is included unless other code changes that toggle.
        /// </summary>
        private async void NewProject()
        {
            // Get platform toggle
            var platformTypes = new List<PlatformType>();

            if (this.windowsButton.Active)
            {
                platformTypes.Add(PlatformType.Windows);
            }

            if (this.androidButton.Active)
            {
                platformTypes.Add(PlatformType.Android);
            }

            if (this.linuxButton.Active)
            {
                platformTypes.Add(PlatformType.Linux);
            }

            if (this.macButton.Active)
            {
                platformTypes.Add(PlatformType.MacOS);
            }

            if (this.iosButton.Active)
            {
                platformTypes.Add(PlatformType.iOS);
            }

            if (this.uwpButton.Active)
            {
                platformTypes.Add(PlatformType.WindowsPhone);
            }

            var version = this.versionsControl.ActiveText;
            // Callers invoke this async void method without waiting, so the dialog carries on
            // while the project service creates the project.
            await WaveEditorServices.ProjectService.NewProject(this.nameEntry.Text, this.folderEntry.Text, version, platformTypes);
        }

        protected override bool OnKeyReleaseEvent(EventKey evnt)
        {
            // Check Enter key
            if (evnt.Key == Gdk.Key.Return && this.buttonOk.Sensitive)
            {
                // The Enter path responds Ok and then starts creation itself, separately from
                // OnNewProject.
                this.Respond(ResponseType.Ok);
                this.NewProject();
            }

            return base.OnKeyReleaseEvent(evnt);
        }

        protected void OnVersionChanged(object sender, EventArgs e)
        {
            this.HandleState();
        }
    }
}
