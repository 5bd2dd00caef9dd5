/*
 * Presents a floating picker that lists either scene entities or project assets of one AssetType
 * as icon-and-name rows, and reports the clicked row through CurrentSelected. The constructor
 * builds the widgets, fills a ListStore whose three columns hold icon, display name and the
 * backing object, then starts a timer that fades the dialog in while sliding it upward.
 * Selection_Changed caches the selected row's object in currentAsset, and a button release on the
 * list hides the dialog and raises the event with that object. Focusing the filter entry swaps the
 * list over to a TreeModelFilter on the same store. OnFocusOutEvent and the close button handler
 * hide and destroy the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gdk;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Services;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTKUtils.Helpers;
using WaveEngine.Common.Attributes;
using WaveEngine.Common.Serialization;
using WaveEngine.Framework.Models.Assets;

namespace WaveEditor.GTKUtils.Dialogs
{
    public partial class FloatingExplorerDialog : Gtk.Dialog
    {
        /// <summary>
        /// Placeholder shown in the filter entry; FilterTree treats this text the same as an empty
        /// filter, so the placeholder never hides rows.
        /// </summary>
        private const string defaultFilterText = "Filter assets...";
        private const int iconWidth = 50;
        private const int iconHeight = 50;

        private static Gdk.Color gray = new Gdk.Color(100, 100, 100);

        /// <summary>
        /// Evaluated once when the type is first used, so a theme change made later is not picked
        /// up by dialogs created afterwards.
        /// </summary>
        private static Gdk.Color black = ThemeHelper.TextColorTheme();
        private static Pango.FontDescription italicFont = new Pango.FontDescription() { Style = Pango.Style.Italic };
        private static Pango.FontDescription normalFont = new Pango.FontDescription() { Style = Pango.Style.Normal };
        /// <summary>
        /// Each fallback icon is loaded once for all dialogs and scaled to 50×50, matching the size
        /// of scaled thumbnails.
        /// </summary>
        private static Gdk.Pixbuf modelIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath(@"Preview/model3d.png"))).ScaleSimple(iconWidth, iconHeight, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf soundIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath(@"Preview/sound.png"))).ScaleSimple(iconWidth, iconHeight, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf defaultIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath(@"Preview/unknown.png"))).ScaleSimple(iconWidth, iconHeight, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf cubemapIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath(@"Preview/cubeMap.png"))).ScaleSimple(iconWidth, iconHeight, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf spriteSheetIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath(@"Preview/spriteSheet.png"))).ScaleSimple(iconWidth, iconHeight, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf fontIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath(@"Preview/font.png"))).ScaleSimple(iconWidth, iconHeight, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf prefabIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath(@"Preview/prefab.png"))).ScaleSimple(iconWidth, iconHeight, Gdk.InterpType.Bilinear);

        /// <summary>
        /// Raised on a button release in the list, with the backing object of the selected row, or
        /// null for the "&lt; Empty &gt;" row or when nothing was selected.
        /// </summary>
        public event EventHandler<object> CurrentSelected;

        private Gtk.ListStore store;
        private Gtk.TreeModelFilter filter;
        private AssetType assetType;
        /// <summary>
        /// Number of timer ticks left in the fade-in; 20 ticks of 0.05 opacity take the dialog from
        /// 0 to 1.
        /// </summary>
        private int frames = 20;
        /// <summary>
        /// Object from column 2 of the last selected row; it keeps its value when the selection is
        /// cleared.
        /// </summary>
        private object currentAsset;
        /// <summary>
        /// Window position used by the slide animation; OnTimer decrements positionY on each tick.
        /// </summary>
        private int positionX;
        private int positionY;

        private Gtk.VBox vbox2;
        private Gtk.Frame frame1;
        private Gtk.Alignment GtkAlignment;
        private Gtk.VBox vbox3;
        private Gtk.Entry filterEntry;
        private Gtk.ScrolledWindow scrolledwindow1;
        private Gtk.TreeView treePanel;
        private Gtk.Label GtkLabel;
        private Gtk.Button closeButton;

        /// <summary>
        /// filter holds type names for entity pickers and file extensions for asset pickers; null
        /// means no restriction.
        /// </summary>
        public FloatingExplorerDialog(AssetType assetType, Gtk.Window parent = null, string[] filter = null)
        {
            // A dialog opened from any window other than the main window is made modal.
            if (parent != null && parent.Name != "WaveEditor.MainWindow")
            {
                this.Modal = true;
            }

            this.assetType = assetType;
            this.Build();

            // Setup TreeView
            var textCell = new Gtk.CellRendererText();
            var pixCell = new CellRendererPixbuf();

            Gtk.TreeViewColumn column = new Gtk.TreeViewColumn();
            column.Title = "IconText";

            // Column 0 of the store feeds the icon renderer and column 1 the text; column 2 holds
            // the object and is never displayed.
            column.PackStart(pixCell, false);
            column.AddAttribute(pixCell, "pixbuf", 0);

            column.PackStart(textCell, false);
            column.AddAttribute(textCell, "text", 1);

            this.treePanel.AppendColumn(column);
            this.treePanel.HeadersVisible = false;

            // Prepare TreeView
            this.store = new ListStore(typeof(Pixbuf), typeof(string), typeof(object));
            // The filter model wraps the store, but the view starts on the unfiltered store and
            // only switches over when the filter entry gains focus.
            this.filter = new Gtk.TreeModelFilter(this.store, null);
            this.filter.VisibleFunc = new Gtk.TreeModelFilterVisibleFunc(this.FilterTree);
            this.treePanel.Model = this.store;
            this.treePanel.ExpandAll();
            this.treePanel.Selection.Changed += this.Selection_Changed;
            this.treePanel.ButtonReleaseEvent += this.treePanel_ButtonReleaseEvent;

            // Init Filter entry
            this.filterEntry.ModifyText(Gtk.StateType.Normal, gray);
            this.filterEntry.ModifyFont(italicFont);

            // Fill values
            LoadValues(filter);

            // Focus goes to the list, and the selection is cleared so that no row counts as chosen
            // until the user clicks one.
            this.treePanel.GrabFocus();
            this.treePanel.Selection.UnselectAll();

            // Runs OnTimer roughly every 16 ms until it returns false.
            GLib.Timeout.Add(16, this.OnTimer);
            // The start position is offset 50 px left and 185 px up from where the window was
            // placed; the timer then moves it up another pixel on each tick.
            this.GetPosition(out this.positionX, out this.positionY);
            this.positionX -= 50;
            this.positionY -= 185;
            this.Move(this.positionX, this.positionY);
            this.Opacity = 0;
            this.GrabFocus();
        }

        /// <summary>
        /// Reads the row through treePanel.Model, so the path is resolved against whichever model,
        /// store or filter, is currently shown.
        /// </summary>
        private void Selection_Changed(object sender, EventArgs e)
        {
            Gtk.TreePath[] paths = this.treePanel.Selection.GetSelectedRows();
            if (paths.Length != 0)
            {
                Gtk.TreeIter iter;
                this.treePanel.Model.GetIter(out iter, paths[0]);
                this.currentAsset = this.treePanel.Model.GetValue(iter, 2);
            }
        }

        /// <summary>
        /// Fires on any button release over the list, using whatever row the preceding press
        /// selected.
        /// </summary>
        private void treePanel_ButtonReleaseEvent(object o, Gtk.ButtonReleaseEventArgs args)
        {
            this.Hide();
            this.CurrentSelected?.Invoke(this, this.currentAsset);
        }

        /// <summary>
        /// Each tick adds 0.05 opacity and moves the window up by one pixel, so after 20 ticks it
        /// is fully opaque and has moved up 20 px; returning false removes the timeout.
        /// </summary>
        private bool OnTimer()
        {
            if (this.frames <= 0)
            {
                return false;
            }

            this.Opacity += 0.05d;
            this.frames--;
            // Post-decrement: the first tick moves to the starting Y, and the last moves to 19 px
            // above it.
            this.Move(this.positionX, this.positionY--);
            return true;
        }

        /// <summary>
        /// Visibility test for the TreeModelFilter, called for each row whenever Refilter runs.
        /// </summary>
        private bool FilterTree(Gtk.TreeModel model, Gtk.TreeIter iter)
        {
            string filter = this.filterEntry.Text;
            // An empty filter or the placeholder text shows every row.
            if (string.IsNullOrEmpty(filter) || filter == defaultFilterText)
            {
                return true;
            }

            Gtk.TreePath path = model.GetPath(iter);
            // Matching is a case-insensitive substring test on the display name; for example, the
            // filter "tex" keeps "MyTexture".
            string imageString = model.GetValue(iter, 1) as string;
            if (!string.IsNullOrEmpty(imageString))
            {
                if (imageString.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
                {
                    return true;
                }

                return false;
            }

            // Rows without a display name always stay visible.
            return true;
        }

        /// <summary>
        /// Fills the store once; the "&lt; Empty &gt;" row always comes first, so picking it yields
        /// null.
        /// </summary>
        private void LoadValues(string[] filter)
        {
            this.store.AppendValues(
                PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Resources/blank.png"), width: 50, height: 50),
                "< Empty >",
                null);

            // Entity pickers use the scene hierarchy and return early; every other type walks the
            // asset folder tree from the project root.
            if (this.assetType == AssetType.Entity)
            {
                var entities = GetEntities();
                LoadEntities(entities, filter);
                return;
            }

            var root = WaveEditorServices.ProjectService.AssetFolder;
            this.LoadAssetFromFolder(root, filter);
        }

        private List<EntityVM> GetEntities()
        {
            var entities = new List<EntityVM>();
            // When a prefab is being edited no entities are gathered, so the list holds only the
            // "< Empty >" row.
            if (WaveEditorServices.ProjectService.CurrentPrefab == null)
            {
                foreach (var entity in WaveEditorServices.ProjectService.CurrentScene.EntitiesVM)
                {
                    entities.Add(entity);
                    AddChildEntities(entity, entities);
                }
            }

            return entities;
        }

        /// <summary>
        /// Depth-first pre-order: a parent is added before its children, so A with child B with
        /// child C yields A, B, C.
        /// </summary>
        private void AddChildEntities(EntityVM entity, List<EntityVM> entities)
        {
            if (entity.ChildrenVM != null)
            {
                foreach (var child in entity.ChildrenVM)
                {
                    entities.Add(child);
                    AddChildEntities(child, entities);
                }
            }
        }

        private void LoadEntities(List<EntityVM> entitites, string[] filter)
        {
            List<Type> filterType = null;

            // Type names that SearchWaveEngineType cannot resolve are dropped; if none resolve,
            // filterType is empty and every entity passes.
            if (filter != null && filter.Length > 0)
            {
                filterType = new List<Type>(filter.Length);
                for (int i = 0; i < filter.Length; i++)
                {
                    Type type = SerializationUtils.SearchWaveEngineType(filter[i]);

                    if (type != null)
                    {
                        filterType.Add(type);
                    }
                }
            }

            // An entity is listed only if FindComponent finds every filter type on it; the first
            // missing type rejects it.
            foreach (var entity in entitites)
            {
                var isValid = true;
                if (filterType != null)
                {
                    foreach (var fType in filterType)
                    {
                        if (entity.Model.Entity.FindComponent(fType, false) == null)
                        {
                            isValid = false;
                            break;
                        }
                    }
                }

                if (isValid)
                {
                    this.store.AppendValues(modelIcon, entity.Name, entity);
                }
            }
        }

        /// <summary>
        /// Recurses over the folder tree; a folder's own assets are appended before those of its
        /// subfolders, and a null folder adds nothing.
        /// </summary>
        private void LoadAssetFromFolder(AssetFolderVM folderVM, string[] filter)
        {
            Gdk.Pixbuf asset;

            if (folderVM != null)
            {
                // Texture, Sound, Font and the enum's default value go through AddAssetToTreeView;
                // the other cases append to the store directly, so the raw-asset check and the
                // extension filter do not apply to them.
                switch (this.assetType)
                {
                    case AssetType.Model:
                        foreach (var assetVm in folderVM.AssetsVM)
                        {
                            if (assetVm.AssetType == this.assetType)
                            {
                                // Models with no thumbnail use the shared model icon; otherwise
                                // the 100 px thumbnail is scaled by 0.5 to 50 px.
                                if (assetVm.Model.Thumbnail != null)
                                {
                                    asset = PixbufHelper.FromColorArray(assetVm.Model.Thumbnail, 0.5f);
                                }
                                else
                                {
                                    asset = modelIcon;
                                }

                                this.store.AppendValues(asset, assetVm.Name, assetVm);
                            }
                        }

                        break;
                    // Materials come from MaterialsVM rather than AssetsVM, so every material in
                    // the folder is listed without a type check.
                    case AssetType.Material:
                        foreach (var materialVM in folderVM.MaterialsVM)
                        {
                            asset = PixbufHelper.FromColorArray(materialVM.Model.Thumbnail, 0.5f);
                            this.store.AppendValues(asset, materialVM.Name, materialVM);
                        }

                        break;
                    case AssetType.Texture:
                        foreach (var assetVm in folderVM.AssetsVM)
                        {
                            if (assetVm.AssetType == this.assetType)
                            {
                                try
                                {
                                    // If converting the thumbnail throws, the generic icon is used
                                    // for that row instead.
                                    asset = PixbufHelper.FromColorArray(assetVm.Model.Thumbnail, 0.5f);
                                }
                                catch (Exception)
                                {
                                    asset = defaultIcon;
                                }

                                this.AddAssetToTreeView(asset, assetVm.Name, assetVm, filter);
                            }
                        }

                        break;
                    case AssetType.CubeMap:
                        foreach (var assetVm in folderVM.AssetsVM)
                        {
                            if (assetVm.AssetType == this.assetType)
                            {
                                try
                                {
                                    asset = PixbufHelper.FromColorArray(assetVm.Model.Thumbnail, 0.5f);
                                }
                                catch (Exception)
                                {
                                    asset = cubemapIcon;
                                }

                                this.store.AppendValues(asset, assetVm.Name, assetVm);
                            }
                        }

                        break;
                    case AssetType.SpriteSheet:
                        foreach (var assetVm in folderVM.AssetsVM)
                        {
                            if (assetVm.AssetType == this.assetType)
                            {
                                try
                                {
                                    asset = PixbufHelper.FromColorArray(assetVm.Model.Thumbnail, 0.5f);
                                }
                                catch (Exception)
                                {
                                    asset = spriteSheetIcon;
                                }

                                this.store.AppendValues(asset, assetVm.Name, assetVm);
                            }
                        }

                        break;
                    case AssetType.Sound:
                        foreach (var assetVm in folderVM.AssetsVM)
                        {
                            if (assetVm.AssetType == this.assetType)
                            {
                                asset = soundIcon;
                                this.AddAssetToTreeView(asset, assetVm.Name, assetVm, filter);
                            }
                        }

                        break;
                    case AssetType.Font:
                        foreach (var assetVm in folderVM.AssetsVM)
                        {
                            if (assetVm.AssetType == this.assetType)
                            {
                                asset = fontIcon;
                                this.AddAssetToTreeView(asset, assetVm.Name, assetVm, filter);
                            }
                        }

                        break;
                    // Prefabs are read from PrefabsVM and cast to PrefabVM so that their AssetType
                    // can be compared.
                    case AssetType.Prefab:
                        foreach (var prefabVM in folderVM.PrefabsVM)
                        {
                            if (((PrefabVM)prefabVM).AssetType == this.assetType)
                            {
                                asset = prefabIcon;
                                this.store.AppendValues(asset, prefabVM.Name, prefabVM);
                            }
                        }

                        break;
                    // Matches the enum's zero value, listing such assets with the generic icon.
                    case default(AssetType):
                        foreach (var assetVm in folderVM.AssetsVM)
                        {
                            if (assetVm.AssetType == this.assetType)
                            {
                                asset = defaultIcon;
                                this.AddAssetToTreeView(asset, assetVm.Name, assetVm, filter);
                            }
                        }

                        break;
                }

                // Subfolders are loaded with the same filter, so nested assets are included in the
                // list.
                foreach (var folderVm in folderVM.FoldersVM)
                {
                    this.LoadAssetFromFolder(folderVm, filter);
                }
            }
        }

        /// <summary>
        /// Assets marked AsRaw are skipped; otherwise an asset is listed when no filter is given or
        /// its Extension exactly equals one of the entries, and an empty array lists nothing.
        /// </summary>
        private void AddAssetToTreeView(Gdk.Pixbuf icon, string assetName, IFileVM asset, string[] filter)
        {
            if (asset is AssetVM && (asset as AssetVM).AsRaw)
            {
                return;
            }

            if (filter != null)
            {
                if (filter.Contains(asset.Extension))
                {
                    this.store.AppendValues(icon, assetName, asset);
                }
            }
            else
            {
                this.store.AppendValues(icon, assetName, asset);
            }
        }

        /// <summary>
        /// Hides the dialog and then destroys it, so an instance cannot be shown again.
        /// </summary>
        protected void OnFocusOutEvent(object o, EventArgs e)
        {
            this.Hide();
            this.Destroy();
        }

        /// <summary>
        /// Re-runs FilterTree for every row on each edit of the entry.
        /// </summary>
        protected void OnFilterEntryChanged(object sender, EventArgs e)
        {
            this.filter.Refilter();
        }

        /// <summary>
        /// Restores the gray italic placeholder and the unfiltered store only when the entry was
        /// left empty; typed text keeps the filtered view.
        /// </summary>
        protected void OnFilterEntryFocusOutEvent(object o, Gtk.FocusOutEventArgs args)
        {
            if (string.IsNullOrEmpty(this.filterEntry.Text))
            {
                this.treePanel.Model = this.store;
                this.treePanel.ExpandAll();
                this.filterEntry.ModifyText(Gtk.StateType.Normal, gray);
                this.filterEntry.ModifyFont(italicFont);
                this.filterEntry.Text = defaultFilterText;
            }
        }

        /// <summary>
        /// Switches the view to the filter model and clears the placeholder, so typing starts from
        /// an empty entry drawn in the theme text color.
        /// </summary>
        protected void OnFilterEntryFocusInEvent(object o, Gtk.FocusInEventArgs args)
        {
            this.treePanel.Model = this.filter;
            this.treePanel.ExpandAll();
            this.filterEntry.ModifyText(Gtk.StateType.Normal, black);
            this.filterEntry.ModifyFont(normalFont);
            if (this.filterEntry.Text == defaultFilterText)
            {
                this.filterEntry.Text = string.Empty;
            }
        }

        /// <summary>
        /// Same teardown as losing focus: the dialog is hidden and destroyed without raising
        /// CurrentSelected.
        /// </summary>
        protected void OnCloseButtonActivated(object sender, EventArgs e)
        {
            this.Hide();
            this.Destroy();
        }
    }
}
