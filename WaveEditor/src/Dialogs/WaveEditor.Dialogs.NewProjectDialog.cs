/*
 * Builds the modal New Project dialog as a five-row, three-column table: name, folder with a
 * browse button, version choice, six platform toggles and an error line, with Cancel and OK below.
 * Build shows the children, then connects the change handlers for name, folder and version, the
 * browse handler, and OnNewProject on OK; no default height is set, so the dialog opens at the
 * table's natural height.
 */
namespace WaveEditor.Dialogs
{
    using System;
    using Gtk;
    using Mono.Unix;

    public partial class NewProjectDialog
    {
        /// <summary>
        /// A table of name, folder (with browse), version and platform toggles, the error line;
        /// Cancel and OK (OK creates the project).
        /// </summary>
        protected virtual void Build()
        {
            this.Name = "WaveEditor.Dialogs.NewProjectDialog";
            this.Title = Catalog.GetString("New Project");
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.Modal = true;
            this.DefaultWidth = 500;

            // Table(5, 3) matches the five rows used below; Attach takes the left, right, top and
            // bottom cell edges, so 1, 3, 0, 1 spans columns 1 and 2 of row 0.
            this.table1 = new Table(5, 3, false) { Name = "table1", RowSpacing = 6, ColumnSpacing = 6, BorderWidth = 6 };

            this.label1 = new Label(Catalog.GetString("Name")) { Name = "label1", Xalign = 0F };
            this.table1.Attach(this.label1, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            this.nameEntry = new Entry() { Name = "nameEntry", CanFocus = true, IsEditable = true };
            // Expand on the horizontal axis lets the entry take the width left after the label
            // column, which only uses Fill.
            this.table1.Attach(this.nameEntry, 1, 3, 0, 1, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

            this.label2 = new Label(Catalog.GetString("Folder")) { Name = "label2", Xalign = 0F };
            this.table1.Attach(this.label2, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            this.folderEntry = new Entry() { Name = "folderEntry", CanFocus = true, IsEditable = true };
            // The folder entry covers only column 1 so that the browse button fits in column 2 of
            // the same row.
            this.table1.Attach(this.folderEntry, 1, 2, 1, 2, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            this.buttonBrowse = new Button(Catalog.GetString("Browse...")) { Name = "buttonBrowse", CanFocus = true };
            this.table1.Attach(this.buttonBrowse, 2, 3, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

            this.label4 = new Label(Catalog.GetString("Version")) { Name = "label4", Xalign = 0F };
            this.table1.Attach(this.label4, 0, 1, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            // ComboBox.NewText makes a combo with a text-only model; Build adds no versions, so it
            // starts empty.
            this.versionsControl = ComboBox.NewText();
            this.versionsControl.Name = "versionsControl";
            this.table1.Attach(this.versionsControl, 1, 3, 2, 3, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

            this.label3 = new Label(Catalog.GetString("Platforms")) { Name = "label3", Xalign = 0F };
            this.table1.Attach(this.label3, 0, 1, 3, 4, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            // The homogeneous HBox gives the six toggles equal widths across columns 1 and 2 of
            // row 3.
            this.hbox2 = new HBox(true, 6) { Name = "hbox2" };
            this.windowsButton = new ToggleButton(Catalog.GetString("Windows")) { Name = "windowsButton" };
            this.macButton = new ToggleButton(Catalog.GetString("MacOS")) { Name = "macButton" };
            this.linuxButton = new ToggleButton(Catalog.GetString("Linux")) { Name = "linuxButton" };
            this.androidButton = new ToggleButton(Catalog.GetString("Android")) { Name = "androidButton" };
            this.iosButton = new ToggleButton(Catalog.GetString("iOS")) { Name = "iosButton" };
            this.uwpButton = new ToggleButton(Catalog.GetString("UWP")) { Name = "uwpButton" };
            // The array order sets the left-to-right order of the platform toggles, from Windows
            // to UWP.
            foreach (var platformButton in new[] { this.windowsButton, this.macButton, this.linuxButton, this.androidButton, this.iosButton, this.uwpButton })
            {
                this.hbox2.PackStart(platformButton, true, true, 0);
            }

            this.table1.Attach(this.hbox2, 1, 3, 3, 4, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);

            // errorLabel starts with no text and spans all three columns of the last row.
            this.errorLabel = new Label() { Name = "errorLabel", Xalign = 0F };
            this.table1.Attach(this.errorLabel, 0, 3, 4, 5, AttachOptions.Expand | AttachOptions.Fill, AttachOptions.Fill, 0, 0);
            this.VBox.PackStart(this.table1, true, true, 0);

            this.buttonCancel = new Button(Stock.Cancel) { Name = "buttonCancel", CanFocus = true };
            this.AddActionWidget(this.buttonCancel, ResponseType.Cancel);
            this.buttonOk = new Button(Stock.Ok) { Name = "buttonOk", CanDefault = true, CanFocus = true };
            this.AddActionWidget(this.buttonOk, ResponseType.Ok);

            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.nameEntry.Changed += new EventHandler(this.OnProjectNameChanged);
            this.folderEntry.Changed += new EventHandler(this.OnProjectFolderChanged);
            this.buttonBrowse.Clicked += new EventHandler(this.OnSelectFolder);
            this.versionsControl.Changed += new EventHandler(this.OnVersionChanged);
            // OnNewProject is connected to Clicked in addition to the Ok response that
            // AddActionWidget sets up for the same button.
            this.buttonOk.Clicked += new EventHandler(this.OnNewProject);
        }
    }
}
