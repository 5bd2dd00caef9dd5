/*
 * Shows the contents of one project asset folder as a grid of preview widgets, with a name filter,
 * a column-count slider, a context menu for creating and importing items, drag-and-drop import and
 * Ctrl+C/Ctrl+V handling. Most changes end in Refresh. It rebuilds `elements` from the folder's
 * subfolders, assets, prefabs, materials and scenes, then copies the matching ones into
 * `filteredElements` and sorts them by name. GenerateView then replaces every row of AssetPreview
 * widgets in `panel`. Messenger messages, project events, menu actions and drops all reach
 * Refresh, mostly queued on the GTK main loop through Gtk.Application.Invoke. The constructor must
 * finish before any view is drawn, because `initialized` is only set on its last line and
 * GenerateView does nothing until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Docking;
using Gdk;
using GLib;
using Gtk;
using Mono.Unix;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEditor.Core.Services;
using WaveEditor.Core.Helpers;
using FileUtils = WaveEditor.Core.Helpers.FileUtils;
using WaveEditor.GTKUtils.Helpers;
using WaveEditor.Dialogs;
using WaveEditor.Widgets;
using WaveEditor.GTKUtils.Dialogs;
using WaveEngine.Common.Attributes;
using WaveEngine.Framework.Models;
using Image = Gtk.Image;

namespace WaveEditor.DockPanels
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class AssetDetails : Gtk.Bin, IDockableWidget
    {
        #region Properties

        ///<summary>
        /// The title of the dockable
        ///</summary>
        public string Title { get; set; }

        public DockingLocation DockableLocation { get; set; }
        public DockingLocation DefaultDockingLocation { get; set; }
        public DockingCapability DockingCapability { get; set; }
        public DockPanel DockPanel { get; set; }
        public DockingLocation DockingLocation { get; set; }
        public DockingState DockingState { get; set; }

        ///<summary>
        /// Extra initialization parameter for the dockable
        ///</summary>
        public string Parameter { get; set; }

        #endregion

        #region Private Members

        /// <summary>
        /// Placeholder shown in the filter entry while it is empty; OnFilterEntryChanged treats
        /// this exact text as "no filter".
        /// </summary>
        const string defaultFilterText = "Filter Assets...";
        /// <summary>
        /// True while GenerateView or OnProjectClosed is rebuilding the grid; OnHZoomValueChanged
        /// ignores slider changes while it is set.
        /// </summary>
        bool generating = false;
        /// <summary>
        /// Every item of the selected folder in insertion order: subfolders first, then assets,
        /// prefabs, materials and scenes.
        /// </summary>
        List<IFileVM> elements;
        /// <summary>
        /// Subset of elements whose name contains currentFilter, case-insensitively; GenerateView
        /// lays out exactly this list.
        /// </summary>
        List<IFileVM> filteredElements;
        /// <summary>
        /// Current filter text, empty when no filter is applied.
        /// </summary>
        string currentFilter;
        AssetFolderVM selectedFolder;

        /// <summary>
        /// Built on first use by CreateMenu and reused afterwards.
        /// </summary>
        Menu contextMenu;
        bool initialized = false;
        /// <summary>
        /// Width at the last size-driven regeneration; OnSizeAllocated compares new widths against
        /// it.
        /// </summary>
        int lastWidth = 0;
        int lastHeight = 0;

        /// <summary>
        /// Gray text and italic font mark the placeholder state of the filter entry, while the
        /// theme text colour and normal font mark real input.
        /// </summary>
        static Gdk.Color gray = new Gdk.Color(100, 100, 100);
        static Gdk.Color black = ThemeHelper.TextColorTheme();
        static Pango.FontDescription italicFont = new Pango.FontDescription();
        static Pango.FontDescription normalFont = new Pango.FontDescription();

        MenuItem pasteMenuItem = null;

        #endregion

        #region Static Constructor

        /// <summary>
        /// Sets the two shared font descriptions once, before any instance uses them.
        /// </summary>
        static AssetDetails()
        {
            italicFont.Style = Pango.Style.Italic;
            normalFont.Style = Pango.Style.Normal;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Number of preview columns per row; kept in step with the hZoom slider.
        /// </summary>
        private int currentNColumns = 5;
        public AssetDetails()
            : base()
        {
            // Build creates every widget used below, so it must run first.
            this.Build();
            this.SetThemeIcons();
            this.CanFocus = true;
            this.MenuButton.Sensitive = false;
            // Setting the slider raises OnHZoomValueChanged, but GenerateView returns at once
            // because initialized is still false.
            this.hZoom.Value = this.currentNColumns;
            this.Title = "Asset Details";
            this.filterEntry.ModifyText(StateType.Normal, gray);
            this.filterEntry.ModifyFont(italicFont);
            this.elements = new List<IFileVM>();
            this.filteredElements = new List<IFileVM>();
            this.currentFilter = string.Empty;
            this.lastWidth = this.Allocation.Width;
            this.lastHeight = this.Allocation.Height;
            this.eventPanel.ButtonReleaseEvent += this.eventPanel_ButtonReleaseEvent;

            // Registers the panel as a drop target; a drop is handled in two steps, panel_DragDrop
            // requesting the data and panel_DragDataReceived importing it.
            Gtk.Drag.DestSet(this.panel, default(DestDefaults), null, default(Gdk.DragAction));
            this.panel.DragDrop += panel_DragDrop;
            this.panel.DragDataReceived += panel_DragDataReceived;

            this.RegisterMessages();
            // Removing each handler before adding it keeps this instance subscribed at most once.
            WaveEditorServices.ProjectService.OnProjectLoaded -= OnProjectLoaded; 
            WaveEditorServices.ProjectService.OnProjectLoaded += OnProjectLoaded;
            WaveEditorServices.ProjectService.OnProjectClosed -= OnProjectClosed; 
            WaveEditorServices.ProjectService.OnProjectClosed += OnProjectClosed;
            // From here on GenerateView may build the grid.
            this.initialized = true;
        }

        public void SetThemeIcons()
        {
            this.MenuButton.Image = new Image(new Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/plus.png"))));
        }
        #endregion

        #region Methods
        private void RegisterMessages()
        {
            // Each handler is called with the message payload; most of them queue their work on
            // the GTK main loop.
            WaveEditorServices.MessengerService.Register<RefreshFolderMessage>(this, (p) => { this.RefreshFolderEvent(p); }, true);
            WaveEditorServices.MessengerService.Register<AddFolderMessage>(this, (p) => { this.AddFolderMessage(p); }, true);
            WaveEditorServices.MessengerService.Register<SelectedFileMessage>(this, (p) => { this.SelectedAssetEvent(p); }, true);
            WaveEditorServices.MessengerService.Register<DeleteFolderMessage>(this, (p) => { this.DeleteFolderEvent(p); }, true);
            WaveEditorServices.MessengerService.Register<MoveAssetMessage>(this, (p) => { this.MoveAssetEvent(p); }, true);
            WaveEditorServices.MessengerService.Register<CopyFolderToClipboardMessage>(this, (p) => { this.CopyFolderToClipboard(); }, true);
            WaveEditorServices.MessengerService.Register<PasteAssetsToClipboardMessage>(this, (p) => { this.PasteFromClipboard(); }, true);
        }

        /// <summary>
        /// Refreshes the parent of the new folder so it appears in the grid; a folder without a
        /// parent is ignored. The panel is insensitive while the refresh is queued.
        /// </summary>
        private void AddFolderMessage(AddFolderMessage message)
        {
            Gtk.Application.Invoke(delegate {
                this.Sensitive = false;
                if (message.NewFolderVM.ParentFolder != null)
                {
                    this.Refresh(message.NewFolderVM.ParentFolder);
                }
                this.Sensitive = true;
            });
        }

        private void RefreshFolderEvent(RefreshFolderMessage message)
        {
            Gtk.Application.Invoke(delegate {
                this.Sensitive = false;
                if (message.FolderVM != null)
                {
                    this.Refresh(message.FolderVM);
                }
                this.Sensitive = true;
            });
        }

        /// <summary>
        /// Shows the selected file's relative path in the footer label using Pango markup.
        /// </summary>
        private void SelectedAssetEvent(SelectedFileMessage message)
        {
            Gtk.Application.Invoke(delegate {
                this.lPath.Text = string.Format("<b>Path:</b> {0}", message.FileVM.RelativePath);
                this.lPath.UseMarkup = true;
            });
        }

        /// <summary>
        /// Rebuilds the list for the given folder on the main loop and makes it the selected
        /// folder; a null folder leaves the panel unchanged.
        /// </summary>
        private void Refresh(AssetFolderVM folder)
        {
            Gtk.Application.Invoke(delegate {

                if (folder == null)
                {
                    return;
                }

                if (this.elements.Count > 0)
                {
                    this.elements.Clear();
                }

                // Clearing the filter here means every element passes the loop below, so the grid
                // always shows the whole folder after a refresh.
                this.ResetFilter();
                this.selectedFolder = folder;

                // The explicit loop variable types cast each collection item to its view-model
                // type as it is added.
                foreach (AssetFolderVM item in this.selectedFolder.FoldersVM)
                {
                    this.elements.Add(item);
                }

                foreach (AssetVM item in this.selectedFolder.AssetsVM)
                {
                    this.elements.Add(item);
                }

                foreach (PrefabVM item in this.selectedFolder.PrefabsVM)
                {
                    this.elements.Add(item);
                }

                foreach (MaterialVM item in this.selectedFolder.MaterialsVM)
                {
                    this.elements.Add(item);
                }

                foreach (SceneVM item in this.selectedFolder.ScenesVM)
                {
                    this.elements.Add(item);
                }

                this.filteredElements.Clear();
                foreach (IFileVM file in this.elements)
                {
                    if (string.IsNullOrEmpty(this.currentFilter) || file.Name.ToLowerInvariant().Contains(this.currentFilter.ToLowerInvariant()))
                    {
                        this.filteredElements.Add(file);
                    }
                }

                // Sorts by name with the default string comparer, so folders and files are mixed
                // in one alphabetical grid.
                this.filteredElements = this.filteredElements.OrderBy(x => x.Name).ToList();

                this.GenerateView(this.currentNColumns);

                this.lPath.Text = string.Format("<b>Path:</b> {0}", this.selectedFolder.RelativePath);
                this.lPath.UseMarkup = true;
                this.ShowAll();
            });
        }

        /// <summary>
        /// Puts the filter entry back into its placeholder state and clears the active filter.
        /// </summary>
        private void ResetFilter()
        {
            this.filterEntry.ModifyText(StateType.Normal, gray);
            this.filterEntry.ModifyFont(italicFont);
            this.filterEntry.Text = defaultFilterText;
            this.currentFilter = string.Empty;
        }

        /// <summary>
        /// Redraws the current folder so a deleted subfolder disappears from the grid.
        /// </summary>
        private void DeleteFolderEvent(DeleteFolderMessage message)
        {
            Gtk.Application.Invoke(delegate {
                this.Refresh(this.selectedFolder);
            });
        }

        /// <summary>
        /// Looks up the moved item by id among the visible items only; if none matches, nothing is
        /// moved and the view is just refreshed.
        /// </summary>
        private void MoveAssetEvent(MoveAssetMessage message)
        {
            Gtk.Application.Invoke(delegate {
                IFileVM element = null;
                foreach (var item in this.filteredElements)
                {
                    if (item.Id == message.ElementId)
                    {
                        element = item;
                        break;
                    }
                }

                if (element is AssetVM)
                {
                    (element as AssetVM).MoveTo(message.NewFolderVM);
                }
                else if (element is AssetFolderVM)
                {
                    // A moved folder also sends three messages so other views drop it from the old
                    // place, reload the target folder and add it under its new parent.
                    var assetFolder = (element as AssetFolderVM);
                    assetFolder.MoveTo(message.NewFolderVM);
                    WaveEditorServices.MessengerService.Send(this, new DeleteFolderMessage(assetFolder.Name));
                    WaveEditorServices.MessengerService.Send(this, new RefreshFolderMessage(message.NewFolderVM));
                    WaveEditorServices.MessengerService.Send(this, new AddFolderMessage(assetFolder));
                }
                else if (element is SceneVM)
                {
                    (element as SceneVM).MoveTo(message.NewFolderVM);
                }
                else if (element is PrefabVM)
                {
                    (element as PrefabVM).MoveTo(message.NewFolderVM);
                }
                else if (element is MaterialVM)
                {
                    (element as MaterialVM).MoveTo(message.NewFolderVM);
                }

                // Redraws the current folder, which no longer contains the moved item.
                this.Refresh(this.selectedFolder);
            });
        }

        /// <summary>
        /// Destroys every existing row and packs new HBox rows of AssetPreview widgets, filling
        /// each row from left to right in filteredElements order.
        /// </summary>
        private void GenerateView(int ncolumns)
        {
            if (!this.initialized)
            {
                return;
            }

            // Blocks OnHZoomValueChanged from starting a nested rebuild while the rows are
            // replaced.
            this.generating = true;
            // Remove is needed for Gtk2
            int ySpacing = 0;
            int rows = 0;
            int columnsWidth = 0;

            foreach (var item in this.panel.Children)
            {
                this.panel.Remove(item);
                item.Destroy();
            }

            ySpacing = 10;
            // Row count rounds up so a partial last row is kept: 12 items in 5 columns gives
            // ceil(2.4) = 3 rows, the last holding items 10 and 11.
            rows = (int)Math.Ceiling((decimal)((float)this.filteredElements.Count / (float)ncolumns));
            // Cell width shares the allocated width after spacing: 600 px and 5 columns gives (600
            // - 51) / 5 = 109 px per preview.
            columnsWidth = (this.Allocation.Width - ((ySpacing * ncolumns) + 1)) / ncolumns;

            for (int i = 0; i < rows; i++)
            {
                var panelH = new HBox();
                this.panel.PackStart(panelH, false, false, 0);

                for (int j = 0; j < ncolumns; j++)
                {
                    int fileIndex = (i * ncolumns) + j;
                    // Skips the empty cells at the end of the last row.
                    if (fileIndex < this.filteredElements.Count)
                    {
                        var file = this.filteredElements[fileIndex];
                        var assetPreview = new AssetPreview(this, columnsWidth)
                        {
                            GroupName = "AssetDetails",
                            File = file
                        };

                        panelH.PackStart(assetPreview, false, false, 0);
                    }
                }
            }

            this.generating = false;
        }
        #endregion

        #region Events

        /// <summary>
        /// Creating items needs a project, so the menu button is only enabled while one is loaded.
        /// </summary>
        private void OnProjectLoaded(object sender, EventArgs e)
        {
            this.MenuButton.Sensitive = true;
        }

        /// <summary>
        /// Empties the lists, the grid and the path label so nothing from the closed project stays
        /// visible.
        /// </summary>
        private void OnProjectClosed(object sender, EventArgs e)
        {
            if (this.elements.Count > 0)
            {
                this.elements.Clear();
            }

            this.ResetFilter();
            this.generating = true;
            this.MenuButton.Sensitive = false;

            foreach (var item in this.panel.Children)
            {
                this.panel.Remove(item);
                item.Destroy();
            }

            this.filteredElements.Clear();

            this.lPath.Text = "<b>Path:</b>";
            this.lPath.UseMarkup = true;
            this.generating = false;
        }

        private void eventPanel_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            // Menus act on the selected folder, so clicks are ignored without a project and a
            // selected folder.
            if (WaveEditorServices.ProjectService.CurrentProject == null || this.selectedFolder == null)
            {
                return;
            }

            // Right click
            if (args.Event.Button == 3)
            {
                this.CreateMenu();
            }
        }

        protected void OnMenuButtonClicked(object sender, EventArgs e)
        {
            CreateMenu();
        }

        /// <summary>
        /// Builds the menu once and on every call updates Paste to match the clipboard, then shows
        /// the menu.
        /// </summary>
        private void CreateMenu()
        {
            if (this.contextMenu == null)
            {
                this.contextMenu = new Menu();

                MenuItem newAsset = new MenuItem("Import Asset");
                newAsset.Activated += (s, e) =>
                {
                    this.AddNewAsset();
                };

                MenuItem newFont = new MenuItem("Create Font");
                newFont.Activated += (s, e) =>
                {
                    this.AddFont();
                };

                MenuItem newFolder = new MenuItem("Create Folder");
                newFolder.Activated += (s, e) =>
                {
                    this.CreateFolder();
                };

                MenuItem newScene = new MenuItem("Create Scene");
                newScene.Activated += (s, e) =>
                {
                    this.CreateScene();
                };

                MenuItem newMaterial = new MenuItem("Create Material");
                newMaterial.Activated += (s, e) =>
                {
                    this.CreateMaterial();
                };

                MenuItem newCubemap = new MenuItem("Create Cubemap");
                newCubemap.Activated += (s, e) =>
                {
                    this.CreateCubemap();
                };

                MenuItem newSpriteSheet = new MenuItem("Create Sprite Sheet");
                newSpriteSheet.Activated += (s, e) =>
                {
                    this.CreateSpriteSheet();
                };

                this.pasteMenuItem = new MenuItem("Paste");
                this.pasteMenuItem.Activated += (s, e) =>
                {
                    this.PasteFromClipboard();
                };

                MenuItem windowsExplorerMenu = new MenuItem("Open folder location");
                windowsExplorerMenu.Activated += (s, e) =>
                {
                    this.OpenWindowsExplorer();
                };

                MenuItem copyPath = new MenuItem("Copy path to clipboard");
                copyPath.Activated += (s, e) =>
                {
                    this.CopyPathToGTKClipboard();
                };

                MenuItem newPrefab = new MenuItem("Create Prefab");
                newPrefab.Activated += (s, e) =>
                {
                    this.CreatePrefab();
                };

                this.contextMenu.Add(newAsset);
                this.contextMenu.Add(newFont);
                this.contextMenu.Add(newCubemap);
                this.contextMenu.Add(newSpriteSheet);
                this.contextMenu.Add(newFolder);
                this.contextMenu.Add(new SeparatorMenuItem());
                this.contextMenu.Add(this.pasteMenuItem);
                this.contextMenu.Add(new SeparatorMenuItem());
                this.contextMenu.Add(newScene);
                this.contextMenu.Add(newMaterial);
                this.contextMenu.Add(new SeparatorMenuItem());
                this.contextMenu.Add(newPrefab);
                this.contextMenu.Add(new SeparatorMenuItem());
                this.contextMenu.Add(windowsExplorerMenu);
                this.contextMenu.Add(copyPath);
                this.contextMenu.ShowAll();
            }

            if (this.pasteMenuItem != null)
            {
                // Paste is enabled only when the clipboard service holds something.
                this.pasteMenuItem.Sensitive = !WaveEditorServices.ClipboardService.IsEmpty;
            }

            this.contextMenu.Popup();
        }

        /// <summary>
        /// Asks the drag source for its data in the first target format it offers;
        /// panel_DragDataReceived receives the result.
        /// </summary>
        private void panel_DragDrop(object sender, DragDropArgs args)
        {
            Gtk.Drag.GetData((Gtk.Widget)sender, args.Context, args.Context.Targets[0], args.Time);
        }

        private async void panel_DragDataReceived(object sender, DragDataReceivedArgs args)
        {
            // Only non-empty data in 8-bit units is handled, since it is decoded as UTF-8 text.
            if (args.SelectionData.Length > 0 && args.SelectionData.Format == 8)
            {
                // The busy state is set before the imports and cleared after them.
                WaveEditorServices.MessengerService.Send(new BusyMessage(true, false));

                var rawdata = args.SelectionData.Data;
                string uriPaths = Encoding.UTF8.GetString(rawdata);

                // The data is a newline-separated list of URIs; splitting on CR and LF leaves
                // empty pieces, which are removed together with pieces made only of NUL
                // characters.
                List<string> paths = new List<string>(uriPaths.Split(new char[] { '\r', '\n' }));
                paths.RemoveAll(item => string.IsNullOrEmpty(item.Trim('\0')));

                for (int i = 0; i < paths.Count; i++)
                {
                    try
                    {
                        // Uri.LocalPath turns a file URI into a local file system path; paths that
                        // are neither a folder nor a file are skipped.
                        var uri = new Uri(paths[i]);
                        var path = uri.LocalPath;

                        if (Directory.Exists(path))
                        {
                            // A folder is imported as a whole and announced so other views add it
                            // under the selected folder.
                            var newFolder = await this.selectedFolder.AddExternalFolder(path);
                            WaveEditorServices.MessengerService.Send(new AddFolderMessage(newFolder));
                        }
                        else if (File.Exists(path))
                        {
                            await this.selectedFolder.AddNewAsset(path);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed item is reported and the loop goes on with the next one.
                        WaveEditorServices.MessengerService.Send(new UserPromptMessage("Import Asset Error", ex.Message, UserPromptMessage.MessageType.Error));
                    }
                }

                Gtk.Application.Invoke(delegate {
                    this.Refresh(this.selectedFolder);
                });

                WaveEditorServices.MessengerService.Send(new BusyMessage(false, false));
            }
        }

        /// <summary>
        /// Changing the column count redraws the grid unless a rebuild is already running.
        /// </summary>
        protected void OnHZoomValueChanged(object sender, EventArgs e)
        {
            if (!this.generating)
            {
                var scale = sender as HScale;
                this.currentNColumns = (int)scale.Value;
                this.GenerateView(this.currentNColumns);
                this.ShowAll();
            }
        }

        /// <summary>
        /// Regenerates only when the width has changed by more than 30 px since the last
        /// regeneration. lastWidth is only updated then, so small changes add up: from 400, a
        /// change to 420 does nothing, while a later change to 435 differs by 35 and redraws.
        /// </summary>
        protected override void OnSizeAllocated(Gdk.Rectangle allocation)
        {
            base.OnSizeAllocated(allocation);
            var widthIncrement = Math.Abs(allocation.Width - lastWidth);
            if (initialized && widthIncrement > 30) // Threshold added because in Gtk this function is called when the panel are changed or the item in the list box are selected.
            {
                this.GenerateView(this.currentNColumns);
                this.ShowAll();
                this.lastWidth = allocation.Width;
                this.lastHeight = allocation.Height;
            }
        }

        /// <summary>
        /// Re-filters and redraws on each edit; the placeholder text counts as an empty filter.
        /// This path keeps the order of elements and does not sort.
        /// </summary>
        protected void OnFilterEntryChanged(object sender, EventArgs e)
        {
            var filter = sender as Entry;
            if (filter.Text != AssetDetails.defaultFilterText)
            {
                this.currentFilter = filter.Text;
            }
            else
            {
                this.currentFilter = string.Empty;
            }

            this.FilterElements();

            GenerateView(this.currentNColumns);
            this.ShowAll();
        }

        /// <summary>
        /// Rebuilds filteredElements from elements with the case-insensitive substring test also
        /// used by Refresh and CreateFolder.
        /// </summary>
        private void FilterElements()
        {
            this.filteredElements.Clear();

            foreach (var file in this.elements)
            {
                if (string.IsNullOrEmpty(this.currentFilter) || file.Name.ToLowerInvariant().Contains(this.currentFilter.ToLowerInvariant()))
                {
                    this.filteredElements.Add(file);
                }
            }
        }

        /// <summary>
        /// An entry left empty gets its placeholder back.
        /// </summary>
        protected void OnFilterEntryFocusOutEvent(object o, FocusOutEventArgs args)
        {
            if (string.IsNullOrEmpty(this.filterEntry.Text))
            {
                this.ResetFilter();
            }
        }

        /// <summary>
        /// Switches to normal text and removes the placeholder so typing starts on an empty entry;
        /// the resulting Changed event sets an empty filter.
        /// </summary>
        protected void OnFilterEntryFocusInEvent(object o, FocusInEventArgs args)
        {
            this.filterEntry.ModifyText(StateType.Normal, black);
            this.filterEntry.ModifyFont(normalFont);
            if (this.filterEntry.Text == defaultFilterText)
            {
                this.filterEntry.Text = string.Empty;
            }
        }

        /// <summary>
        /// Static, so every AssetDetails instance shares this preview; Ctrl+C copies its item.
        /// </summary>
        public static WaveEditor.Widgets.AssetPreview CurrentAssetPreview;

        // GTK does not recognize when 'CtrlKey' is pressed at the same time as "x", "c" and "v".
        // Thus it returns the numbers, instead of the character.
        bool keyCtrlPressed = false;
        /// <summary>
        /// Each letter flag is set on the first press and cleared on release, so a key held down
        /// acts only once.
        /// </summary>
        bool keyCPressed = false;
        bool keyXPressed = false;
        bool keyVPressed = false;
        /// <summary>
        /// Called when a key is pressed
        /// </summary>
        /// <param name="evnt">Parameter event</param>
        /// <returns>Returns true if the key press behavior should Stop.</returns>
        protected override bool OnKeyPressEvent(Gdk.EventKey evnt)
        {
            // Ctrl state is tracked by hand from presses and releases of either Control key.
            if (evnt.Key == Gdk.Key.Control_L || evnt.Key == Gdk.Key.Control_R)
            {
                this.keyCtrlPressed = true;
            }

            if (this.keyCtrlPressed)
            {
                if (!this.keyCPressed)
                {
                    if (evnt.Key == Gdk.Key.C || evnt.Key == Gdk.Key.c)
                    {
                        this.keyCPressed = true;
                        if (CurrentAssetPreview != null)
                        {
                            CurrentAssetPreview.CopyToClipboard();
                        }
                        // Ctrl+C copies the preview's item to the clipboard service and puts the
                        // selected folder's path on the GTK clipboard.
                        this.CopyPathToGTKClipboard();
                    }
                }

                if (!this.keyXPressed)
                {
                    if (evnt.Key == Gdk.Key.X || evnt.Key == Gdk.Key.x)
                    {
                        this.keyXPressed = true;
                        WaveEditorServices.LogService.WriteInfo(this.GetType().Name, "Key X");
                    }
                }

                if (!this.keyVPressed)
                {
                    if (evnt.Key == Gdk.Key.V || evnt.Key == Gdk.Key.v)
                    {
                        this.keyVPressed = true;
                        this.PasteFromClipboard();
                    }
                }
            }
            // Returning false lets other handlers see the key as well.
            return false;
        }

        /// <summary>
        /// Called when a key is realeased.
        /// </summary>
        /// <param name="evnt">Parameter event.</param>
        /// <returns>Returns true to terminate the key release behavior</returns>
        protected override bool OnKeyReleaseEvent(Gdk.EventKey evnt)
        {
            // Clears each flag on release so the next press of the key is handled again.
            if(evnt.Key == Gdk.Key.Control_L || evnt.Key == Gdk.Key.Control_R)
            {
                this.keyCtrlPressed = false;
            }
            if ( evnt.Key == Gdk.Key.C || evnt.Key == Gdk.Key.c)
            {
                this.keyCPressed = false;
            }
            if (evnt.Key == Gdk.Key.X || evnt.Key == Gdk.Key.x)
            {
                this.keyXPressed = false;
            }
            if (evnt.Key == Gdk.Key.V || evnt.Key == Gdk.Key.v)
            {
                this.keyVPressed = false;
            }
            return false;
        }

        /// <summary>
        /// Puts the selected folder itself into the clipboard service; without a selected folder
        /// nothing changes.
        /// </summary>
        private void CopyFolderToClipboard()
        {
            if (this.selectedFolder != null)
            {
                WaveEditorServices.ClipboardService.Copy(this.selectedFolder);
            }
        }

        /// <summary>
        /// Adds a copy of the clipboard item to the selected folder and redraws; values that are
        /// none of the handled view-model types only switch the busy state on and off.
        /// </summary>
        private async void PasteFromClipboard()
        {
            if (this.selectedFolder == null)
            {
                return;
            }

            WaveEditorServices.MessengerService.Send(new BusyMessage(true, false));
            var item = WaveEditorServices.ClipboardService.Value as IFileVM;

            if (item is AssetVM)
            {
                var asset = item as AssetVM;
                // Asset and folder copies are awaited; scene, material and prefab copies are made
                // by plain calls.
                await this.selectedFolder.AddCopyAssetVM(asset);
                this.Refresh(this.selectedFolder);
            }
            else if (item is SceneVM)
            {
                var scene = item as SceneVM;
                this.selectedFolder.AddCopySceneVM(scene);
                this.Refresh(this.selectedFolder);
            }
            else if (item is MaterialVM)
            {
                var material = item as MaterialVM;
                this.selectedFolder.AddCopyMaterialVM(material);
                this.Refresh(this.selectedFolder);
            }
            else if (item is PrefabVM)
            {
                var prefab = item as PrefabVM;
                this.selectedFolder.AddCopyPrefabVM(prefab);
                this.Refresh(this.selectedFolder);
            }
            else if (item is AssetFolderVM)
            {
                var folder = item as AssetFolderVM;
                var newFolder = await this.selectedFolder.AddCopyAssetFolderVM(folder);
                // A pasted folder is also announced so other views add it to their trees.
                WaveEditorServices.MessengerService.Send(new AddFolderMessage(newFolder));
                this.Refresh(this.selectedFolder);
            }

            WaveEditorServices.MessengerService.Send(new BusyMessage(false, false));
        }
        #endregion

        #region GTK Menu Methods
        /// <summary>
        /// Opens the selected folder's full path through the process service, or logs that no
        /// folder is selected.
        /// </summary>
        private void OpenWindowsExplorer()
        {
            if (this.selectedFolder != null)
            {
                WaveEditorServices.ProcessService.StartFolder(this.selectedFolder.FullPath);
            }
            else
            {
                WaveEditorServices.LogService.WriteInfo(this.GetType().Name, "There isn't a selected folder");
            }
        }

        private void CopyPathToGTKClipboard()
        {
            if (this.selectedFolder != null)
            {
                // Backslashes become forward slashes, so "Assets\Textures" is copied as
                // "Assets/Textures".
                var path = this.selectedFolder.RelativePath;
                path = path.Replace("\\", "/");
                var clipboard = this.GetClipboard(Gdk.Selection.Clipboard);
                clipboard.Text = path;
            }
            else
            {
                WaveEditorServices.LogService.WriteInfo(this.GetType().Name, "There isn't a selected folder");
            }
        }

        /// <summary>
        /// Asks for a name and creates the folder under the selected folder, or under the project's
        /// root asset folder when none is selected.
        /// </summary>
        private async void CreateFolder()
        {
            NewPrompt prompt = new NewPrompt("Create a new folder", "Enter the new folder name", "NewFolder");
            prompt.ShowAll();
            if (prompt.Run() == (int)ResponseType.Ok)
            {
                try
                {
                    AssetFolderVM parent;

                    if (this.selectedFolder == null)
                    {
                        parent = WaveEditorServices.ProjectService.AssetFolder;
                    }
                    else
                    {
                        parent = this.selectedFolder;
                    }

                    var newFolderVM = await parent.AddNewFolder(prompt.InputText);

                    if (newFolderVM != null)
                    {
                        Gtk.Application.Invoke(delegate {
                            // The new folder is added to the existing lists and the grid redrawn
                            // instead of a full Refresh, so it is not sorted into place.
                            this.elements.Add(newFolderVM);
                            this.filteredElements.Clear();
                            foreach (var file in this.elements)
                            {
                                if (string.IsNullOrEmpty(this.currentFilter) || file.Name.ToLowerInvariant().Contains(this.currentFilter.ToLowerInvariant()))
                                {
                                    this.filteredElements.Add(file);
                                }
                            }

                            this.GenerateView(this.currentNColumns);
                            this.ShowAll();

                            // First send a message to the resource manager to add new elements
                            WaveEditorServices.MessengerService.Send(new AddFolderMessage(newFolderVM));
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Failures from the folder creation are shown to the user, and the prompt is
                    // destroyed either way.
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Fail to create new directory", ex.Message, UserPromptMessage.MessageType.Error));
                }
            }

            prompt.Destroy();
        }

        /// <summary>
        /// Imports the chosen files one by one into the selected folder; files whose name matches
        /// an existing item are only replaced after the user agrees.
        /// </summary>
        private async void AddNewAsset()
        {
            try
            {
                FileChooserDialog ofd;
                ofd = new FileChooserDialog("Import Assets", (Gtk.Window)this.Toplevel, FileChooserAction.Open, "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept);
                ofd.SelectMultiple = true;

                if (ofd.Run() == (int)ResponseType.Accept)
                {
                    var selectedFiles = WaveEditor.GTKUtils.Helpers.FileChooserHelper.GetFilenames(ofd);
                    // The dialog is closed before importing so it is not left open during the
                    // imports.
                    ofd.Destroy();

                    WaveEditorServices.MessengerService.Send(new BusyMessage(true, false));
                    foreach (var filename in selectedFiles)
                    {
                        try
                        {
                            var name = System.IO.Path.GetFileNameWithoutExtension(filename);
                            // The match uses the file name without its extension, so "rock.png"
                            // clashes with an existing item named "rock".
                            if (this.selectedFolder.Exists(name))
                            {
                                var question = new MessageDialog(this.Toplevel as Gtk.Window, DialogFlags.DestroyWithParent, MessageType.Question, ButtonsType.YesNo, "There is a file with the same name. Do you want replace it?");
                                if (question.Run() == (int)ResponseType.Yes)
                                {
                                    // Replacing deletes the existing item before importing the new
                                    // file.
                                    this.selectedFolder.DeleteAssetByName(name);
                                    await this.selectedFolder.AddNewAsset(filename);
                                }

                                question.Destroy();
                            }
                            else
                            {
                                await this.selectedFolder.AddNewAsset(filename);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing file is reported and the remaining files are still
                            // imported.
                            WaveEditorServices.MessengerService.Send(new UserPromptMessage("Import Asset Error", ex.Message, UserPromptMessage.MessageType.Error));
                        }
                    }

                    Gtk.Application.Invoke(delegate {
                        this.Refresh(this.selectedFolder);
                    });
                   
                }
                else
                {
                    ofd.Destroy();
                }
            }
            catch(Exception ex)
            {
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Import Asset Error", ex.Message, UserPromptMessage.MessageType.Error));
            }
            finally
            {
                // Runs on every exit path, cancel included, so the busy state is always cleared.
                WaveEditorServices.MessengerService.Send(new BusyMessage(false, false));
               
            }
        }

        /// <summary>
        /// Creates a font asset in the selected folder from the file, family and size chosen in the
        /// font dialog, reports any failure, then redraws.
        /// </summary>
        private async void AddFont()
        {
            FontDialog fontDialog = new FontDialog();
            if (fontDialog.Run() == (int)ResponseType.Ok)
            {
                try
                {
                    await this.selectedFolder.AddNewFont( this.selectedFolder.FullPath, fontDialog.fontPathSelected, fontDialog.fontFamilySelected, fontDialog.fontSizeSelected);
                }
                catch (Exception ex)
                {
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Fail add font", ex.Message, UserPromptMessage.MessageType.Error));
                }

                Gtk.Application.Invoke(delegate {
                    this.Refresh(this.selectedFolder);
                });
            }

            fontDialog.Destroy();
        }

        /// <summary>
        /// Empty input falls back to "MyScene"; an existing scene name only raises a warning, and
        /// the folder is redrawn either way.
        /// </summary>
        private void CreateScene()
        {
            NewPrompt prompt = new NewPrompt("Create a new Scene", "Enter the new Scene name", "MyScene");
            prompt.ShowAll();
            if (prompt.Run() == (int)ResponseType.Ok)
            {
                try
                {
                    string sceneName;

                    if (string.IsNullOrEmpty(prompt.InputText))
                    {
                        sceneName = "MyScene";
                    }
                    else
                    {
                        sceneName = prompt.InputText;
                    }

                    if (this.selectedFolder.SceneExists(sceneName))
                    {
                        WaveEditorServices.MessengerService.Send(new UserPromptMessage(this.GetType().Name, "It was not possible to create the scene, because there is a scene with the same name", UserPromptMessage.MessageType.Warning));
                    }
                    else
                    {
                        this.selectedFolder.AddNewScene(sceneName);
                    }
                }
                catch (Exception ex)
                {
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Fail to create new scene", ex.Message, UserPromptMessage.MessageType.Error));
                }

                this.Refresh(this.selectedFolder);
            }

            prompt.Destroy();
        }

        /// <summary>
        /// Creates a cubemap asset, opens its info file in the asset viewer, and asks the project
        /// to refresh after the viewer call completes.
        /// </summary>
        public async void CreateCubemap()
        {
            if (this.selectedFolder == null)
            {
                return;
            }

            AssetVM asset = await this.selectedFolder.AddNewCubemap();
            if (asset != null)
            {
                await WaveEditorServices.ProcessService.StartAssetViewer(asset.InfoPath);
                WaveEditorServices.MessengerService.Send(new RefreshAssetProjectMessage(true));
            }
        }

        /// <summary>
        /// Lets the user pick an entity and turns it into a prefab in the selected folder; the
        /// dialog is destroyed after any selection.
        /// </summary>
        public void CreatePrefab()
        {
            FloatingExplorerDialog floatingExplorer = new FloatingExplorerDialog(AssetType.Entity, null, null);
            floatingExplorer.CurrentSelected += (s, o) =>
            {
                // The type test is false for null, so only entity view models make prefabs.
                if (o is EntityVM && o != null)
                {
                    var prefab = this.selectedFolder.AddNewPrefab(o as EntityVM);
                    if (prefab != null)
                    {
                        Gtk.Application.Invoke(delegate {
                            this.Refresh(this.selectedFolder);
                        });
                    }
                }

                floatingExplorer.Destroy();
            };

            floatingExplorer.ShowAll();
        }

        /// <summary>
        /// Creates a sprite sheet asset, opens it in the asset viewer, then asks the project to
        /// refresh.
        /// </summary>
        public async void CreateSpriteSheet()
        {
            AssetVM asset = await this.selectedFolder.AddNewSpriteSheet();
            if (asset != null)
            {
                await WaveEditorServices.ProcessService.StartAssetViewer(asset.InfoPath);
                WaveEditorServices.MessengerService.Send(new RefreshAssetProjectMessage(true));
            }
        }

        private async void CreateMaterial()
        {
            // The name service derives an asset name for the folder from "MyMaterial.wmat", and
            // the material editor is started with that path inside the selected folder.
            var name = WaveEditorServices.NameService.NewAssetName("MyMaterial.wmat", this.selectedFolder);
            var filePath = FileUtils.PathCombine(this.selectedFolder.FullPath, name);
            await WaveEditorServices.ProcessService.StartMaterialEditor(this.selectedFolder.FullPath, filePath);
            WaveEditorServices.MessengerService.Send(new RefreshAssetProjectMessage(true));
        }
        #endregion

        /// <summary>
        /// Drops the messenger registrations listed below and the project-closed subscription when
        /// the widget is destroyed.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            WaveEditorServices.MessengerService.Unregister<RefreshFolderMessage>(this);
            WaveEditorServices.MessengerService.Unregister<AddFolderMessage>(this);
            WaveEditorServices.MessengerService.Unregister<SelectedFileMessage>(this);
            WaveEditorServices.MessengerService.Unregister<DeleteFolderMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CopyFolderToClipboardMessage>(this);
            WaveEditorServices.MessengerService.Unregister<PasteAssetsToClipboardMessage>(this);
            WaveEditorServices.ProjectService.OnProjectClosed -= OnProjectClosed;
        }
    }
}
