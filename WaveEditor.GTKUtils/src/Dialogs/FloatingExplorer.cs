/*
 * Shows a borderless modal popup that lists the pickable items of one AssetType and reports the
 * user's pick through CurrentSelected. The constructor builds the widgets and fills a three-column
 * ListStore (icon, name, payload) with either scene entities or the project's asset folder tree.
 * It then starts a timer that fades the window in while sliding it upward. Selection changes keep
 * currentAsset in step with the highlighted row, and a mouse button release hides the window and
 * raises the event with that payload. Typing in the filter entry switches the view to a
 * TreeModelFilter that matches names without regard to case, and losing window focus hides and
 * destroys the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using Gtk;
using Pango;

using WaveEngine.Common.Attributes;
using WaveEngine.Common.Serialization;
using WaveEngine.Common.Shared.Graphics;

using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTKUtils.Helpers;

namespace WaveEditor.GTKUtils.Dialogs
{
    public class FloatingExplorer : Gtk.Window
    {
        /// <summary>
        /// Backing model with columns 0 = icon Pixbuf, 1 = display name, 2 = payload. The payload
        /// is a view model, a ModelType value, or null for the empty row. The column attributes and
        /// every AppendValues call depend on this order.
        /// </summary>
        private Gtk.ListStore store;
        /// <summary>
        /// Filtered view over store. It is attached to the tree only once the filter entry gains
        /// focus, and it stays attached while the entry keeps text. FilterTree decides which rows
        /// are visible.
        /// </summary>
        private Gtk.TreeModelFilter filter;
        /// <summary>
        /// Raised on mouse release with the column 2 payload of the selected row. The payload is
        /// null for the "&lt; Empty &gt;" row or when nothing was ever selected.
        /// </summary>
        public event EventHandler<object> CurrentSelected;

        /// <summary>
        /// Placeholder shown in gray italics while the entry is empty and unfocused. FilterTree
        /// treats it like an empty filter, so it never hides rows.
        /// </summary>
        private const string defaultFilterText = "Filter assets...";

        private AssetType assetType;
        /// <summary>
        /// Payload of the last selected row, kept current by Selection_Changed.
        /// </summary>
        private object currentAsset;

        /// <summary>
        /// Window position used by OnTimer; positionY is decremented on each tick to slide the
        /// window up.
        /// </summary>
        private int positionY;
        private int positionX;

        private const int iconWidth = 50;
        private const int iconHeight = 50;

        /// <summary>
        /// Gray marks the placeholder text; the theme text color is used once the user types.
        /// </summary>
        private static Gdk.Color gray = new Gdk.Color(100, 100, 100);
        private static Gdk.Color black = ThemeHelper.TextColorTheme();

        private static Pango.FontDescription italicFont = new Pango.FontDescription() { Style = Pango.Style.Italic };
        private static Pango.FontDescription normalFont = new Pango.FontDescription() { Style = Pango.Style.Normal };

        /// <summary>
        /// Fallback icons are loaded once for the type from the application's resource folder and
        /// scaled to 50x50 with bilinear filtering. The same Pixbuf instance is reused for every
        /// row that falls back to it.
        /// </summary>
        private static Gdk.Pixbuf modelIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/model3d.png"))).ScaleSimple(50, 50, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf soundIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/sound.png"))).ScaleSimple(50, 50, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf defaultIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/unknown.png"))).ScaleSimple(50, 50, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf cubemapIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/cubeMap.png"))).ScaleSimple(50, 50, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf spriteSheetIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/spriteSheet.png"))).ScaleSimple(50, 50, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf fontIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/font.png"))).ScaleSimple(50, 50, Gdk.InterpType.Bilinear);
        private static Gdk.Pixbuf prefabIcon = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/prefab.png"))).ScaleSimple(50, 50, Gdk.InterpType.Bilinear);

        private Gtk.VBox vbox2;
        private Gtk.Frame frame1;
        private Gtk.Alignment GtkAlignment;
        private Gtk.VBox vbox3;
        private Gtk.Entry filterEntry;
        private Gtk.ScrolledWindow scrolledwindow1;
        private Gtk.TreeView treePanel;
        private Gtk.Label GtkLabel;

        /// <summary>
        /// Remaining fade-in ticks: 20 ticks at +0.05 opacity take the window from 0 to 1.
        /// </summary>
        private int frames = 20;

        public FloatingExplorer(AssetType assetType, string[] filter = null) : base(WindowType.Toplevel)
        {
            this.Modal = true;
            this.assetType = assetType;
            this.Build();

            var textCell = new CellRendererText();
            var pixbufCell = new CellRendererPixbuf();
            var column = new TreeViewColumn();
            column.Title = "IconText";
            
            // Icon and name share one column; the pixbuf renderer reads model column 0 and the
            // text renderer reads column 1.
            column.PackStart(pixbufCell, false);
            column.AddAttribute(pixbufCell, "pixbuf", 0);

            column.PackStart(textCell, false);
            column.AddAttribute(textCell, "text", 1);
            
            this.treePanel.AppendColumn(column);
            this.treePanel.HeadersVisible = false;

            // Creates the store and the column and add them to the TreeView //
            this.store = new ListStore(typeof(Gdk.Pixbuf), typeof(string), typeof(object));
            this.filter = new TreeModelFilter(store, null);
            this.filter.VisibleFunc = FilterTree;

            // The tree starts on the unfiltered store; OnFilterEntryFocusInEvent swaps in the
            // filter model.
            this.treePanel.Model = this.store;
            this.treePanel.ExpandAll();

            this.treePanel.Selection.Changed += this.Selection_Changed;
            this.treePanel.ButtonReleaseEvent += treePanel_ButtonReleaseEvent;

            this.filterEntry.ModifyText(Gtk.StateType.Normal, gray);
            this.filterEntry.ModifyFont(italicFont);
            
            // Rows are loaded before the selection is cleared, so no row starts highlighted and
            // currentAsset stays null until the user picks one.
            LoadValues(filter);
            this.treePanel.GrabFocus();
            this.treePanel.Selection.UnselectAll();

            // Fires about 60 times a second. OnTimer returns false after 20 ticks, which removes
            // the timeout.
            GLib.Timeout.Add(16, new GLib.TimeoutHandler(OnTimer));

            // Build has already shown the window at the pointer (WindowPosition.Mouse), so this
            // reads that position and shifts it 50 px left and 185 px up. For example, a window
            // placed at (400, 500) starts at (350, 315).
            this.GetPosition(out positionX, out positionY);
            this.positionX -= 50;
            this.positionY -= 185 ;

            this.Move(this.positionX, this.positionY);
            // Fully transparent until OnTimer raises it.
            this.Opacity = 0;
        }

        /// <summary>
        /// Reads the payload through treePanel.Model, which is either the store or the filter, so
        /// the path is resolved against the model on screen. Only the first selected row is used,
        /// and an empty selection leaves currentAsset unchanged.
        /// </summary>
        private void Selection_Changed(object sender, EventArgs e)
        {
            var selectedRows = this.treePanel.Selection.GetSelectedRows();
            if (selectedRows.Length > 0)
            {
                TreeIter iter;
                this.treePanel.Model.GetIter(out iter, selectedRows[0]);
                this.currentAsset = this.treePanel.Model.GetValue(iter, 2);
            }
        }
        
        /// <summary>
        /// Any mouse button release in the tree ends the pick. The window hides first, then
        /// subscribers receive whatever currentAsset holds at that moment, including null.
        /// </summary>
        private void treePanel_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            this.Hide();

            if (this.CurrentSelected != null)
            {
                this.CurrentSelected(this, this.currentAsset);
            }
        }

        /// <summary>
        /// Each call adds 0.05 opacity and moves the window to the current positionY before
        /// decrementing it. From a start of y = 315, the 20 calls place it at 315, 314, ... 296.
        /// Returning true keeps the timeout alive, and returning false on the 21st call stops it.
        /// </summary>
        private bool OnTimer()
        {
            if (this.frames <= 0)
            {
                return false;
            }

            this.Opacity += 0.05;
            this.frames--;
            this.Move(this.positionX, this.positionY--);

            return true;
        }

        /// <summary>
        /// Visible-function for the filter model. A row passes when the filter text is empty or the
        /// placeholder, when its name is null or empty, or when its name contains the text in any
        /// case. For example, "rock" keeps "BigRock" and hides "Tree"; the "&lt; Empty &gt;" row is
        /// hidden too unless the text matches it.
        /// </summary>
        bool FilterTree(TreeModel model, TreeIter iter)
        {
            string filterText = this.filterEntry.Text;

            if (string.IsNullOrEmpty(filterText) || filterText == defaultFilterText)
            {
                return true;
            }

            var path = model.GetPath(iter);

            string name = model.GetValue(iter, 1) as string;
            if (!string.IsNullOrEmpty(name))
            {
                if (name.ToLowerInvariant().Contains(filterText.ToLowerInvariant()))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// The "&lt; Empty &gt;" row always comes first with a null payload, so choosing it reports
        /// null. Entities or folder assets follow in traversal order.
        /// </summary>
        private void LoadValues(string[] filter)
        {
            // Dummy option
            this.store.AppendValues(PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/blank.png"), iconWidth, iconHeight), "< Empty >", null);

            // Entity pickers read the filter as component type names. Other asset types pass it to
            // LoadAssetFromFolder, where only some cases apply it as file extensions.
            if (this.assetType == AssetType.Entity)
            {
                var entitites = this.GetEntities();
                this.LoadEntities(entitites, filter);
            }
            else
            {
                AssetFolderVM folder = WaveEditorServices.ProjectService.AssetFolder;
                this.LoadAssetFromFolder(folder, filter);
            }
        }

        /// <summary>
        /// Flattens the current scene's entity tree depth-first, with each parent directly before
        /// its descendants. While CurrentPrefab is set the list stays empty, so only the empty row
        /// is offered.
        /// </summary>
        private List<EntityVM> GetEntities()
        {
            var entities = new List<EntityVM>();
            if (WaveEditorServices.ProjectService.CurrentPrefab == null)
            {
                foreach (var entity in WaveEditorServices.ProjectService.CurrentScene.EntitiesVM)
                {
                    entities.Add(entity);
                    this.AddChildEntities(entity, entities);
                }
            }

            return entities;
        }

        /// <summary>
        /// Recursive pre-order walk; a null ChildrenVM ends that branch.
        /// </summary>
        private void AddChildEntities(EntityVM entity, List<EntityVM> entities)
        {
            if (entity.ChildrenVM != null)
            {
                foreach (var child in entity.ChildrenVM)
                {
                    entities.Add(child);
                    this.AddChildEntities(child, entities);
                }
            }
        }

        /// <summary>
        /// Type names that SearchWaveEngineType cannot resolve are dropped, and an entity is listed
        /// only if it has a component of every resolved type. If none of the names resolve, the
        /// list is empty but not null, so every entity passes, just as when filter is null or
        /// empty. All entity rows use the model icon.
        /// </summary>
        private void LoadEntities(List<EntityVM> entitites, string[] filter)
        {
            List<Type> componentTypesFilter = null;
            if (filter != null)
            {
                if (filter.Length > 0)
                {
                    componentTypesFilter = new List<Type>(filter.Length);
                    for (int i = 0; i < filter.Length; i++)
                    {
                        Type type = SerializationUtils.SearchWaveEngineType(filter[i]);
                        if (type != null)
                        {
                            componentTypesFilter.Add(type);
                        }
                    }
                }
            }

            foreach (var entity in entitites)
            {
                bool isValid = true;
                if (componentTypesFilter != null)
                {
                    foreach (var type in componentTypesFilter)
                    {
                        if (entity.Model.Entity.FindComponent(type, false) == null)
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
        /// Appends the current folder's matching items, then recurses into each subfolder, so rows
        /// come out folder by folder, depth-first. The filter argument is applied only in the
        /// Texture, Sound, Font and Unknown cases, through AddAssetToTreeView; the other cases
        /// append every item of the requested type. A null folder adds nothing.
        /// </summary>
        private void LoadAssetFromFolder(AssetFolderVM folderVM, string[] filter)
        {
            if (folderVM != null)
            {
                Gdk.Pixbuf icon = null;
                switch (this.assetType)
                {
                    case AssetType.Model:
                        // Add primitives
                        if (WaveEditorServices.ProjectService.AssetFolder.Id == folderVM.Id)
                        {
                            var primitives = (ModelType[])Enum.GetValues(typeof(ModelType));
                            for (int i = 0; i < primitives.Length; i++)
                            {
                                // ModelType.Custom is skipped. The row payload is the enum value
                                // itself, not a view model.
                                if (primitives[i] != ModelType.Custom)
                                {
                                    this.store.AppendValues(modelIcon, primitives[i].ToString(), primitives[i]);
                                }
                            }
                        }
                        
                        foreach (var asset in folderVM.AssetsVM)
                        {
                            if (asset.AssetType == this.assetType)
                            {
                                // Models without a thumbnail fall back to the shared model icon;
                                // otherwise the thumbnail bytes are converted to a Pixbuf with a
                                // 0.5 factor.
                                if (asset.Model.Thumbnail != null)
                                {
                                    icon = PixbufHelper.FromColorArray(asset.Model.Thumbnail, 0.5f);
                                }
                                else
                                {
                                    icon = modelIcon;
                                }

                                this.store.AppendValues(icon, asset.Name, asset);
                            }
                        }
                        break;

                    case AssetType.Material:
                        // Materials come from MaterialsVM rather than AssetsVM and are not checked
                        // against assetType. Each thumbnail is converted with no fallback icon.
                        foreach (var material in folderVM.MaterialsVM)
                        {
                            var materialThumbnail = material.Model.Thumbnail;
                            icon = PixbufHelper.FromColorArray(material.Model.Thumbnail, 0.5f);
                            this.store.AppendValues(icon, material.Name, material);
                        }
                        break;

                    case AssetType.Texture:
                        foreach (var asset in folderVM.AssetsVM)
                        {
                            if (asset.AssetType == this.assetType)
                            {
                                // If the thumbnail cannot be converted, the generic unknown icon
                                // is used instead, so the folder keeps loading.
                                try
                                {
                                    icon = PixbufHelper.FromColorArray(asset.Model.Thumbnail, 0.5f);
                                }
                                catch (Exception)
                                {
                                    icon = defaultIcon;
                                }

                                this.AddAssetToTreeView(icon, asset.Name, asset, filter);
                            }
                        }
                        break;

                    case AssetType.CubicTexture:
                        foreach (var asset in folderVM.AssetsVM)
                        {
                            if (asset.AssetType == this.assetType)
                            {
                                // A thumbnail that fails to convert falls back to the cubemap
                                // icon; the sprite sheet case below does the same with its own
                                // icon.
                                try
                                {
                                    icon = PixbufHelper.FromColorArray(asset.Model.Thumbnail, 0.5f);
                                }
                                catch (Exception)
                                {
                                    icon = cubemapIcon;
                                }

                                this.store.AppendValues(icon, asset.Name, asset);
                            }
                        }
                        break;

                    case AssetType.SpriteSheet:
                        foreach (var asset in folderVM.AssetsVM)
                        {
                            if (asset.AssetType == this.assetType)
                            {
                                try
                                {
                                    icon = PixbufHelper.FromColorArray(asset.Model.Thumbnail, 0.5f);
                                }
                                catch (Exception)
                                {
                                    icon = spriteSheetIcon;
                                }

                                this.store.AppendValues(icon, asset.Name, asset);
                            }
                        }
                        break;

                    case AssetType.Sound:
                        foreach (var asset in folderVM.AssetsVM)
                        {
                            if (asset.AssetType == this.assetType)
                            {
                                icon = soundIcon;
                                this.AddAssetToTreeView(icon, asset.Name, asset, filter);
                            }
                        }
                        break;

                    case AssetType.Font:
                        foreach (var asset in folderVM.AssetsVM)
                        {
                            if (asset.AssetType == this.assetType)
                            {
                                icon = fontIcon;
                                this.AddAssetToTreeView(icon, asset.Name, asset, filter);
                            }
                        }
                        break;

                    case AssetType.Prefab:
                        // Prefabs come from PrefabsVM and are appended without the extension
                        // filter.
                        foreach (var prefab in folderVM.PrefabsVM)
                        {
                            if (prefab.AssetType == this.assetType)
                            {
                                icon = prefabIcon;
                                this.store.AppendValues(icon, prefab.Name, prefab);
                            }
                        }
                        break;

                    case AssetType.Unknown:
                        foreach (var asset in folderVM.AssetsVM)
                        {
                            if (asset.AssetType == this.assetType)
                            {
                                icon = defaultIcon;
                                this.AddAssetToTreeView(icon, asset.Name, asset, filter);
                            }
                        }
                        break;
                }

                // Subfolders are visited after the folder's own items, even when the folder itself
                // contributed nothing.
                foreach (var subfolder in folderVM.FoldersVM)
                {
                    this.LoadAssetFromFolder(subfolder, filter);
                }
            }
        }

        /// <summary>
        /// Raw assets (an AssetVM with AsRaw set) are never listed. With a filter, the asset's
        /// Extension must exactly equal one of the entries, using case-sensitive string equality
        /// through LINQ Contains. A null filter lets every asset through, while an empty array lets
        /// none through.
        /// </summary>
        private void AddAssetToTreeView(Gdk.Pixbuf icon, string assetName, IFileVM asset, string[] filter)
        {
            // We don't want to show raw images
            if (asset is AssetVM && (asset as AssetVM).AsRaw)
            {
                return;
            }

            // if filter null all valid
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
        /// Losing window focus ends the popup for good: it is hidden and destroyed, so each pick
        /// needs a new FloatingExplorer.
        /// </summary>
        protected void OnFocusOutEvent(object o, EventArgs e)
        {
            this.Hide();
            base.Destroy();
        }

        /// <summary>
        /// Re-runs FilterTree over every row on each keystroke; the result is visible only while
        /// the filter model is attached.
        /// </summary>
        protected void OnFilterEntryChanged(object sender, EventArgs e)
        {
            this.filter.Refilter();
        }

        /// <summary>
        /// When the entry is left empty, the tree returns to the unfiltered store and the gray
        /// italic placeholder comes back. If text remains, the filtered model stays attached, so
        /// the narrowed list stays visible.
        /// </summary>
        protected void OnFilterEntryFocusOutEvent(object o, FocusOutEventArgs args)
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
        /// Attaches the filter model and switches to the theme text color and normal font. Clearing
        /// the placeholder means typing starts from an empty entry, and all rows show until text
        /// arrives.
        /// </summary>
        protected void OnFilterEntryFocusInEvent(object o, FocusInEventArgs args)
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
        /// Creates an undecorated, non-resizable 250x400 dialog-hinted window at the pointer, with
        /// a frame holding the filter entry above a scrolled tree view. The window is shown and the
        /// handlers are wired only after every widget exists.
        /// </summary>
        protected virtual void Build()
        {
            this.WidthRequest = 250;
            this.HeightRequest = 400;
            this.Name = "WaveEditor.GTKUtils.Dialogs.FloatingExplorer";
            this.Title = Mono.Unix.Catalog.GetString("FloatingExplorer");
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = Gtk.WindowPosition.Mouse;
            this.Resizable = false;
            this.AllowGrow = false;
            this.Decorated = false;

            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;

            this.frame1 = new Gtk.Frame();
            this.frame1.Name = "frame1";
            this.frame1.ShadowType = Gtk.ShadowType.Out;

            this.GtkAlignment = new Gtk.Alignment(0f, 0f, 1f, 1f);
            this.GtkAlignment.Name = "GtkAlignment";

            this.vbox3 = new Gtk.VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            this.vbox3.BorderWidth = 8;

            this.filterEntry = new Gtk.Entry();
            this.filterEntry.CanFocus = true;
            this.filterEntry.Name = "filterEntry";
            // Starts with the placeholder; its gray italic styling is applied by the constructor
            // after Build returns.
            this.filterEntry.Text = Mono.Unix.Catalog.GetString(defaultFilterText);
            this.filterEntry.IsEditable = true;
            this.filterEntry.InvisibleChar = '●';
            this.vbox3.Add(this.filterEntry);
            var filterEntryChild = (Gtk.Box.BoxChild)this.vbox3[this.filterEntry];
            filterEntryChild.Position = 0;
            // The entry keeps its natural height, while the scrolled tree below takes the
            // remaining space.
            filterEntryChild.Expand = false;
            filterEntryChild.Fill = false;

            this.scrolledwindow1 = new Gtk.ScrolledWindow();
            this.scrolledwindow1.CanFocus = true;
            this.scrolledwindow1.Name = "scrolledwindow1";
            this.scrolledwindow1.ShadowType = Gtk.ShadowType.In;

            this.treePanel = new Gtk.TreeView();
            this.treePanel.CanFocus = true;
            this.treePanel.Name = "treePanel";
            this.scrolledwindow1.Add(this.treePanel);
            this.vbox3.Add(this.scrolledwindow1);
            ((Gtk.Box.BoxChild)this.vbox3[this.scrolledwindow1]).Position = 1;

            this.GtkAlignment.Add(this.vbox3);
            this.frame1.Add(this.GtkAlignment);

            this.GtkLabel = new Gtk.Label();
            this.GtkLabel.Name = "GtkLabel";
            this.GtkLabel.UseMarkup = true;
            this.frame1.LabelWidget = this.GtkLabel;

            this.vbox2.Add(this.frame1);
            ((Gtk.Box.BoxChild)this.vbox2[this.frame1]).Position = 0;
            this.Add(this.vbox2);

            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.DefaultWidth = 289;
            this.DefaultHeight = 400;
            this.Show();

            // Window focus-out closes the popup, while the entry's own focus events switch between
            // the placeholder and the filtered view.
            this.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnFocusOutEvent);
            this.filterEntry.Changed += new EventHandler(this.OnFilterEntryChanged);
            this.filterEntry.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnFilterEntryFocusOutEvent);
            this.filterEntry.FocusInEvent += new Gtk.FocusInEventHandler(this.OnFilterEntryFocusInEvent);
        }
    }
}
