/*
 * Shows the project's asset folders as a tree in a GTK panel, and runs folder and asset actions
 * against whichever folder is selected. Every row of the backing TreeStore holds an icon, a
 * display name and the folder view model. The tree is rebuilt from ProjectService.AssetFolder when
 * a project loads or a refresh is asked for, and it is cleared when the project closes. Selection
 * changes set selectedFolder and selectedTreePath, and they broadcast a RefreshFolderMessage. The
 * message handlers, menus, drag-and-drop and rename all resolve their target through those two
 * fields. The refreshing flag stops programmatic row changes from being read as user reorders.
 */
using System;
using System.IO;
using Docking;
using Gdk;
using Gtk;
using WaveEditor.Core;
using WaveEditor.GTKUtils.Helpers;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEditor.Dialogs;
using WaveEngine.Framework.Models;
using Action = System.Action;

namespace WaveEditor.DockPanels
{
    /// <summary>
    /// Assets tree panel
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public class AssetsHierarchy : Gtk.Bin, IDockableWidget
    {
        /// <summary>
        /// Its values are the info numbers given to the entries of target_table; the drop handler
        /// reads only the text of the data, not which target it arrived as.
        /// </summary>
        private enum TargetType { String, RootWindow };

        /// <summary>
        /// Store columns are 0 for the folder icon, Column_NAME for the display name string and
        /// Column_ITEM for the AssetFolderVM. Every AppendValues call passes values in that order.
        /// </summary>
        private const int Column_NAME = 1;

        private const int Column_ITEM = 2;

        /// <summary>
        /// The model behind the tree. RefreshProject rebuilds it completely, and the message
        /// handlers edit single rows under the selected one.
        /// </summary>
        private Gtk.TreeStore store;

        /// <summary>
        /// The placeholder shown in the entry when it is empty and unfocused. FilterTree treats
        /// this exact text as "no filter", so every row stays visible.
        /// </summary>
        private const string defaultFilterText = "Filter folders...";

        /// <summary>
        /// Wraps store. It is attached to the view only when the entry gains focus, and it is
        /// swapped back out on focus-out with empty text.
        /// </summary>
        private Gtk.TreeModelFilter filter;

        /// <summary>
        /// The folder that actions run on. It is set by Selection_Changed, OnProjectLoaded, drag
        /// drops, CreateFolder and DeleteFolder.
        /// </summary>
        private AssetFolderVM selectedFolder;

        /// <summary>
        /// Path of the selected row. AddFolderEvent, DeleteFolderEvent, RenameFolderEvent and
        /// CreateFolder use it to look up that row in store.
        /// </summary>
        private TreePath selectedTreePath;

        /// <summary>
        /// These counters are summed over the whole folder tree by CreateTree and reset before each
        /// rebuild. The label shows the asset, material and scene counts; prefabCount is counted
        /// but not shown.
        /// </summary>
        private int assetCount;

        private int prefabCount;

        private int materialCount;

        private int sceneCount;

        /// <summary>
        /// Loaded once by the static constructor and shared by all instances for every folder row.
        /// </summary>
        private static Pixbuf folderIcon;

        /// <summary>
        /// Both menus are built on first use and reused on later clicks.
        /// </summary>
        private Gtk.Menu plusMenu;

        private Gtk.Menu contextMenu;

        /// <summary>
        /// Gray marks the placeholder text; the theme text color is used while the user types. The
        /// theme color is read once, when the type is initialized.
        /// </summary>
        static Color gray = new Color(100,100,100);

        static Color black = WaveEditor.GTKUtils.Helpers.ThemeHelper.TextColorTheme();

        static Pango.FontDescription italicFont = new Pango.FontDescription() { Style = Pango.Style.Italic };

        static Pango.FontDescription normalFont = new Pango.FontDescription() { Style = Pango.Style.Normal };

        /// <summary>
        /// Together with keyVPressed, this makes holding Ctrl+V send only one paste message per
        /// press of V.
        /// </summary>
        private bool keyCtrlPressed = false;

        private bool keyVPressed = false;

        /// <summary>
        /// The drag formats the tree accepts from other widgets. The drop handler takes only 8-bit
        /// text data and treats it as a file id.
        /// </summary>
        static TargetEntry[] target_table = new TargetEntry[] {
            new TargetEntry ("STRING", 0, (uint) TargetType.String),
            new TargetEntry ("text/plain", 0, (uint) TargetType.String),
            new TargetEntry ("application/x-rootwindow-drop", 0, (uint) TargetType.RootWindow),
        };

        /// <summary>
        /// True while code fills or clears the store, so that Reorder_Changed ignores the
        /// RowChanged events this raises. Without it, every appended row at depth 2 or more would
        /// be handled as a user move and passed to MoveTo.
        /// </summary>
        private bool refreshing;

        private Gtk.VBox vbox2;

        private Gtk.HBox hbox1;

        private Gtk.Button MenuButton;

        private Gtk.Entry filterEntry;

        private Gtk.ScrolledWindow GtkScrolledWindow;

        private Gtk.TreeView assetTreeView;

        private Gtk.Label NumAssets;

        /// <summary>
        /// The title showed in the panel.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the dockable location.
        /// </summary>
        public DockingLocation DockableLocation { get; set; }

        /// <summary>
        /// Gets or sets the default dockable location.
        /// </summary>
        public DockingLocation DefaultDockingLocation { get; set; }

        /// <summary>
        /// Gets or sets the dockable capabilities.
        /// </summary>
        public DockingCapability DockingCapability { get; set; }

        /// <summary>
        /// Gets or sets the dock panel related to this dockable widget.
        /// </summary>
        public DockPanel DockPanel { get; set; }

        /// <summary>
        /// Gets or sets the location where this dockable should be.
        /// </summary>
        public DockingLocation DockingLocation { get; set; }

        /// <summary>
        /// Gets or sets a value representing the state of the dock.
        /// </summary>
        public DockingState DockingState { get; set; }

        /// <summary>
        /// Gets or sets the parameter.
        /// </summary>
        public string Parameter { get; set; }

        /// <summary>
        /// Builds the icon path under the application base directory using
        /// FileUtils.GetResourcePath, once per process.
        /// </summary>
        static AssetsHierarchy()
        {
            folderIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/folder.png")));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetsHierarchy"/> class. 
        /// </summary>
        public AssetsHierarchy()
        {
            // Build must run first because it creates MenuButton, filterEntry and assetTreeView,
            // which the rest of the constructor uses. SetThemeIcons then replaces the button image
            // that Build loaded.
            this.Build();
            this.SetThemeIcons();
            this.Title = "Assets Hierarchy";

            // The name cell is editable. A committed edit goes to NameCell_Edited, which renames
            // selectedFolder, not the row that was edited.
            CellRendererText editCell = new CellRendererText();
            editCell.Editable = true;
            editCell.Edited += NameCell_Edited;

            CellRendererPixbuf iconCell = new CellRendererPixbuf();

            // A single column packs the icon and the text. The icon is renderer 0 and the text is
            // renderer 1, and the Rename menu item relies on that index. The pixbuf attribute
            // reads store column 0.
            TreeViewColumn col = new TreeViewColumn();
            col.Title = "IconText";
            col.PackStart(iconCell, false);
            col.AddAttribute(iconCell, "pixbuf", 0);

            col.PackStart(editCell, false);
            col.AddAttribute(editCell, "text", Column_NAME);
            this.assetTreeView.AppendColumn(col);

            // The column types must match Column_NAME and Column_ITEM, and the argument order of
            // every AppendValues call.
            this.store = new Gtk.TreeStore(typeof(Pixbuf), typeof(string), typeof(AssetFolderVM));
            // A null virtual root makes the filter cover the whole store. FilterTree then decides
            // row by row.
            this.filter = new Gtk.TreeModelFilter(this.store, null);
            this.filter.VisibleFunc = new TreeModelFilterVisibleFunc(this.FilterTree);

            // The view starts on the unfiltered store; the filter is attached only on focus-in.
            // The store is still empty here, so ExpandAll has no rows to open.
            this.assetTreeView.Model = this.store;
            this.assetTreeView.ExpandAll();

            this.assetTreeView.Selection.Changed += this.Selection_Changed;
            // Used only to show the right-click context menu.
            this.assetTreeView.ButtonReleaseEvent += this.AssetTreeView_ButtonReleaseEvent;

            // Reorderable lets a user drag rows inside the tree. GTK performs such a move by
            // inserting a row at the drop spot and filling it, which raises RowChanged.
            // Reorder_Changed reads the moved folder and its new parent from that event.
            this.assetTreeView.Reorderable = true;
            this.store.RowChanged += this.Reorder_Changed;

            // Makes the tree a drop target for drags from other widgets. With the Motion,
            // Highlight and Drop defaults, GTK handles hover feedback and requests the data, and
            // AssetTreeView_DragDataReceived performs the move.
            Gtk.Drag.DestSet(this.assetTreeView, DestDefaults.Motion
                                   | DestDefaults.Highlight
                                   | DestDefaults.Drop,
                          target_table, Gdk.DragAction.Move | Gdk.DragAction.Copy);
            this.assetTreeView.DragDataReceived += this.AssetTreeView_DragDataReceived;

            // Shows the initial placeholder text set in Build in the placeholder style, matching
            // what OnFilterEntryFocusOutEvent restores later.
            this.filterEntry.ModifyText(Gtk.StateType.Normal, gray);
            this.filterEntry.ModifyFont(italicFont);

            this.RegisterMessages();

            // Removing each handler before adding it leaves exactly one subscription for this
            // instance. OnDestroyed removes both.
            WaveEditorServices.ProjectService.OnProjectLoaded -= this.OnProjectLoaded;
            WaveEditorServices.ProjectService.OnProjectLoaded += this.OnProjectLoaded;
            WaveEditorServices.ProjectService.OnProjectClosed -= this.OnProjectClosed;
            WaveEditorServices.ProjectService.OnProjectClosed += this.OnProjectClosed;
        }

        /// <summary>
        /// The set of icons based on the current theme.
        /// </summary>
        public void SetThemeIcons()
        {
            // Rebuilds the plus icon from the resource path and replaces the image that Build
            // loaded from a fixed path. It can be called again to reload the icon.
            this.MenuButton.Image = new Gtk.Image(new Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/plus.png"))));
        }

        /// <summary>
        /// Each handler only forwards to a method of this class. OnDestroyed unregisters all nine
        /// message types, and any message added here needs a matching Unregister there.
        /// </summary>
        private void RegisterMessages()
        {
            WaveEditorServices.MessengerService.Register<RefreshFolderMessage>(this, (p) => { this.RefreshFolderEvent(p); }, true);
            WaveEditorServices.MessengerService.Register<AddFolderMessage>(this, (p) => { this.AddFolderEvent(p); }, true);
            WaveEditorServices.MessengerService.Register<DeleteFolderMessage>(this, (p) => { this.DeleteFolderEvent(p); }, true);
            WaveEditorServices.MessengerService.Register<RenameFolderMessage>(this, (p) => { this.RenameFolderEvent(p); }, true);
            WaveEditorServices.MessengerService.Register<ImportAssetMessage>(this, (p) => { this.AddNewAsset(); }, true);
            WaveEditorServices.MessengerService.Register<CreateAssetMessage>(this, (p) => { this.CreateAssetEvent(p); }, true);
            WaveEditorServices.MessengerService.Register<CreatePrefabMessage>(this, (p) => { this.CreatePrefabEvent(p); }, true);
            WaveEditorServices.MessengerService.Register<RefreshAssetProjectMessage>(this, (p) => { this.RefreshProject(p.ForceRefresh); }, true);
            WaveEditorServices.MessengerService.Register<ExploreSelectedFolderMessage>(this, (p) => { this.OpenWindowsExplorer(); }, true);
        }

        /// <summary>
        /// Selects the tree row of the folder named in the message, expanding its ancestors. The
        /// work is queued onto the GTK main loop with Application.Invoke, so senders on other
        /// threads don't touch the widgets.
        /// </summary>
        private void RefreshFolderEvent(RefreshFolderMessage message)
        {
            Application.Invoke(delegate
            {
                TreeIter selectedIter = TreeIter.Zero;
                this.store.GetIter(out selectedIter, this.selectedTreePath);
                var selectedItem = this.store.GetValue(selectedIter, Column_ITEM) as AssetFolderVM;
                // Nothing happens for a null folder, or for the folder already selected. The
                // RefreshFolderMessage that Selection_Changed sends for this panel's own selection
                // normally ends here.
                if (message.FolderVM == null || (selectedItem != null && this.selectedFolder.FullPath == message.FolderVM.FullPath))
                {
                    return;
                }

                bool foundItem = false;
                TreePath iconPath = null;
                TreeIter treeIter = TreeIter.Zero;
                // The search starts at the first top-level row, which is the project root, and
                // walks only its descendants. The root row itself is never compared, so a message
                // naming the root selects nothing.
                this.store.GetIterFirst(out treeIter);
                if (this.store.IterHasChild(treeIter))
                {
                    TreeIter childIter = TreeIter.Zero;
                    this.store.IterChildren(out childIter, treeIter);
                    do
                    {
                        iconPath = this.RecursiveSearch(childIter, message.FolderVM);
                        if (iconPath != null)
                        {
                            foundItem = true;
                            break;
                        }
                    }
                    while (!foundItem && this.store.IterNext(ref childIter));
                }

                if (foundItem)
                {
                    // ExpandToPath opens the collapsed ancestors so the row can be seen.
                    // SelectPath then raises Selection_Changed, which updates selectedFolder and
                    // selectedTreePath.
                    this.assetTreeView.ExpandToPath(iconPath);
                    this.assetTreeView.Selection.SelectPath(iconPath);
                }
            });
        }

        /// <summary>
        /// Search AssetFolderVM recursive
        /// </summary>
        /// <param name="iter">Controller info pointing</param>
        /// <param name="folderVM">folder search</param>
        public TreePath RecursiveSearch(TreeIter iter, AssetFolderVM folderVM)
        {
            TreePath treePath = null;
            var item = this.store.GetValue(iter, Column_ITEM) as AssetFolderVM;
            if (item != null && item.FullPath == folderVM.FullPath)
            {
                treePath = this.store.GetPath(iter);
            }

            // It descends only when the current row didn't match. A row with a null view model is
            // skipped, but its children are still searched.
            if (treePath == null && this.store.IterHasChild(iter))
            {
                TreeIter firstChildIter = TreeIter.Zero;
                this.store.IterChildren(out firstChildIter, iter);
                do
                {
                    treePath = this.RecursiveSearch(firstChildIter, folderVM);
                }
                while (treePath == null && this.store.IterNext(ref firstChildIter));
            }

            return treePath;
        }

        /// <summary>
        /// Appends the message's new folder, with its whole subfolder tree, under the selected row
        /// and expands that row. refreshing is held so the RowChanged events from AppendValues are
        /// not handled as moves.
        /// </summary>
        private void AddFolderEvent(AddFolderMessage message)
        {
            Application.Invoke(delegate
            {
                this.refreshing = true;

                TreeIter selectedIter = TreeIter.Zero;
                // If selectedTreePath no longer resolves to a row, nothing is added; the folder
                // then shows up only after a full refresh.
                if (this.store.GetIter(out selectedIter, this.selectedTreePath))
                {
                    var newItem = message.NewFolderVM;
                    this.RecursiveUpdateFolder(newItem, selectedIter);
                    this.assetTreeView.ExpandRow(this.store.GetPath(selectedIter), false);
                }

                this.refreshing = false;
            });
        }

        /// <summary>
        /// Pre-order: the parent row is appended before its children, so newIter exists when the
        /// children are added under it. The display name is the last segment of FullPath.
        /// </summary>
        private void RecursiveUpdateFolder(AssetFolderVM newAssetFolder, TreeIter parentIter)
        {
            var newIter = this.store.AppendValues(
                parentIter,
                folderIcon,
                System.IO.Path.GetFileName(newAssetFolder.FullPath),
                newAssetFolder);

            foreach (var child in newAssetFolder.FoldersVM)
            {
                this.RecursiveUpdateFolder(child, newIter);
            }
        }

        /// <summary>
        /// Removes the first direct child of the selected row whose display name equals the removed
        /// folder name. Deeper rows and other parts of the tree are not searched.
        /// </summary>
        private void DeleteFolderEvent(DeleteFolderMessage message)
        {
            Application.Invoke(delegate
            {
                TreeIter selectedIter = TreeIter.Zero;
                this.store.GetIter(out selectedIter, this.selectedTreePath);
                if (this.store.IterHasChild(selectedIter))
                {
                    TreeIter treeIter = TreeIter.Zero;
                    this.store.IterChildren(out treeIter, selectedIter);
                    do
                    {
                        var folderName = this.store.GetValue(treeIter, Column_NAME) as string;
                        if (folderName == message.RemovedFolderName)
                        {
                            // Remove moves the iterator to the next row or invalidates it, so the
                            // loop must stop here rather than call IterNext on it.
                            this.store.Remove(ref treeIter);
                            break;
                        }
                    }
                    while (this.store.IterNext(ref treeIter));
                }
            });
        }

        /// <summary>
        /// Finds the direct child of the selected row that shows the old name and changes only its
        /// display text. The view model in Column_ITEM is left as it is.
        /// </summary>
        private void RenameFolderEvent(RenameFolderMessage message)
        {
            Application.Invoke(delegate
            {
                TreeIter selectedIter = TreeIter.Zero;
                this.store.GetIter(out selectedIter, this.selectedTreePath);
                if (this.store.IterHasChild(selectedIter))
                {
                    TreeIter treeIter = TreeIter.Zero;
                    this.store.IterChildren(out treeIter, selectedIter);
                    do
                    {
                        var folderName = this.store.GetValue(treeIter, Column_NAME) as string;
                        if (folderName == message.OldFolderName)
                        {
                            this.store.SetValue(treeIter, Column_NAME, message.NewFolderName);
                            break;
                        }
                    }
                    while (this.store.IterNext(ref treeIter));
                }
            });
        }

        /// <summary>
        /// Enables the plus button and queues a rebuild. RefreshProject is called with false, so
        /// its delegate runs straight through without awaiting. The selection delegate queued after
        /// it therefore finds the root row already in the store.
        /// </summary>
        private void OnProjectLoaded(object sender, EventArgs e)
        {
            this.MenuButton.Sensitive = true;
            this.RefreshProject(false);

            Application.Invoke(delegate
            {
                TreeIter selectedIter = TreeIter.Zero;
                this.store.GetIterFirst(out selectedIter);
                // Selects the root row and makes its folder the current one. The broadcast lets
                // other listeners show the root folder's contents.
                this.selectedTreePath = this.store.GetPath(selectedIter);
                this.assetTreeView.Selection.SelectPath(this.selectedTreePath);

                var assetFolderVM = this.store.GetValue(selectedIter, Column_ITEM) as AssetFolderVM;
                this.selectedFolder = assetFolderVM;
                WaveEditorServices.MessengerService.Send(new RefreshFolderMessage(assetFolderVM));
            });
        }

        /// <summary>
        /// Runs directly rather than through Application.Invoke. refreshing is set around Clear so
        /// the row events don't reach Reorder_Changed. The label is reset to all zeros.
        /// </summary>
        private void OnProjectClosed(object sender, EventArgs e)
        {
            this.refreshing = true;
            this.MenuButton.Sensitive = false;
            this.store.Clear();
            this.assetCount = this.prefabCount = this.materialCount = this.sceneCount = 0;
            this.NumAssets.Text = string.Format("{0} Assets - {1} Materials - {2} Scenes", this.assetCount, this.materialCount, this.sceneCount);
            this.refreshing = false;
        }

        /// <summary>
        /// Rebuilds the whole tree from ProjectService.AssetFolder on the main loop. With
        /// refreshModel true, the project is saved and the assets and materials are reloaded before
        /// the rebuild. refreshing stays true across that await, so rows changed in the meantime
        /// are still ignored.
        /// </summary>
        private void RefreshProject(bool refreshModel = false)
        {
            Application.Invoke(async delegate
            {
                this.refreshing = true;

                if (refreshModel)
                {
                    WaveEditorServices.ProjectService.SaveProject();

                    await WaveEditorServices.ProjectService.RefreshOnlyAssetsAndMaterials();
                }

                this.store.Clear();

                var rootFolder = WaveEditorServices.ProjectService.AssetFolder;

                if (rootFolder != null)
                {
                    // Counters are reset only when a root folder exists, because CreateTree adds
                    // to them rather than assigning them.
                    this.assetCount = this.prefabCount = this.materialCount = this.sceneCount = 0;
                    var rootIter = this.store.AppendValues(folderIcon, System.IO.Path.GetFileName(rootFolder.FullPath), rootFolder);
                    this.CreateTree(rootFolder, rootIter);
                    this.NumAssets.Text = string.Format("{0} Assets - {1} Materials - {2} Scenes", this.assetCount, this.materialCount, this.sceneCount);
                }

                // Path "0" is the single top-level row, the project root; only its first level is
                // expanded.
                this.assetTreeView.ExpandRow(new TreePath("0"), false);

                // The earlier selection is restored by position, not by folder. If rows above it
                // were added or removed, the same path now points at a different row. Selecting it
                // raises Selection_Changed, which updates selectedFolder.
                if (this.selectedTreePath != null)
                {
                    this.assetTreeView.ExpandToPath(this.selectedTreePath);
                    this.assetTreeView.Selection.SelectPath(this.selectedTreePath);
                }

                this.refreshing = false;
            });
        }

        /// <summary>
        /// Adds a row for every subfolder at any depth under rootIter. It also adds the asset,
        /// prefab, material and scene counts of this folder and all its descendants to the
        /// counters. Example: a root with 2 assets and one subfolder with 3 assets adds 5 to
        /// assetCount.
        /// </summary>
        private void CreateTree(AssetFolderVM rootFolder, TreeIter rootIter)
        {
            foreach (var directory in rootFolder.FoldersVM)
            {
                var currentIter = this.store.AppendValues(rootIter, folderIcon, System.IO.Path.GetFileName(directory.FullPath), directory);
                this.CreateTree(directory, currentIter);
            }
            this.assetCount += rootFolder.AssetsVM.Count;
            this.prefabCount += rootFolder.PrefabsVM.Count;
            this.materialCount += rootFolder.MaterialsVM.Count;
            this.sceneCount += rootFolder.ScenesVM.Count;
        }

        /// <summary>
        /// Visibility test run by the filter model for each row. The root row at depth 1 is always
        /// visible. Deeper rows are visible when their name contains the filter text, ignoring
        /// case, or when any descendant's name does. Example: with filter "tex", "Art" is hidden
        /// unless it has a descendant such as "Textures".
        /// </summary>
        private bool FilterTree(TreeModel model, TreeIter iter)
        {
            string filter = filterEntry.Text;
            // The placeholder text means no filter. Empty text also shows everything, because
            // every string contains "".
            if (filter == defaultFilterText)
            {
                return true;
            }

            if (model.GetPath(iter).Depth > 1)
            {
                var val = model.GetValue(iter, Column_NAME) as String;
                if (!string.IsNullOrEmpty(val))
                {
                    if (val.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
                    {
                        return true;
                    }
                    else if (model.IterHasChild(iter))
                    {
                        return this.FilterChild(model, iter, filter);
                    }
                }
                else
                {
                    // A row without a name is kept visible.
                    return true;
                }
            }
            else
            {
                return true;
            }

            // Reached only for a named row that doesn't match and has no children.
            return false;
        }

        /// <summary>
        /// Returns true as soon as any descendant name matches, whether a direct child or a
        /// deeper descendant in any sibling's subtree; otherwise false.
        /// </summary>
        private bool FilterChild(TreeModel model, TreeIter iter, string text)
        {
            bool result = false;
            TreeIter treeIter;
            // FilterTree calls this only after IterHasChild returned true, so the first child
            // always exists here.
            model.IterChildren(out treeIter, iter);
            do
            {
                if ((model.GetValue(treeIter, Column_NAME) as string).ToLowerInvariant().Contains(text.ToLowerInvariant()))
                {
                    result = true;
                    break;
                }
                else if (model.IterHasChild(treeIter) && this.FilterChild(model, treeIter, text))
                {
                    result = true;
                    break;
                }
            }
            while (model.IterNext(ref treeIter));

            return result;
        }

        /// <summary>
        /// The plus menu is built on the first click and reused. The order of the Add calls is the
        /// order shown, not the order in which the items are created. Every item acts on
        /// selectedFolder. Refresh passes true, so the project is saved and reloaded before the
        /// tree is rebuilt.
        /// </summary>
        protected void OnMenuButtonClicked(object sender, EventArgs e)
        {
            if (this.plusMenu == null)
            {
                this.plusMenu = new Gtk.Menu();

                var menuImportAsset = new MenuItem("Import Asset");
                menuImportAsset.Activated += (s, o) => { this.AddNewAsset(); };

                var menuItemFont = new MenuItem("Create Font");
                menuItemFont.Activated += (s, o) => { this.AddNewFont(); };

                var menuItemCreateFolder = new MenuItem("Create Folder");
                menuItemCreateFolder.Activated += (s, o) => { this.CreateFolder(); };

                var menuItemScene = new MenuItem("Create Scene");
                menuItemScene.Activated += (s, o) => { this.CreateScene(); };

                var menuItemMaterial = new MenuItem("Create Material");
                menuItemMaterial.Activated += (s, o) => { this.CreateMaterial(); };

                var menuItemCubemap = new MenuItem("Create Cubemap");
                menuItemCubemap.Activated += (s, o) => { this.CreateCubemap(); };

                var menuItemSpritesheet = new MenuItem("Create Sprite Sheet");
                menuItemSpritesheet.Activated += (s, o) => { this.CreateSpriteSheet(); };

                var menuItemRefresh = new MenuItem("Refresh");
                menuItemRefresh.Activated += (s, o) => { this.RefreshProject(true); };

                this.plusMenu.Add(menuImportAsset);
                this.plusMenu.Add(menuItemFont);
                this.plusMenu.Add(menuItemCubemap);
                this.plusMenu.Add(menuItemSpritesheet);
                this.plusMenu.Add(menuItemCreateFolder);
                this.plusMenu.Add(new SeparatorMenuItem());
                this.plusMenu.Add(menuItemScene);
                this.plusMenu.Add(menuItemMaterial);
                this.plusMenu.Add(new SeparatorMenuItem());
                this.plusMenu.Add(menuItemRefresh);

                this.plusMenu.ShowAll();
            }

            this.plusMenu.Popup();
        }

        /// <summary>
        /// Only button 3, the right button, opens the menu, and only while a project is open. The
        /// menu is built once, and each item acts on selectedFolder or selectedTreePath at the
        /// moment it is activated.
        /// </summary>
        private void AssetTreeView_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            if (WaveEditorServices.ProjectService.CurrentProject == null)
            {
                return;
            }

            if (args.Event.Button == 3)
            {
                if (this.contextMenu == null)
                {
                    // Create it
                    this.contextMenu = new Gtk.Menu();

                    var createNewFolderButton = new MenuItem("Create Folder");
                    createNewFolderButton.Activated += (s, e) => { this.CreateFolder(); };

                    var renameMenuButton = new MenuItem("Rename");
                    renameMenuButton.Activated += (s, e) =>
                    {
                        // Renderer 1 of the single column is the text cell, following the pack
                        // order in the constructor. Setting the cursor with start editing true
                        // opens the inline editor on the selected row, and the commit reaches
                        // NameCell_Edited.
                        var col = this.assetTreeView.Columns[0];
                        var renderer = col.CellRenderers[1] as CellRendererText;
                        this.assetTreeView.SetCursorOnCell(this.selectedTreePath, col, renderer, true);
                    };

                    var copyMenuButton = new MenuItem("Copy");
                    copyMenuButton.Activated += (s, e) =>
                    {
                        // This panel only sends the message; the actual clipboard copy and paste
                        // are done by other listeners.
                        WaveEditorServices.MessengerService.Send(new CopyFolderToClipboardMessage());
                    };

                    var pasteMenuButton = new MenuItem("Paste");
                    pasteMenuButton.Activated += (s, e) =>
                    {
                        WaveEditorServices.MessengerService.Send(new PasteAssetsToClipboardMessage());
                    };

                    var deleteMenuButton = new MenuItem("Delete");
                    deleteMenuButton.Activated += (s, e) => { this.DeleteFolder(); };

                    var openFolderMenuButton = new MenuItem("Open folder location");
                    openFolderMenuButton.Activated += (s, e) => { this.OpenWindowsExplorer(); };

                    var copyFolderPathMenuButton = new MenuItem("Copy path to clipboard");
                    copyFolderPathMenuButton.Activated += (s, e) => { this.CopyToClipboard(); };

                    var refreshMenuButton = new MenuItem("Refresh");
                    refreshMenuButton.Activated += (s, e) => { this.RefreshProject(true); };

                    this.contextMenu.Add(createNewFolderButton);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(renameMenuButton);
                    this.contextMenu.Add(copyMenuButton);
                    this.contextMenu.Add(pasteMenuButton);
                    this.contextMenu.Add(deleteMenuButton);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(openFolderMenuButton);
                    this.contextMenu.Add(copyFolderPathMenuButton);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(refreshMenuButton);
                    this.contextMenu.ShowAll();
                }

                this.contextMenu.Popup();
            }
        }

        /// <summary>
        /// Reads from the model the view currently shows, store or filter, so selectedTreePath is
        /// in that model's coordinates. Only the first selected row is used. When nothing is
        /// selected, for example after Clear, the previous fields stay as they were.
        /// </summary>
        private void Selection_Changed(object sender, EventArgs e)
        {
            TreeIter treeIter;
            var paths = this.assetTreeView.Selection.GetSelectedRows();
            if (paths.Length > 0)
            {
                this.selectedTreePath = paths[0];
                this.assetTreeView.Model.GetIter(out treeIter, this.selectedTreePath);

                this.selectedFolder = this.assetTreeView.Model.GetValue(treeIter, Column_ITEM) as AssetFolderVM;

                WaveEditorServices.LogService.WriteDebug(this.GetType().Name, this.selectedFolder.FullPath);

                // Passes this panel as the sender. RefreshFolderEvent in this panel normally
                // returns early for it, because the folder already equals selectedFolder.
                WaveEditorServices.MessengerService.Send(this, new RefreshFolderMessage(this.selectedFolder));
            }
        }

        /// <summary>
        /// The new name goes to selectedFolder, so the edited row must be the selected one; the
        /// Rename menu item ensures this by editing at selectedTreePath. Committing an unchanged
        /// name does nothing.
        /// </summary>
        private void NameCell_Edited(object o, EditedArgs args)
        {
            if (this.selectedFolder.Name == args.NewText)
            {
                return;
            }

            try
            {
                // The view model is renamed first. If that throws, the catch shows the error and
                // the row keeps its old text.
                this.selectedFolder.Name = args.NewText;

                TreeIter treeIter;
                this.store.GetIter(out treeIter, new TreePath(args.Path));
                this.store.SetValue(treeIter, Column_NAME, args.NewText);

                // Remove returns true while it leaves the iterator on the next sibling, so this
                // empty loop removes every child row. The children are then rebuilt from the
                // renamed folder's FoldersVM.
                TreeIter loadIter;
                if (this.store.IterChildren(out loadIter, treeIter))
                {
                    while (this.store.Remove(ref loadIter))
                    {
                    }
                }

                TreeIter childIter;
                foreach (var item in this.selectedFolder.FoldersVM)
                {
                    childIter = this.store.AppendValues(treeIter, folderIcon, System.IO.Path.GetFileName(item.FullPath), item);
                    // CreateTree adds every deeper level under each rebuilt child.
                    this.CreateTree(item, childIter);
                }

                this.assetTreeView.ExpandRow(this.selectedTreePath, false);
                WaveEditorServices.MessengerService.Send(new RefreshFolderMessage(this.selectedFolder));
            }
            catch (Exception ex)
            {
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Edit folder name error", ex.Message, UserPromptMessage.MessageType.Error));
            }
        }

        /// <summary>
        /// Outside a refresh, any RowChanged on a row at depth 2 or more is treated as a
        /// drag-reorder. The row's folder is moved under the folder of its parent row. Example:
        /// dropping "Textures" into "Art" fills a row at 0:1:0; the parent path 0:1 gives Art, and
        /// MoveTo(Art) is called.
        /// </summary>
        private void Reorder_Changed(object o, RowChangedArgs args)
        {
            if (this.refreshing)
            {
                return;
            }

            if (args.Path.Depth >= 2)
            {
                try
                {
                    var itemDragged = this.store.GetValue(args.Iter, Column_ITEM) as AssetFolderVM;

                    TreeIter parentTreeIter;
                    var newPath = args.Path;
                    // Up changes the path in place, and newPath is the same object as args.Path,
                    // so args.Path now also points at the parent.
                    newPath.Up();
                    this.store.GetIter(out parentTreeIter, newPath);
                    var newParent = this.store.GetValue(parentTreeIter, Column_ITEM) as AssetFolderVM;

                    if (itemDragged != null && newParent != null)
                    {
                        itemDragged.MoveTo(newParent);
                    }
                }
                catch (Exception ex)
                {
                    // After a failed move, the model is saved, reloaded and rebuilt, so the tree
                    // shows the real folder layout again before the error is shown.
                    this.RefreshProject(true);
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Reorder fail", ex.Message, UserPromptMessage.MessageType.Error));
                }
            }
            else
            {
                // A change at depth 1 means a row was placed at the top level. The tree is rebuilt
                // from the model, which has the root as its only top-level row.
                this.RefreshProject();
            }
        }

        /// <summary>
        /// Re-runs FilterTree over all rows on every text change. Text changes made in the focus
        /// handlers come through here too.
        /// </summary>
        protected void OnFilterEntryChanged(object sender, EventArgs e)
        {
            this.filter.Refilter();
        }

        /// <summary>
        /// The placeholder and the unfiltered store come back only if the entry was left empty.
        /// Non-empty text keeps the filter attached after focus leaves.
        /// </summary>
        protected void OnFilterEntryFocusOutEvent(object o, FocusOutEventArgs args)
        {
            if (string.IsNullOrEmpty(this.filterEntry.Text))
            {
                this.assetTreeView.Model = this.store;
                this.assetTreeView.ExpandAll();
                this.filterEntry.ModifyText(Gtk.StateType.Normal, gray);
                this.filterEntry.ModifyFont(italicFont);

                // Setting the text raises Changed and a Refilter. Because the text is the
                // placeholder, every row passes.
                this.filterEntry.Text = defaultFilterText;
            }
        }

        /// <summary>
        /// Attaching a new model leaves its rows collapsed, so ExpandAll reopens them. Clearing the
        /// placeholder makes the filter text "", which every row matches.
        /// </summary>
        protected void OnFilterEntryFocusInEvent(object o, FocusInEventArgs args)
        {
            this.assetTreeView.Model = this.filter;
            this.assetTreeView.ExpandAll();
            this.filterEntry.ModifyText(Gtk.StateType.Normal, black);
            this.filterEntry.ModifyFont(normalFont);

            if (this.filterEntry.Text == defaultFilterText)
            {
                this.filterEntry.Text = string.Empty;
            }
        }

        /// <summary>
        /// Handles drops from other widgets. The dropped text is a file id that is looked up in the
        /// current project and moved into the folder of the row under the pointer. Data that is
        /// empty, has a negative length or is not 8-bit is ignored.
        /// </summary>
        private void AssetTreeView_DragDataReceived(object sender, DragDataReceivedArgs e)
        {
            if (e.SelectionData.Length >= 0 && e.SelectionData.Format == 8)
            {
                var idDropped = e.SelectionData.Text;

                if (string.IsNullOrEmpty(idDropped))
                {
                    return;
                }

                TreePath path;
                Gtk.TreeViewDropPosition pos;
                if (this.assetTreeView.GetDestRowAtPos(e.X, e.Y, out path, out pos))
                {
                    // A drop before or after a row is shown as a drop into that row. The move
                    // below uses the row under the pointer as the target in every position.
                    if (pos == TreeViewDropPosition.Before)
                    {
                        this.assetTreeView.SetDragDestRow(path, TreeViewDropPosition.IntoOrBefore);
                    }
                    else if (pos == TreeViewDropPosition.After)
                    {
                        this.assetTreeView.SetDragDestRow(path, TreeViewDropPosition.IntoOrAfter);
                    }

                    // The drop row becomes the selection and selectedFolder. If no row is under
                    // the pointer, the previously selected folder receives the file.
                    this.assetTreeView.Selection.SelectPath(path);
                    this.selectedTreePath = path;
                    TreeIter treeIter;
                    this.store.GetIter(out treeIter, path);
                    this.selectedFolder = this.store.GetValue(treeIter, Column_ITEM) as AssetFolderVM;
                }

                var fileDropped = WaveEditorServices.ProjectService.CurrentProject.GetFileVMById(idDropped);
                if (fileDropped != null)
                {
                    fileDropped.MoveTo(this.selectedFolder);

                    // Moving a folder changes the tree, so the whole tree is rebuilt. Moving a
                    // file leaves the tree as it is.
                    if (fileDropped is AssetFolderVM)
                    {
                        this.RefreshProject();
                    }
                }
            }
        }

        /// <summary>
        /// Add new asset
        /// </summary>
        private async void AddNewAsset()
        {
            try
            {
                // SelectMultiple lets one import add several files. The dialog is destroyed on
                // both branches below.
                Gtk.FileChooserDialog fileChooserDialog = new Gtk.FileChooserDialog("Select Asset", (Gtk.Window)this.Toplevel, Gtk.FileChooserAction.Open, "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept)
                {
                    SelectMultiple = true,
                };

                if (fileChooserDialog.Run() == (int)ResponseType.Accept)
                {
                    var filterNames = WaveEditor.GTKUtils.Helpers.FileChooserHelper.GetFilenames(fileChooserDialog);
                    fileChooserDialog.Destroy();

                    // Busy is turned on before the files are processed. The finally block turns it
                    // off on every path, including cancel and errors.
                    WaveEditorServices.MessengerService.Send(new BusyMessage(true, false));

                    foreach (var filename in filterNames)
                    {
                        // Each file has its own try, so a failure is reported and the loop moves
                        // on to the next file.
                        try
                        {
                            // The asset's name is the name its copy gets: the file name with its
                            // extension lowercased.
                            var nameWaveAsset = System.IO.Path.GetFileNameWithoutExtension(filename) + System.IO.Path.GetExtension(filename).ToLowerInvariant();
                            // Example: a chosen file "Hero.PNG" is checked as "Hero.png" in the
                            // selected folder.
                            if (this.selectedFolder.Exists(nameWaveAsset))
                            {
                                MessageDialog question = new MessageDialog(this.Toplevel as Gtk.Window, DialogFlags.DestroyWithParent, MessageType.Question, ButtonsType.YesNo, "There is a file with the same name. Do you want replace it?");
                                if (question.Run() == (int)ResponseType.Yes)
                                {
                                    // The asset stays, and with it its settings and the entities
                                    // that name it: its file is replaced, and its thumbnail and
                                    // export are made again from the new one.
                                    var asset = System.Linq.Enumerable.First(this.selectedFolder.AssetsVM, a => a.Name == nameWaveAsset);
                                    // First throws when no asset in AssetsVM carries the name. The
                                    // per-file catch then reports it as an import error.
                                    File.Copy(filename, asset.FullPath, true);
                                    // If thumbnail generation returns null, the old thumbnail is
                                    // kept.
                                    asset.Thumbnail = WaveEditorServices.ExportService.GenerateThumbnail(asset.FullPath) ?? asset.Thumbnail;
                                    await asset.UpdateWinfo();
                                }

                                // The question dialog is destroyed whichever answer was given.
                                // continue stops an existing name from also being added as a new
                                // asset.
                                question.Destroy();
                                continue;
                            }

                            await this.selectedFolder.AddNewAsset(filename);
                        }
                        catch (Exception message)
                        {
                            WaveEditorServices.MessengerService.Send(new UserPromptMessage("Import Asset Error", message.Message, UserPromptMessage.MessageType.Error));
                        }
                    }

                    // Sent once after all files are processed, so listeners re-read the folder's
                    // contents.
                    WaveEditorServices.MessengerService.Send(new RefreshFolderMessage(this.selectedFolder));
                }
                else
                {
                    fileChooserDialog.Destroy();
                }
            }
            catch (Exception ex)
            {
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Import Asset Error", ex.Message, UserPromptMessage.MessageType.Error));
            }
            finally
            {
                WaveEditorServices.MessengerService.Send(new BusyMessage(false, false));
            }
        }

        /// <summary>
        /// Maps a create request to the same actions as the plus menu. A null message, or a type
        /// not listed, does nothing.
        /// </summary>
        private void CreateAssetEvent(CreateAssetMessage message)
        {
            if (message == null)
            {
                return;
            }

            switch (message.AssetType)
            {
                case CreateAssetMessage.AssetTypes.Font:
                    this.AddNewFont();
                    break;
                case CreateAssetMessage.AssetTypes.Cubemap:
                    this.CreateCubemap();
                    break;
                case CreateAssetMessage.AssetTypes.SpriteSheet:
                    this.CreateSpriteSheet();
                    break;
                case CreateAssetMessage.AssetTypes.Folder:
                    this.CreateFolder();
                    break;
                case CreateAssetMessage.AssetTypes.Scene:
                    this.CreateScene();
                    break;
                case CreateAssetMessage.AssetTypes.Material:
                    this.CreateMaterial();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Add new Font
        /// </summary>
        private async void AddNewFont()
        {
            // The folder is refreshed after OK even when adding the font failed. The dialog is
            // destroyed on both paths, after the await when OK was pressed.
            var fontDialog = new FontDialog();
            if (fontDialog.Run() == (int)Gtk.ResponseType.Ok)
            {
                try
                {
                    await this.selectedFolder.AddNewFont(this.selectedFolder.FullPath, fontDialog.fontPathSelected, fontDialog.fontFamilySelected, fontDialog.fontSizeSelected);
                }
                catch (Exception ex)
                {
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Fail add font", ex.Message, UserPromptMessage.MessageType.Error));
                }

                WaveEditorServices.MessengerService.Send(new RefreshFolderMessage(this.selectedFolder));
            }

            fontDialog.Destroy();
        }

        /// <summary>
        /// Create a new contents folder, subdirectory in current folder
        /// </summary>
        private async void CreateFolder()
        {
            // Creates the folder under selectedFolder, or under the root folder when nothing is
            // selected. Empty input falls back to "NewFolder".
            NewPrompt prompt = new NewPrompt("Create a new folder", "Enter the new folder name", "NewFolder");
            prompt.ShowAll();
            if (prompt.Run() == (int)ResponseType.Ok)
            {
                try
                {
                    var currentFolder = this.selectedFolder ?? WaveEditorServices.ProjectService.AssetFolder;

                    var newName = string.IsNullOrEmpty(prompt.InputText) ? "NewFolder" : prompt.InputText;

                    var newFolder = await currentFolder.AddNewFolder(newName);
                    if (newFolder != null)
                    {
                        // The new folder becomes the current one before its row exists. Its row is
                        // appended under the row at selectedTreePath and selected. If that path
                        // doesn't resolve, the folder is still created but no row is added.
                        this.selectedFolder = newFolder;
                        TreeIter treeIter;
                        if (this.store.GetIter(out treeIter, this.selectedTreePath))
                        {
                            TreeIter childIter = this.store.AppendValues(treeIter, folderIcon, System.IO.Path.GetFileName(newFolder.FullPath), newFolder);
                            this.selectedTreePath = this.store.GetPath(childIter);
                            this.assetTreeView.Selection.SelectPath(this.selectedTreePath);
                            this.assetTreeView.ExpandRow(this.store.GetPath(treeIter), false);
                            WaveEditorServices.MessengerService.Send(new RefreshFolderMessage(newFolder));
                        }
                    }
                }
                catch (Exception ex)
                {
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Fail to create new directory", ex.Message, UserPromptMessage.MessageType.Error));
                }
            }

            prompt.Destroy();
        }

        private void CreateScene()
        {
            // Empty input falls back to "MyScene". Failures are shown as prompts, and the folder
            // refresh is sent either way.
            NewPrompt prompt = new NewPrompt("Create a new Scene", "Enter the new Scene name", "MyScene");
            prompt.ShowAll();
            if (prompt.Run() == (int)ResponseType.Ok)
            {
                try
                {
                    var newName = string.IsNullOrEmpty(prompt.InputText) ? "MyScene" : prompt.InputText;
                    this.selectedFolder.AddNewScene(newName);
                }
                catch (Exception ex)
                {
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Fail to create new scene", ex.Message, UserPromptMessage.MessageType.Error));
                }

                WaveEditorServices.MessengerService.Send(new RefreshFolderMessage(this.selectedFolder));
            }

            prompt.Destroy();
        }

        /// <summary>
        /// The material file name comes from NameService, using "MyMaterial.wmat" and the selected
        /// folder. After the material editor finishes, RefreshAssetProjectMessage(true) makes this
        /// panel save, reload and rebuild.
        /// </summary>
        private async void CreateMaterial()
        {
            var assetName = WaveEditorServices.NameService.NewAssetName("MyMaterial.wmat", this.selectedFolder);

            var material = FileUtils.PathCombine(this.selectedFolder.FullPath, assetName);
            await WaveEditorServices.ProcessService.StartMaterialEditor(this.selectedFolder.FullPath, material);
            WaveEditorServices.MessengerService.Send(new RefreshAssetProjectMessage(true));
        }

        /// <summary>
        /// Does nothing without a selected folder. When the cubemap is created, the asset viewer
        /// opens on its info file, and a full refresh follows once the viewer returns.
        /// </summary>
        public async void CreateCubemap()
        {
            if (this.selectedFolder == null)
            {
                return;
            }

            var newCubemap = await this.selectedFolder.AddNewCubemap();
            if (newCubemap != null)
            {
                await WaveEditorServices.ProcessService.StartAssetViewer(newCubemap.InfoPath);
                WaveEditorServices.MessengerService.Send(new RefreshAssetProjectMessage(true));
            }
        }

        /// <summary>
        /// Same flow as CreateCubemap: create the sheet, open it in the asset viewer, then run a
        /// full refresh.
        /// </summary>
        public async void CreateSpriteSheet()
        {
            var newSpriteSheet = await this.selectedFolder.AddNewSpriteSheet();
            if (newSpriteSheet != null)
            {
                await WaveEditorServices.ProcessService.StartAssetViewer(newSpriteSheet.InfoPath);
                WaveEditorServices.MessengerService.Send(new RefreshAssetProjectMessage(true));
            }
        }

        /// <summary>
        /// Adds a prefab built from the message's entity to the selected folder, or to the root
        /// when nothing is selected. The folder is refreshed only when a prefab came back.
        /// </summary>
        private void CreatePrefabEvent(CreatePrefabMessage message)
        {
            if (message == null)
            {
                return;
            }

            var currentFolder = this.selectedFolder == null ? WaveEditorServices.ProjectService.AssetFolder : this.selectedFolder;
            var prefabVM = currentFolder.AddNewPrefab(message.EntityVM);
            if (prefabVM != null)
            {
                WaveEditorServices.MessengerService.Send(new RefreshFolderMessage(currentFolder));
            }
        }

        /// <summary>
        /// Delete selected folder and all subfolders and assets
        /// </summary>
        private void DeleteFolder()
        {
            // The root folder is compared by FullPath and can never be deleted. The confirmation
            // dialog is shown only when the panel has a top-level window to attach it to.
            AssetFolderVM rootFolderVM = WaveEditorServices.ProjectService.AssetFolder;

            if (this.selectedFolder.FullPath != rootFolderVM.FullPath)
            {
                if (this.Toplevel != null)
                {
                    MessageDialog question = new MessageDialog(this.Toplevel as Gtk.Window, DialogFlags.DestroyWithParent, MessageType.Question, ButtonsType.YesNo, "Are you sure that you want permanently delete the selected items?");
                    if (question.Run() == (int)ResponseType.Yes)
                    {
                        // The parent is read before Delete and becomes the new selected folder.
                        var parentFolder = selectedFolder.ParentFolder;
                        this.selectedFolder.Delete();
                        this.selectedFolder = parentFolder;

                        TreeIter treeIter;
                        // selectedTreePath is in the coordinates of the view's model. When the
                        // filter is attached, the path is converted to store coordinates before
                        // the row is removed from store.
                        var storePath = this.assetTreeView.Model == this.filter ? this.filter.ConvertPathToChildPath(this.selectedTreePath) : this.selectedTreePath;
                        this.store.GetIter(out treeIter, storePath);
                        this.store.Remove(ref treeIter);

                        // The path is copied so that moving it up leaves selectedTreePath
                        // unchanged until it is reassigned. Since the root can't be deleted, the
                        // removed row usually has a parent row to select.
                        var treePathParent = this.selectedTreePath.Copy();
                        if (treePathParent.Up())
                        {
                            this.assetTreeView.Selection.SelectPath(treePathParent);
                            this.selectedTreePath = treePathParent;
                        }
                        else
                        {
                            this.store.GetIterFirst(out treeIter);
                            this.assetTreeView.Selection.SelectIter(treeIter);
                            this.selectedTreePath = this.store.GetPath(treeIter);
                        }

                        WaveEditorServices.MessengerService.Send(new RefreshFolderMessage(this.selectedFolder));
                    }

                    question.Destroy();
                }
            }
            else
            {
                WaveEditorServices.LogService.WriteInfo(this.GetType().Name, "You can not delete the root directory");
                WaveEditorServices.MessengerService.Send(new UserPromptMessage("Fail operation", "You can not delete the root directory", UserPromptMessage.MessageType.Error));
            }
        }

        /// <summary>
        /// Open selected folder in windows explorer application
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

        /// <summary>
        /// Copies the selected folder's relative path to the CLIPBOARD selection, with backslashes
        /// turned into forward slashes. Example: "Assets\Textures\Wood" becomes
        /// "Assets/Textures/Wood".
        /// </summary>
        private void CopyToClipboard()
        {
            if (this.selectedFolder != null)
            {
                var path = this.selectedFolder.RelativePath;

                // path separator
                path = path.Replace(@"\", "/");

                Clipboard clipboard = this.GetClipboard(Gdk.Selection.Clipboard);
                clipboard.Text = path;
            }
            else
            {
                WaveEditorServices.LogService.WriteInfo(this.GetType().Name, "There isn't a selected folder");
            }
        }

        /// <summary>
        /// Sends one paste message per press of V while Ctrl is held. keyVPressed blocks key
        /// auto-repeat until V is released. Returning false lets the key event continue to other
        /// handlers.
        /// </summary>
        protected override bool OnKeyPressEvent(Gdk.EventKey evnt)
        {
            if (evnt.Key == Gdk.Key.Control_L ||
               evnt.Key == Gdk.Key.Control_R)
            {
                this.keyCtrlPressed = true;
            }

            if (this.keyCtrlPressed && !this.keyVPressed)
            {
                if (evnt.Key == Gdk.Key.v || evnt.Key == Gdk.Key.V)
                {
                    this.keyVPressed = true;
                    WaveEditorServices.MessengerService.Send(new PasteAssetsToClipboardMessage());
                }
            }

            return false;
        }

        /// <summary>
        /// Releasing Ctrl or V clears its flag, which allows the next Ctrl+V to paste again.
        /// Returning false passes the event on.
        /// </summary>
        protected override bool OnKeyReleaseEvent(Gdk.EventKey evnt)
        {
            if (evnt.Key == Gdk.Key.Control_L ||
               evnt.Key == Gdk.Key.Control_R)
            {
                this.keyCtrlPressed = false;
            }

            if (evnt.Key == Gdk.Key.v || evnt.Key == Gdk.Key.V)
            {
                this.keyVPressed = false;
            }

            return false;
        }

        /// <summary>
        /// Removes every message registration and both project event handlers made in the
        /// constructor, so the services stop calling into the destroyed panel.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            WaveEditorServices.MessengerService.Unregister<RefreshFolderMessage>(this);
            WaveEditorServices.MessengerService.Unregister<AddFolderMessage>(this);
            WaveEditorServices.MessengerService.Unregister<DeleteFolderMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RenameFolderMessage>(this);
            WaveEditorServices.MessengerService.Unregister<ImportAssetMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CreateAssetMessage>(this);
            WaveEditorServices.MessengerService.Unregister<CreatePrefabMessage>(this);
            WaveEditorServices.MessengerService.Unregister<RefreshAssetProjectMessage>(this);
            WaveEditorServices.MessengerService.Unregister<ExploreSelectedFolderMessage>(this);

            WaveEditorServices.ProjectService.OnProjectLoaded -= this.OnProjectLoaded;
            WaveEditorServices.ProjectService.OnProjectClosed -= this.OnProjectClosed;
        }

        /// <summary>
        /// Creates the layout: a row with the plus button and filter entry, the scrolled tree below
        /// it, and the counts label at the bottom. The plus button starts insensitive, and
        /// OnProjectLoaded enables it.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.DockPanels.AssetsHierarchy";

            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            this.vbox2.BorderWidth = 12;

            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.MenuButton = new Gtk.Button();
            this.MenuButton.TooltipMarkup = "Create asset";
            this.MenuButton.Sensitive = false;
            this.MenuButton.CanFocus = true;
            this.MenuButton.Name = "MenuButton";
            this.MenuButton.UseUnderline = true;
            Gtk.Image menuButtonImage = new Gtk.Image();
            // Loaded from a fixed path; the constructor's call to SetThemeIcons replaces this
            // image.
            menuButtonImage.Pixbuf = new Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/plus.png"));
            this.MenuButton.Image = menuButtonImage;
            this.hbox1.Add(this.MenuButton);
            Gtk.Box.BoxChild menuButtonChild = (Gtk.Box.BoxChild)this.hbox1[this.MenuButton];
            menuButtonChild.Position = 0;
            menuButtonChild.Expand = false;
            menuButtonChild.Fill = false;

            this.filterEntry = new Gtk.Entry();
            this.filterEntry.CanFocus = true;
            this.filterEntry.Name = "filterEntry";
            this.filterEntry.Text = Mono.Unix.Catalog.GetString(defaultFilterText);
            this.filterEntry.IsEditable = true;
            this.filterEntry.InvisibleChar = '●';
            this.hbox1.Add(this.filterEntry);
            Gtk.Box.BoxChild filterEntryChild = (Gtk.Box.BoxChild)this.hbox1[this.filterEntry];
            filterEntryChild.Position = 1;

            this.vbox2.Add(this.hbox1);
            Gtk.Box.BoxChild hbox1Child = (Gtk.Box.BoxChild)this.vbox2[this.hbox1];
            hbox1Child.Position = 0;
            hbox1Child.Expand = false;
            hbox1Child.Fill = false;

            this.GtkScrolledWindow = new Gtk.ScrolledWindow();
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;

            this.assetTreeView = new Gtk.TreeView();
            this.assetTreeView.CanFocus = true;
            this.assetTreeView.Name = "assetTreeView";
            this.assetTreeView.HeadersVisible = false;
            this.GtkScrolledWindow.Add(this.assetTreeView);

            this.vbox2.Add(this.GtkScrolledWindow);
            Gtk.Box.BoxChild scrolledWindowChild = (Gtk.Box.BoxChild)this.vbox2[this.GtkScrolledWindow];
            scrolledWindowChild.Position = 1;

            this.NumAssets = new Gtk.Label();
            this.NumAssets.Name = "NumAssets";
            this.NumAssets.Xalign = 0F;
            this.NumAssets.LabelProp = Mono.Unix.Catalog.GetString("0 Assets - 0 Materials - 0 Scenes");
            this.vbox2.Add(this.NumAssets);
            Gtk.Box.BoxChild numAssetsChild = (Gtk.Box.BoxChild)this.vbox2[this.NumAssets];
            numAssetsChild.Position = 2;
            numAssetsChild.Expand = false;
            numAssetsChild.Fill = false;

            this.Add(this.vbox2);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            // The children are already marked visible, so a later Show on the panel reveals the
            // whole layout at once.
            this.Hide();

            // Changed is connected after the entry's initial text is set, so that assignment
            // doesn't call OnFilterEntryChanged while filter is still null; the constructor
            // creates filter only after Build returns.
            this.MenuButton.Clicked += this.OnMenuButtonClicked;
            this.filterEntry.FocusInEvent += this.OnFilterEntryFocusInEvent;
            this.filterEntry.FocusOutEvent += this.OnFilterEntryFocusOutEvent;
            this.filterEntry.Changed += this.OnFilterEntryChanged;
        }
    }
}
