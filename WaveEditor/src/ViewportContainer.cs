/*
 * A dockable panel that wraps the scene viewport below a header, which names the open prefab and
 * has a close button. The header row starts hidden when the widget is realized and is shown or
 * hidden on each scene change depending on whether ProjectService has a current prefab. Rename
 * messages refresh the header text while a prefab is open. Clicking close clears CurrentPrefab.
 * The layout is built by hand in Build.
 */
using Docking;
using Gtk;
using System;
using System.ComponentModel;
using System.IO;
using WaveEditor.Core;
using WaveEditor.Core.Messages;

namespace WaveEditor
{
    [ToolboxItem(true)]
    public class ViewportContainer : Gtk.Bin, IDockableWidget
    {
        private Gtk.VBox vbox1;
        private Gtk.VBox prefabHeader;
        private Gtk.HBox hBox;
        private Gtk.Label prefabTitle;
        private Gtk.Button closeButton;
        private Gtk.HSeparator hseparator1;

        /// <summary>
        /// Set to "Scene" by the constructor.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// This and the other docking properties only store values; no code in this class reads
        /// them.
        /// </summary>
        public DockingLocation DockableLocation { get; set; }
        public DockingLocation DefaultDockingLocation { get; set; }

        public DockingCapability DockingCapability { get; set; }

        public DockPanel DockPanel { get; set; }

        public DockingLocation DockingLocation { get; set; }

        public DockingState DockingState { get; set; }

        public string Parameter { get; set; }

        private DockPanels.Viewport viewport;

        /// <summary>
        /// Read-only; the instance is created once in Build.
        /// </summary>
        public DockPanels.Viewport Viewport
        {
            get
            {
                return this.viewport;
            }
        }

        public ViewportContainer()
        {
            // Must run first: the handlers registered below use hBox and prefabTitle, which Build
            // creates.
            this.Build();
            this.Title = "Scene";
            // Build's ShowAll makes the header row visible, so it is hidden again here once the
            // widget is realized, until a scene change reports a prefab.
            this.Realized += (e, a) =>
            {
                this.hBox.Visible = false;
            };
            WaveEditorServices.ProjectService.OnSceneChanged += this.OnSceneChanged;
            WaveEditorServices.MessengerService.Register<RenameSceneMessage>(
                this, 
                this.OnSceneRenamed, 
                true);
        }

        protected void OnClosePrefabClicked(object sender, EventArgs e)
        {
            // Only writes when a prefab is open, so clicking with no prefab changes nothing.
            if(WaveEditorServices.ProjectService.CurrentPrefab != null)
            {
                WaveEditorServices.ProjectService.CurrentPrefab = null;
            }
        }

        private void OnSceneChanged(object sender, EventArgs e)
        {
            // Posted to the GTK main loop, so widget changes happen on the GTK thread even if the
            // event is raised elsewhere.
            Gtk.Application.Invoke((a, b) =>
            {
                var currentPrefab = WaveEditorServices.ProjectService.CurrentPrefab;
                // With a prefab named "Tree" the row is shown with the title "Prefab 'Tree'"; with
                // no prefab it is hidden and the title is left unchanged.
                this.hBox.Visible = currentPrefab != null;
                if(this.hBox.Visible)
                {
                    this.RenameTitle(currentPrefab.NameWithoutExtension);
                }
            });
        }

        private void RenameTitle(string name)
        {
            this.prefabTitle.Text = string.Format("Prefab '{0}'", name);
        }

        /// <summary>
        /// Ignored while no prefab is open, because the header is hidden then.
        /// </summary>
        private void OnSceneRenamed(RenameSceneMessage msg)
        {
            if (WaveEditorServices.ProjectService.CurrentPrefab != null)
            {
                this.RenameTitle(WaveEditorServices.ProjectService.CurrentPrefab.NameWithoutExtension);
            }
        }

        protected virtual void Build()
        {
            // Hooks this Bin into the Stetic helper before any children are added.
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.ViewportContainer";

            this.vbox1 = new Gtk.VBox();
            this.vbox1.Name = "vbox1";

            this.prefabHeader = new Gtk.VBox();
            this.prefabHeader.Name = "prefabHeader";

            this.hBox = new Gtk.HBox();
            this.hBox.Name = "hBox";
            this.hBox.Spacing = 6;

            this.prefabTitle = new Gtk.Label();
            this.prefabTitle.Name = "prefabTitle";
            this.prefabTitle.Xalign = 0F;
            // Placeholder text; RenameTitle replaces it as soon as a prefab is shown.
            this.prefabTitle.LabelProp = Mono.Unix.Catalog.GetString("Prefab: prefab1");
            this.hBox.Add(this.prefabTitle);
            var titleChild = (Gtk.Box.BoxChild)this.hBox[this.prefabTitle];
            titleChild.Position = 0;
            titleChild.Padding = 8;

            this.closeButton = new Gtk.Button();
            this.closeButton.CanFocus = true;
            this.closeButton.Name = "closeButton";
            this.closeButton.UseUnderline = true;
            this.closeButton.Relief = Gtk.ReliefStyle.None;
            var closeImage = new Gtk.Image();
            // The close icon always comes from the DarkTheme folder, whatever theme is active.
            closeImage.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/close.png"));
            this.closeButton.Image = closeImage;
            this.hBox.Add(this.closeButton);
            var closeChild = (Gtk.Box.BoxChild)this.hBox[this.closeButton];
            closeChild.Position = 1;
            closeChild.Expand = false;
            closeChild.Fill = false;

            this.prefabHeader.Add(this.hBox);
            var hBoxChild = (Gtk.Box.BoxChild)this.prefabHeader[this.hBox];
            hBoxChild.Position = 0;
            hBoxChild.Expand = false;
            hBoxChild.Fill = false;

            this.hseparator1 = new Gtk.HSeparator();
            this.hseparator1.Name = "hseparator1";
            this.prefabHeader.Add(this.hseparator1);
            var separatorChild = (Gtk.Box.BoxChild)this.prefabHeader[this.hseparator1];
            // Packed from the end, so the separator sits below the title row.
            separatorChild.PackType = Gtk.PackType.End;
            separatorChild.Position = 1;
            separatorChild.Expand = false;
            separatorChild.Fill = false;

            this.vbox1.Add(this.prefabHeader);
            var headerChild = (Gtk.Box.BoxChild)this.vbox1[this.prefabHeader];
            headerChild.Position = 0;
            headerChild.Expand = false;
            headerChild.Fill = false;

            this.viewport = new DockPanels.Viewport();
            this.viewport.Name = "viewport";
            this.viewport.IsMinimized = false;
            this.vbox1.Add(this.viewport);
            var viewportChild = (Gtk.Box.BoxChild)this.vbox1[this.viewport];
            // Left at the default Expand and Fill, so the viewport takes the space left below the
            // header.
            viewportChild.Position = 1;

            this.Add(this.vbox1);
            // Child widgets are made visible while the container itself is hidden, so it appears
            // with all its contents once its parent shows it.
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.Hide();
            // Wired after the button exists; Build runs once from the constructor, so the handler
            // is attached once.
            this.closeButton.Clicked += this.OnClosePrefabClicked;
        }
    }
}
