/*
 * Shows the open scene, or the open prefab, as a GTK tree of entity rows and keeps that tree in
 * step with the editor's entity selection. Project-service events and messenger notifications
 * rebuild a three-column TreeStore (icon, display name, view model) through RefreshScene. User
 * selection changes become undo commands and SelectEntityMessage broadcasts, and incoming
 * selections are mirrored back into the tree; the refreshing flag and the selectedPathFromCode
 * counter stop the two directions from echoing. Drag-reorders arrive as RowChanged on the store
 * and are forwarded as reorder or re-parent requests.
 */
using Docking;
using Gtk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using WaveEditor.Core;
using WaveEditor.Core.Commands;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEditor.GTKUtils.Helpers;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Entities;
using System.Linq;
using WaveEngine.Framework.Graphics;

namespace WaveEditor.DockPanels
{
	/// <summary>
	/// A Gtk Bin docking panel whose widgets are created in Build and wired up in the constructor.
	/// Every handler that touches widgets from a service event or a message runs its work through
	/// Gtk.Application.Invoke, which moves that work onto the GTK main loop.
	/// </summary>
	[ToolboxItem(true)]
    public class EntitiesHierarchy : Bin, IDockableWidget
    {
        /// <summary>
        /// Its values are the info ids that target_table attaches to each drag target.
        /// </summary>
        private enum TargetType
        {
            String,
            RootWindow
        }

        /// <summary>
        /// Drag targets keyed by name. "STRING" and "text/plain" share the String info id, and the
        /// root-window drop target uses RootWindow.
        /// </summary>
        private static Gtk.TargetEntry[] target_table =
        {
            new TargetEntry("STRING", 0, (uint)TargetType.String),
            new TargetEntry("text/plain", 0, (uint)TargetType.String),
            new TargetEntry("application/x-rootwindow-drop", 0, (uint)TargetType.RootWindow),
        };

        /// <summary>
        /// This is the placeholder shown in the filter entry. FilterTree treats an entry holding
        /// exactly this text as no filter, and the focus handlers put the text back or clear it.
        /// </summary>
        private const string defaultFilterText = "Filter Entities...";
        /// <summary>
        /// The icons are static, so they are loaded once by the static constructor and shared by
        /// every panel instance.
        /// </summary>
        private static Gdk.Pixbuf sceneIcon;
        private static Gdk.Pixbuf entityIcon;
        private static Gdk.Pixbuf cameraIcon;
        private static Gdk.Pixbuf pLightIcon;
        private static Gdk.Pixbuf dLightIcon;
        private static Gdk.Pixbuf sLightIcon;
        private static Gdk.Pixbuf spriteIcon;
        private static Gdk.Pixbuf UIIcon;
        private static Gdk.Pixbuf soundIcon;
        private static Gdk.Pixbuf particleIcon;
        private static Gdk.Pixbuf prefabIcon;

        /// <summary>
        /// This is the placeholder color, applied together with italicFont while the entry shows
        /// defaultFilterText.
        /// </summary>
        private static Gdk.Color gray = new Gdk.Color(100, 100, 100);
        /// <summary>
        /// Despite its name, this holds the theme's text color, which the focus-in handler applies
        /// while the user types a filter.
        /// </summary>
        private static Gdk.Color black = WaveEditor.GTKUtils.Helpers.ThemeHelper.TextColorTheme();
        /// <summary>
        /// This font is used for the placeholder state of the filter entry.
        /// </summary>
        private static Pango.FontDescription italicFont = new Pango.FontDescription
        {
            Style = Pango.Style.Italic
        };

        /// <summary>
        /// This font is used while the filter entry has focus and real text is being typed.
        /// </summary>
        private static Pango.FontDescription normalFont = new Pango.FontDescription
        {
            Style = Pango.Style.Normal
        };

        /// <summary>
        /// Column 0 holds the icon, column 1 the display name and column 2 the view model. Entity
        /// rows hold an EntityVM, the scene root holds null and the prefab root holds the prefab
        /// object.
        /// </summary>
        private Gtk.TreeStore store;
        /// <summary>
        /// The filter wraps store and asks FilterTree for each row's visibility. It is the view's
        /// model only while the filter entry has focus.
        /// </summary>
        private Gtk.TreeModelFilter filter;
        /// <summary>
        /// This is true only while RefreshScene rebuilds the store. It silences reorder_changed and
        /// Selection_Changed for that time.
        /// </summary>
        private bool refreshing;
        /// <summary>
        /// This is true only while a rename writes names into the store, so that reorder_changed
        /// ignores those RowChanged events.
        /// </summary>
        private bool updating;
        /// <summary>
        /// This counts the selection changes that code is about to cause. Selection_Changed
        /// consumes one count per change instead of treating it as a user action.
        /// </summary>
        private int selectedPathFromCode;

        /// <summary>
        /// The create menu behind the plus button. It is rebuilt only when plusMenuDirty is set.
        /// </summary>
        private Gtk.Menu plusMenu;
        /// <summary>
        /// The right-click menu is replaced by a fresh menu on each right-button release.
        /// </summary>
        private Gtk.Menu contextMenu;
        /// <summary>
        /// This is set by ModeChangedEvent and cleared by CreateMenu, so the plus menu matches the
        /// current 2D or 3D mode.
        /// </summary>
        private bool plusMenuDirty;

        /// <summary>
        /// The default enum value stands until a ModeChangedMessage arrives. AddCreationItems
        /// builds the 3D items only for mode3D.
        /// </summary>
        private WaveEditor.Core.Messages.ModeChangedMessage.Modes currentMode;
        /// <summary>
        /// Selection_Changed stores every selected path here, root rows included, but it adds only
        /// entity rows to currentEntities.
        /// </summary>
        private List<Gtk.TreePath> selectedTreePaths;
        /// <summary>
        /// The selected entities that the Delete, Refresh, double-click and Add Child actions
        /// operate on.
        /// </summary>
        private List<WaveEditor.Core.ViewModels.EntityVM> currentEntities;

        /// <summary>
        /// This is set by the first left click on a single selected entity. DoubleClickTimer clears
        /// it 500 ms later.
        /// </summary>
        private bool firstClick;
        /// <summary>
        /// The entity of the first click. A second click counts only when it hits the same
        /// EntityPath.
        /// </summary>
        private EntityVM firstClickEntity;

        private Gtk.VBox vbox4;
        private Gtk.HBox hbox1;
        private Gtk.Button MenuButton;
        private Gtk.Entry filterEntry;
        private Gtk.ScrolledWindow scrolledwindow1;
        private Gtk.TreeView TreeEntities;
        private Gtk.Label NumEntities;

        /// <summary>
        /// This is the depth of the scene or prefab root row. FilterTree and Selection_Changed
        /// treat only deeper paths as entity rows.
        /// </summary>
        public int MinDepth
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The constructor sets this to the panel caption. The remaining docking properties are
        /// plain storage for the docking framework.
        /// </summary>
        public string Title
        {
            get;
            set;
        }

        public DockingLocation DockableLocation
        {
            get;
            set;
        }

        public DockingLocation DefaultDockingLocation
        {
            get;
            set;
        }

        public DockingCapability DockingCapability
        {
            get;
            set;
        }

        public DockPanel DockPanel
        {
            get;
            set;
        }

        public DockingLocation DockingLocation
        {
            get;
            set;
        }

        public DockingState DockingState
        {
            get;
            set;
        }

        public string Parameter
        {
            get;
            set;
        }

        /// <summary>
        /// Each icon path is the application base directory combined with the path that
        /// FileUtils.GetResourcePath returns for the icon name, and each icon is loaded once per
        /// process.
        /// </summary>
        static EntitiesHierarchy()
        {
            sceneIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/scene.png")));
            entityIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/entity.png")));
            cameraIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/camera.png")));
            pLightIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("/Icons/pLight.png")));
            dLightIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/dLight.png")));
            sLightIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/sLight.png")));
            spriteIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/sprite.png")));
            particleIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/particles.png")));
            UIIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/UI.png")));
            soundIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/sound.png")));
            prefabIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/prefab.png")));
        }

        /// <summary>
        /// Build has to run first because every later step uses the widgets it creates.
        /// SetThemeIcons then replaces the plus image that Build loaded from a fixed path.
        /// </summary>
        public EntitiesHierarchy()
        {
            this.Build();

            this.SetThemeIcons();

            this.Title = "Entities Hierarchy";

            // A single column packs the icon renderer and the text renderer side by side. They are
            // bound to store columns 0 and 1.
            var cell = new CellRendererText();
            var iconCell = new Gtk.CellRendererPixbuf();

            var iconTextCell = new Gtk.TreeViewColumn();
            iconTextCell.Title = "IconText";

            iconTextCell.PackStart(iconCell, false);
            iconTextCell.AddAttribute(iconCell, "pixbuf", 0);

            iconTextCell.PackStart(cell, false);
            iconTextCell.AddAttribute(cell, "text", 1);

            this.TreeEntities.AppendColumn(iconTextCell);

            // The column types must match the order used by every AppendValues call (icon, name,
            // view model) and the GetValue indexes 1 and 2.
            this.store = new TreeStore(typeof(Gdk.Pixbuf), typeof(string), typeof(EntityVM));

            // With Reorderable set, a drag in the view rewrites rows in the store. The RowChanged
            // handler turns that into a model reorder or a re-parent.
            this.TreeEntities.Reorderable = true;
            this.store.RowChanged += reorder_changed;

            // A null root path makes the filter show the whole store, limited only by FilterTree.
            this.filter = new Gtk.TreeModelFilter(this.store, null);
            this.filter.VisibleFunc = new Gtk.TreeModelFilterVisibleFunc(this.FilterTree);
            // The view starts on the unfiltered store. The filter model is switched in only while
            // the filter entry has focus.
            this.TreeEntities.Model = store;
            // Multiple selection lets Delete and Refresh act on several entities at once. It is
            // also why selection is tracked as lists.
            this.TreeEntities.Selection.Mode = SelectionMode.Multiple;
            // The store is still empty here. RefreshScene later expands only the root row.
            this.TreeEntities.ExpandAll();
            this.TreeEntities.Selection.Changed += Selection_Changed;
            this.TreeEntities.ButtonReleaseEvent += TreeEntities_ButtonReleaseEvent;

            // Both lists must exist before any selection or message handler can run.
            this.currentEntities = new List<EntityVM>();
            this.selectedTreePaths = new List<TreePath>();

            // The entry starts in the placeholder style, matching the placeholder text that Build
            // put into it.
            this.filterEntry.ModifyText(StateType.Normal, gray);
            this.filterEntry.ModifyFont(italicFont);

            // Removing before adding keeps a second panel instance from leaving duplicate handlers
            // on the shared service events.
            WaveEditor.Core.WaveEditorServices.ProjectService.OnProjectLoaded -= OnProjectLoaded;
            WaveEditor.Core.WaveEditorServices.ProjectService.OnProjectLoaded += OnProjectLoaded;
            WaveEditor.Core.WaveEditorServices.ProjectService.OnSceneChanged -= OnSceneChanged;
            WaveEditor.Core.WaveEditorServices.ProjectService.OnSceneChanged += OnSceneChanged;
            WaveEditor.Core.WaveEditorServices.ProjectService.OnProjectClosed -= OnProjectClosed;
            WaveEditor.Core.WaveEditorServices.ProjectService.OnProjectClosed += OnProjectClosed;
            // The first plus menu is built for the default mode. A later ModeChangedMessage marks
            // it for rebuild.
            this.CreateMenu();
            this.plusMenuDirty = false;

            // Every message type registered here is unregistered again in OnDestroyed.
            RegisterMessages();
        }

        /// <summary>
        /// This is public so that the plus icon can be resolved again through
        /// FileUtils.GetResourcePath. It replaces the DarkTheme path that Build used.
        /// </summary>
        public void SetThemeIcons()
        {
            this.MenuButton.Image = new Gtk.Image(new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Icons/plus.png"))));
        }

        /// <summary>
        /// Each of the seven message types is registered with this panel as recipient and a handler
        /// that forwards to a method below. The same seven are unregistered in OnDestroyed.
        /// </summary>
        private void RegisterMessages()
        {
            WaveEditor.Core.WaveEditorServices.MessengerService.Register<WaveEditor.Core.Messages.SelectEntityMessage>(
                this, (p) => { this.SelectEntityEvent(p); },
                true);
            WaveEditor.Core.WaveEditorServices.MessengerService.Register<WaveEditor.Core.Messages.RenameEntityMessage>(
                this, (p) => { this.EntityNameChangedEvent(p); },
                true);
            WaveEditor.Core.WaveEditorServices.MessengerService.Register<WaveEditor.Core.Messages.RemoveEntityMessage>(
                this, (p) => { RemoveEntityEvent(p); },
                true);
            WaveEditor.Core.WaveEditorServices.MessengerService.Register<WaveEditor.Core.Messages.AddedEntityMessage>(
                this, (p) => { AddedEntityEvent(p); },
                true);
            WaveEditor.Core.WaveEditorServices.MessengerService.Register<WaveEditor.Core.Messages.ModeChangedMessage>(
                this, (p) => { this.ModeChangedEvent(p); },
                true);
            WaveEditor.Core.WaveEditorServices.MessengerService.Register<WaveEditor.Core.Messages.RenameSceneMessage>(
                this, (p) => { this.RenameSceneMessage(p); },
                true);
            WaveEditor.Core.WaveEditorServices.MessengerService.Register<WaveEditor.Core.Messages.RefreshEntityMessage>(
                this, (p) => { this.RefreshEntityMessage(p); },
                true);
        }

        /// <summary>
        /// Mirrors a selection received from the messenger into the tree. The handler first
        /// unselects the old paths, then finds each entity path in the store and selects, expands
        /// and scrolls to every match.
        /// </summary>
        private void SelectEntityEvent(SelectEntityMessage message)
        {
            Gtk.Application.Invoke(delegate
            {
                // This holds off the Selection_Changed calls that the UnselectPath loop below
                // triggers, one per previously selected path. Any earlier value of the counter,
                // negative included, is replaced.
                this.selectedPathFromCode = this.selectedTreePaths.Count;

                foreach (var item in this.selectedTreePaths)
                {
                    this.TreeEntities.Selection.UnselectPath(item);
                }

                this.selectedTreePaths.Clear();
                this.currentEntities.Clear();

                // An empty path list only clears the selection. The suppression counter set above
                // stays as it was.
                if (message.EntityPaths.Count == 0)
                {
                    return;
                }

                // These hold only the matches from this message, so that the counter and the
                // select loop below work on exactly these paths.
                var tempSelectedTreePaths = new List<TreePath>();
                // Each entity path is searched only under the first root row's children. Paths
                // that are not found are silently dropped, so the selection can come out shorter
                // than the message.
                foreach (var entityPath in message.EntityPaths)
                {
                    TreePath result = null;
                    var rootIter = TreeIter.Zero;
                    this.store.GetIterFirst(out rootIter);

                    if (this.store.IterHasChild(rootIter))
                    {
                        var iter = TreeIter.Zero;
                        this.store.IterChildren(out iter, rootIter);

                        do
                        {
                            result = this.RecursiveSearch(iter, entityPath);
                            if (result != null)
                            {
                                tempSelectedTreePaths.Add(result);
                                this.selectedTreePaths.Add(result);
                                // The found path is turned back into an iter to read the EntityVM
                                // in column 2, so currentEntities gets the same entries as the
                                // selection.
                                if (this.store.GetIter(out TreeIter selectedIter, result))
                                {
                                    this.currentEntities.Add(store.GetValue(selectedIter, 2) as EntityVM);
                                }

                                // The search stops at the first top-level subtree that contains
                                // the path, so each entity path adds at most one row.
                                break;
                            }
                        }
                        while (this.store.IterNext(ref iter));
                    }
                }

                // The counter is reset to the number of paths about to be selected, so each
                // SelectPath call below is swallowed by Selection_Changed. Example: two matches
                // give 2, and two SelectPath calls bring it back to 0.
                this.selectedPathFromCode = tempSelectedTreePaths.Count;

                foreach (var item in tempSelectedTreePaths)
                {
                    this.TreeEntities.ExpandToPath(item);
                    this.TreeEntities.Selection.SelectPath(item);
                    // The arguments true, 0 and 0 align the row to the top-left of the view. With
                    // several matches, the last one processed is the one left in view.
                    this.TreeEntities.ScrollToCell(item, TreeEntities.Columns[0], true, 0, 0);
                }
            });
        }

        /// <summary>
        /// This is a depth-first search that returns the first row whose EntityVM has exactly this
        /// EntityPath, or null. Rows with no EntityVM, such as the scene root, never match but are
        /// still descended into.
        /// </summary>
        public TreePath RecursiveSearch(Gtk.TreeIter iter, string entityPath)
        {
            TreePath result = null;
            var vm = this.store.GetValue(iter, 2) as EntityVM;
            if (vm != null)
            {
                if (vm.EntityPath == entityPath)
                {
                    result = this.store.GetPath(iter);
                }
            }

            if (result == null)
            {
                if (this.store.IterHasChild(iter))
                {
                    Gtk.TreeIter childIter;
                    this.store.IterChildren(out childIter, iter);

                    // A null result moves on to the next sibling, and the first hit ends the loop
                    // and is returned up the recursion.
                    do
                    {
                        result = this.RecursiveSearch(childIter, entityPath);
                    }
                    while (result == null && this.store.IterNext(ref childIter));
                }
            }

            return result;
        }

        /// <summary>
        /// Renames the matching row in place instead of rebuilding the tree. The lookup is the same
        /// top-level-children search that SelectEntityEvent uses.
        /// </summary>
        private void EntityNameChangedEvent(RenameEntityMessage message)
        {
            Gtk.Application.Invoke(delegate
            {
                // updating keeps the rename's SetValue from being taken as a drag-reorder. The
                // rename is applied only while something is selected.
                updating = true;

                if (message != null && message.Entity != null && selectedTreePaths != null && selectedTreePaths.Count > 0)
                {
                    var entityPath = message.Entity.EntityPath;

                    TreePath result = null;
                    var rootIter = TreeIter.Zero;
                    this.store.GetIterFirst(out rootIter);
                    if (this.store.IterHasChild(rootIter))
                    {
                        var iter = TreeIter.Zero;
                        this.store.IterChildren(out iter, rootIter);
                        do
                        {
                            result = this.RecursiveSearch(iter, entityPath);
                            if (result != null && this.store.GetIter(out TreeIter selectedIter, result))
                            {
                                // The suffix follows the top-level CreateTree rule. Example:
                                // NewName "Box" on a prefab instance is shown as "Box (Prefab)".
                                string name = message.Entity.IsPrefabInstance ? string.Format("{0} (Prefab)", message.NewName) : message.NewName;
                                store.SetValue(selectedIter, 1, name);
                                break;
                            }
                        }
                        while (this.store.IterNext(ref iter));
                    }
                }

                // The flag is reset after the search whether or not a row was found, so later
                // drags are handled again.
                updating = false;
            });
        }

        /// <summary>
        /// The message contents are not read. Any removal rebuilds the whole tree from the current
        /// scene or prefab.
        /// </summary>
        private void RemoveEntityEvent(WaveEditor.Core.Messages.RemoveEntityMessage message)
        {
            Gtk.Application.Invoke(delegate
            {
                RefreshScene();
            });
        }

        /// <summary>
        /// An added entity also triggers a full rebuild, so its row appears with the same icon and
        /// suffix rules as all other rows.
        /// </summary>
        private void AddedEntityEvent(WaveEditor.Core.Messages.AddedEntityMessage message)
        {
            Gtk.Application.Invoke(delegate
            {
                RefreshScene();
            });
        }

        /// <summary>
        /// The refresh request is handled as a full rebuild of the tree.
        /// </summary>
        private void RefreshEntityMessage(WaveEditor.Core.Messages.RefreshEntityMessage message)
        {
            Gtk.Application.Invoke(delegate
            {
                RefreshScene();
            });
        }

        /// <summary>
        /// RefreshScene sets the button's Sensitive again from the prefab state, so the button ends
        /// up enabled only when no prefab is open.
        /// </summary>
        private void OnProjectLoaded(object sender, EventArgs e)
        {
            Gtk.Application.Invoke(delegate
            {
                this.MenuButton.Sensitive = true;

                RefreshScene();
            });
        }

        /// <summary>
        /// A scene change follows the same path as a project load: the button is enabled, then the
        /// tree is rebuilt and the button state is recomputed.
        /// </summary>
        private void OnSceneChanged(object sender, EventArgs e)
        {
            Gtk.Application.Invoke(delegate
            {
                this.MenuButton.Sensitive = true;

                RefreshScene();
            });
        }

        /// <summary>
        /// The store is cleared directly instead of through RefreshScene, and the count label is
        /// reset by hand because no CreateTree call updates it.
        /// </summary>
        private void OnProjectClosed(object sender, EventArgs e)
        {
            Gtk.Application.Invoke(delegate
            {
                this.MenuButton.Sensitive = false;

                store.Clear();
                NumEntities.Text = "0 Entities";
            });
        }

        /// <summary>
        /// This rebuilds the whole store from the current prefab or scene. The refreshing flag
        /// keeps RowChanged and Selection_Changed quiet during the rebuild. A prefab takes priority
        /// over the scene, and the create button is disabled while a prefab is open.
        /// </summary>
        private void RefreshScene()
        {
            this.refreshing = true;

            // Only the rows are cleared here. selectedTreePaths and currentEntities keep their
            // previous contents.
            this.store.Clear();

            var scene = WaveEditor.Core.WaveEditorServices.ProjectService.CurrentScene;
            if (scene != null)
            {
                scene.DisableDefaultCamera();
            }

            var currentPrefab = WaveEditor.Core.WaveEditorServices.ProjectService.CurrentPrefab;
            List<EntityVM> rootEntities = null;
            // Creation from the plus button is allowed only when editing a scene, not a prefab.
            this.MenuButton.Sensitive = currentPrefab == null;

            if (currentPrefab != null)
            {
                // Example: a prefab whose NameWithoutExtension is "Door" gets a root row titled
                // "Prefab [Door]".
                var prefabName = string.Format("Prefab [{0}]", currentPrefab.NameWithoutExtension);
                EntityVM prefabRoot = currentPrefab.EntityVM;

                // A prefab tree has two fixed top levels: the prefab file row, which holds the
                // prefab VM rather than an EntityVM, and then its root entity. RenameSceneMessage
                // relies on this layout.
                var rootNode = this.store.AppendValues(prefabIcon, prefabName, currentPrefab);
                // The prefab's root entity always gets the generic entity icon and its plain name.
                // SelectIcon and the prefab suffix are not applied to it.
                var entityNode = this.store.AppendValues(rootNode, entityIcon, prefabRoot.Name, prefabRoot);

                // The prefab branch calls the single-entity overload, which does not update the
                // entity count label.
                CreateTree(currentPrefab.EntityVM, entityNode);
            }
            else if (scene != null)
            {
                rootEntities = scene.EntitiesVM;
                if (rootEntities != null)
                {
                    // The scene root stores null in column 2. RecursiveSearch, Selection_Changed
                    // and reorder_changed rely on this to tell it apart from entity rows.
                    var rootNode = this.store.AppendValues(sceneIcon, scene.NameWithoutExtension, null);
                    CreateTree(rootEntities, rootNode);
                }
            }

            // Only the root row is expanded, without its children. The path "0" assumes at least
            // one row exists.
            this.TreeEntities.ExpandRow(new TreePath("0"), false);

            this.refreshing = false;
        }

        /// <summary>
        /// The top-level overload builds the rows and refreshes the count label. Top-level entries
        /// get the "(Prefab)" suffix from IsPrefabInstance, while children get it from the model
        /// type.
        /// </summary>
        private void CreateTree(List<EntityVM> collection, Gtk.TreeIter rootIter)
        {
            foreach (EntityVM entity in collection)
            {
                var icon = SelectIcon(entity);
                string name = entity.IsPrefabInstance ? string.Format("{0} (Prefab)", entity.Name) : entity.Name;
                // AppendValues returns the new row's iter, and it becomes the parent for that
                // entity's children.
                var iter = this.store.AppendValues(rootIter, icon, name, entity);

                CreateTree(entity, iter);
            }

            // The count includes every descendant, disposed ones as well, even though the child
            // overload skips disposed entities. Example: two roots, one of them with three
            // children, give "5 Entities".
            var count = CountEntities(collection);
            NumEntities.Text = string.Format("{0} Entities", count);
        }

        /// <summary>
        /// Each entity counts once plus all of its descendants through ChildrenVM, and an empty
        /// list gives 0.
        /// </summary>
        private static int CountEntities(List<EntityVM> collection)
        {
            int cnt = 0;

            foreach (EntityVM entity in collection)
            {
                cnt += CountEntities(entity.ChildrenVM) + 1;
            }

            return cnt;
        }

        /// <summary>
        /// Adds the children of one entity under rootIter, depth first. Each child's own subtree is
        /// appended before its next sibling.
        /// </summary>
        private void CreateTree(WaveEditor.Core.ViewModels.EntityVM entity, Gtk.TreeIter rootIter)
        {
            foreach (var child in entity.ChildrenVM)
            {
                // Disposed children get no row, and neither does their subtree.
                if (!child.IsDisposed)
                {
                    var icon = SelectIcon(child);
                    string name = child.Name;
                    // Example: a child whose Model is a PrefabInstanceModel named "Lamp" is shown
                    // as "Lamp (Prefab)".
                    if (child.Model is PrefabInstanceModel)
                    {
                        name = string.Format("{0} (Prefab)", child.Name);
                    }

                    var iter = this.store.AppendValues(rootIter, icon, name, child);

                    CreateTree(child, iter);
                }
            }
        }

        /// <summary>
        /// The TreeModelFilter calls this for each row and shows the row when it returns true.
        /// Example: with filter "cam", a depth-2 row named "Main Camera" matches because "main
        /// camera" contains "cam".
        /// </summary>
        private bool FilterTree(Gtk.TreeModel model, Gtk.TreeIter iter)
        {
            var filterText = filterEntry.Text;
            if (filterText == defaultFilterText)
            {
                return true;
            }

            // Rows at depth 1 or less (the scene or prefab root) always stay visible, so matches
            // still have a parent row to show under.
            if (model.GetPath(iter).Depth > this.MinDepth)
            {
                string itemName = model.GetValue(iter, 1) as string;
                if (!string.IsNullOrEmpty(itemName))
                {
                    if (itemName.ToLowerInvariant().Contains(filterText.ToLowerInvariant()))
                    {
                        return true;
                    }

                    // A row that does not match stays visible when any descendant matches, which
                    // keeps the path to each match visible.
                    return model.IterHasChild(iter) && this.FilterChild(model, iter, filterText);
                }

                // Rows with a null or empty name are always kept visible.
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// This returns true when any descendant name contains the text, compared
        /// case-insensitively. The caller makes sure the row has children.
        /// </summary>
        private bool FilterChild(Gtk.TreeModel model, Gtk.TreeIter iter, string text)
        {
            // The text is compared against each child's name first and then against that child's
            // subtree. The first match anywhere stops the search.
            bool result = false;

            var childIter = TreeIter.Zero;
            model.IterChildren(out childIter, iter);

            do
            {
                if ((model.GetValue(childIter, 1) as string).ToLowerInvariant().Contains(text.ToLowerInvariant()))
                {
                    result = true;
                    break;
                }

                if (model.IterHasChild(childIter) && this.FilterChild(model, childIter, text))
                {
                    result = true;
                    break;
                }
            }
            while (model.IterNext(ref childIter));

            return result;
        }

        /// <summary>
        /// The menu is rebuilt only when the mode has changed since the last build. Otherwise the
        /// same menu object is popped up again.
        /// </summary>
        private void OnMenuButtonClicked(object sender, EventArgs e)
        {
            if (this.plusMenuDirty)
            {
                this.CreateMenu();
            }

            this.plusMenu.Popup();
        }

        /// <summary>
        /// The plus menu is rebuilt from scratch for the current mode. A null parent means that
        /// each item creates a top-level entity.
        /// </summary>
        private void CreateMenu()
        {
            this.plusMenu = new Gtk.Menu();

            this.AddCreationItems(ref this.plusMenu, null);

            this.plusMenu.ShowAll();
            this.plusMenuDirty = false;
        }

        /// <summary>
        /// Left clicks drive the double-click zoom on a single selected entity, and right clicks
        /// build the context menu. The handler returns before either when no project is open.
        /// </summary>
        private void TreeEntities_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            if (WaveEditorServices.ProjectService.CurrentProject == null)
            {
                return;
            }

            // The double-click zoom works only when exactly one entity is selected. The second
            // click has to land on the same entity path within the 500 ms timer window.
            if (args.Event.Button == 1 && this.currentEntities.Count > 0 && this.currentEntities.Count == 1)
            {
                EntityVM entity = this.currentEntities[0];

                if (entity.IsDisposed)
                {
                    return;
                }

                if (!firstClick)
                {
                    this.firstClick = true;
                    this.firstClickEntity = entity;
                    // DoubleClickTimer returns false, so the timeout fires once and then clears
                    // firstClick.
                    GLib.Timeout.Add(500, new GLib.TimeoutHandler(this.DoubleClickTimer));
                }
                else
                {
                    if (this.firstClickEntity.EntityPath == entity.EntityPath)
                    {
                        // The zoom is sent only for entities that have a Transform3D, searched
                        // with the argument true. In other cases the second click does nothing.
                        var transform = entity.Model.Entity.FindComponent<WaveEngine.Framework.Graphics.Transform3D>(true);
                        if (transform != null)
                        {
                            WaveEditor.Core.WaveEditorServices.MessengerService.Send(new ZoomEntityMessage(transform.Position));
                        }
                    }
                }
            }

            // A new menu is built on every right-button release, so its items always reflect the
            // current selection and the prefab state.
            if (args.Event.Button == 3)
            {
                this.contextMenu = new Gtk.Menu();

                var pasteItem = new Gtk.MenuItem("Paste");
                pasteItem.Activated += (s, e) =>
                {
                    EntityVM vm = null;
                    if (this.selectedTreePaths.Count > 0)
                    {
                        // The path is read against the model that the view currently shows. When
                        // it is the scene root row, the cast to EntityVM gives null and the paste
                        // message carries null.
                        this.TreeEntities.Model.GetIter(out var selectedIter, this.selectedTreePaths[0]);
                        vm = this.TreeEntities.Model.GetValue(selectedIter, 2) as EntityVM;
                    }

                    WaveEditor.Core.WaveEditorServices.MessengerService.Send(new PasteEntityToClipboardMessage(vm));
                };

                // The entity actions are added only when at least one entity row is selected.
                if (this.currentEntities != null && this.currentEntities.Count > 0)
                {
                    var copyItem = new Gtk.MenuItem("Copy");
                    copyItem.Activated += (s, e) =>
                    {
                        WaveEditor.Core.WaveEditorServices.MessengerService.Send(new CopyEntityToClipboardMessage());
                    };

                    var duplicateItem = new Gtk.MenuItem("Duplicate");
                    duplicateItem.Activated += (s, e) =>
                    {
                        WaveEditor.Core.WaveEditorServices.MessengerService.Send(new DuplicateSelectedEntityMessage());
                    };

                    var createPrefabItem = new Gtk.MenuItem("Create Prefab");
                    createPrefabItem.Activated += (s, e) =>
                    {
                        // The first selected path is assumed to exist here. This is reached only
                        // when currentEntities is not empty, and the two lists are filled
                        // together.
                        TreeEntities.Model.GetIter(out var selectedIter, this.selectedTreePaths[0]);
                        var vm = TreeEntities.Model.GetValue(selectedIter, 2) as EntityVM;
                        if (vm != null)
                        {
                            WaveEditor.Core.WaveEditorServices.MessengerService.Send(new CreatePrefabMessage(vm));
                        }
                    };

                    var convertEntityItem = new Gtk.MenuItem("Convert To Entity");
                    convertEntityItem.Activated += (s, e) =>
                    {
                        this.TreeEntities.Model.GetIter(out var selectedIter, this.selectedTreePaths[0]);
                        var vm = this.TreeEntities.Model.GetValue(selectedIter, 2) as EntityVM;
                        vm?.ConvertToEntityModel(true);
                    };

                    var copyItemPath = new Gtk.MenuItem("Copy EntityPath");
                    copyItemPath.Activated += (s, e) =>
                    {
                        TreeEntities.Model.GetIter(out var selectedIter, this.selectedTreePaths[0]);
                        var vm = TreeEntities.Model.GetValue(selectedIter, 2) as EntityVM;
                        if (vm!= null)
                        {
                            // The entity's path text is placed on the system clipboard.
                            this.GetClipboard(Gdk.Selection.Clipboard).Text = vm.EntityPath;
                        }
                        else
                        {
                            WaveEditor.Core.WaveEditorServices.LogService.WriteInfo(this.GetType().Name, "There isn't a selected folder");
                        }
                    };

                    var deleteItem = new Gtk.MenuItem("Delete");
                    deleteItem.Activated += (s, e) =>
                    {
                        var removedEntities = new List<RemoveEntityCommand.RemoveInfo>();
                        var removedPaths = new List<string>();

                        // Every selected entity is deleted, not only the first one, and all of
                        // them go into one message and one undo command.
                        foreach (EntityVM entityItem in this.currentEntities)
                        {
                            string entityPath = entityItem.EntityPath;

                            // Each deleted entity is serialized before the remove message is sent,
                            // so the undo command can rebuild it from JSON.
                            var removed = new RemoveEntityCommand.RemoveInfo()
                            {
                                EntityPath = entityPath,
                                JsonEntity = WaveEditorServices.SerializationService.SerializeEntity(entityItem.Model)
                            };

                            removedEntities.Add(removed);
                            removedPaths.Add(entityPath);
                        }

                        WaveEditor.Core.WaveEditorServices.MessengerService.Send(new RemoveEntityMessage(removedPaths));
                        // The undo command is pushed after the remove message has been sent, with
                        // the serialized entities gathered above.
                        WaveEditor.Core.WaveEditorServices.UndoRedoService.Push(new RemoveEntityCommand(removedEntities));

                        // The tree is rebuilt straight away, even though RemoveEntityMessage also
                        // triggers a deferred RefreshScene through RemoveEntityEvent.
                        this.RefreshScene();
                    };

                    var refreshItem = new Gtk.MenuItem("Refresh");
                    refreshItem.Activated += (s, e) =>
                    {
                        // Each selected entity refreshes its own model and view first. After that
                        // the tree is rebuilt once.
                        foreach (EntityVM entityItem in this.currentEntities)
                        {
                            entityItem.RefreshModelAndView();
                        }
                        this.RefreshScene();
                    };

                    var addChildItem = new Gtk.MenuItem("Add Child");
                    var addChildSubMenu = new Gtk.Menu();
                    // The Add Child submenu uses the first selected entity as parent and the
                    // current 2D or 3D mode.
                    this.AddCreationItems(ref addChildSubMenu, this.currentEntities[0]);
                    addChildItem.Submenu = addChildSubMenu;

                    this.contextMenu.Add(copyItem);
                    this.contextMenu.Add(pasteItem);
                    this.contextMenu.Add(duplicateItem);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(createPrefabItem);
                    this.contextMenu.Add(convertEntityItem);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(copyItemPath);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(refreshItem);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(deleteItem);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(addChildItem);

                    // Inside prefab editing every entity item is disabled. Paste stays enabled
                    // only when nothing is selected, because then this loop does not run.
                    foreach (object menuItemObject in this.contextMenu.AllChildren)
                    {
                        (menuItemObject as Gtk.MenuItem).Sensitive = WaveEditorServices.ProjectService.CurrentPrefab == null;
                    }
                }
                else
                {
                    // With no entity selected, the menu holds only Paste, and Paste stays enabled
                    // even inside a prefab.
                    this.contextMenu.Add(pasteItem);
                }

                this.contextMenu.ShowAll();
                this.contextMenu.Popup();
            }
        }

        /// <summary>
        /// A null parent creates top-level entities. The context menu's "Add Child" passes the
        /// first selected entity.
        /// </summary>
        private void AddCreationItems(ref Gtk.Menu menu, EntityVM parent)
        {
            switch (this.currentMode)
            {
                case Core.Messages.ModeChangedMessage.Modes.mode3D:
                    this.Add3DMenu(ref menu, parent);
                    break;
                case Core.Messages.ModeChangedMessage.Modes.mode2D:
                // The default case sends every mode other than mode3D to the 2D builder.
                default:
                    this.Add2DMenu(ref menu, parent);
                    break;
            }
        }

        /// <summary>
        /// Adds the 3D creation items to menu. Each item's ButtonPressEvent sends a creation
        /// message that carries the parent captured by its lambda, so null creates top-level
        /// entities. Items act on a mouse press, unlike the context menu's Activated handlers.
        /// </summary>
        private void Add3DMenu(ref Menu menu, EntityVM parent)
        {
            var cameras = new Gtk.MenuItem("Cameras 3D");
            var cameraSubMenu = new Gtk.Menu();

            var fixedCamera = new Gtk.MenuItem("Fixed Camera");
            fixedCamera.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera3D, parent)); };

            cameraSubMenu.Add(fixedCamera);

            var viewCamera = new Gtk.MenuItem("View Camera");
            viewCamera.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateCameraMessage(CreateCameraMessage.CameraType.ViewCamera3D, parent)); };

            cameraSubMenu.Add(viewCamera);

            var freeCamera = new Gtk.MenuItem("Free Camera");
            freeCamera.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateCameraMessage(CreateCameraMessage.CameraType.FreeCamera3D, parent)); };

            cameraSubMenu.Add(freeCamera);

            cameras.Submenu = cameraSubMenu;

            var lights = new Gtk.MenuItem("Lights 3D");
            var lightSubMenu = new Gtk.Menu();

            var pointLight = new Gtk.MenuItem("Point Light");
            pointLight.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLightMessage(CreateLightMessage.LightType.Point, parent)); };

            lightSubMenu.Add(pointLight);

            var directionalLight = new Gtk.MenuItem("Directional Light");
            directionalLight.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLightMessage(CreateLightMessage.LightType.Directional, parent)); };

            lightSubMenu.Add(directionalLight);

            var spotLight = new Gtk.MenuItem("Spot Light");
            spotLight.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLightMessage(CreateLightMessage.LightType.Spot, parent)); };

            lightSubMenu.Add(spotLight);

            lights.Submenu = lightSubMenu;

            var primitives = new Gtk.MenuItem("Primitives 3D");
            var primitiveSubMenu = new Gtk.Menu();

            var capsule = new Gtk.MenuItem("Capsule");
            capsule.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Capsule, parent)); };

            primitiveSubMenu.Add(capsule);

            var cone = new Gtk.MenuItem("Cone");
            cone.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cone, parent)); };

            primitiveSubMenu.Add(cone);

            var cube = new Gtk.MenuItem("Cube");
            cube.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube, parent)); };

            primitiveSubMenu.Add(cube);

            var cylinder = new Gtk.MenuItem("Cylinder");
            cylinder.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cylinder, parent)); };

            primitiveSubMenu.Add(cylinder);

            var plane = new Gtk.MenuItem("Plane");
            plane.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Plane, parent)); };

            primitiveSubMenu.Add(plane);

            var pyramid = new Gtk.MenuItem("Pyramid");
            pyramid.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Pyramid, parent)); };

            primitiveSubMenu.Add(pyramid);

            var sphere = new Gtk.MenuItem("Sphere");
            sphere.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Sphere, parent)); };

            primitiveSubMenu.Add(sphere);

            var teapot = new Gtk.MenuItem("Teapot");
            teapot.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Teapot, parent)); };

            primitiveSubMenu.Add(teapot);

            var torus = new Gtk.MenuItem("Torus");
            torus.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Torus, parent)); };

            primitiveSubMenu.Add(torus);

            primitives.Submenu = primitiveSubMenu;

            var lines = new Gtk.MenuItem("Lines 3D");
            var lineSubMenu = new Gtk.Menu();

            var line = new Gtk.MenuItem("Line");
            // The 3D line items pass true where the 2D builder passes false for the same line
            // types.
            line.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLineMessage(CreateLineMessage.LineType.Line, true, parent)); };

            lineSubMenu.Add(line);

            var bezier = new Gtk.MenuItem("Bezier");
            bezier.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLineMessage(CreateLineMessage.LineType.Bezier, true, parent)); };

            lineSubMenu.Add(bezier);

            var rectangle = new Gtk.MenuItem("Rectangle");
            rectangle.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLineMessage(CreateLineMessage.LineType.Rectangle, true, parent)); };

            lineSubMenu.Add(rectangle);

            var polygon = new Gtk.MenuItem("Polygon");
            polygon.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLineMessage(CreateLineMessage.LineType.Polygon, true, parent)); };

            lineSubMenu.Add(polygon);

            var arc = new Gtk.MenuItem("Arc");
            arc.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLineMessage(CreateLineMessage.LineType.Arc, true, parent)); };

            lineSubMenu.Add(arc);

            lines.Submenu = lineSubMenu;

            var helpers = new Gtk.MenuItem("Helpers 3D");
            var helpersSubMenu = new Gtk.Menu();

            var trigger = new Gtk.MenuItem("Trigger Volume");
            trigger.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateTriggerVolumeMessage(parent)); };

            helpersSubMenu.Add(trigger);

            helpers.Submenu = helpersSubMenu;

            var sound = new Gtk.MenuItem("Sound 3D");
            sound.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new Create3DSoundMessage(parent)); };

            var text = new Gtk.MenuItem("Text 3D");
            text.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateText3DMessage(parent)); };

            var particle = new Gtk.MenuItem("Particle 3D System");
            particle.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateParticleMessage(CreateParticleMessage.Types.Particle3D, parent)); };

            var emptyEntity = new Gtk.MenuItem("Empty Entity 3D");
            emptyEntity.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateEmptyEntityMessage(CreateEmptyEntityMessage.Types.Empty3D, parent)); };

            // This sets the order of the 3D menu: cameras, lights, primitives, lines, text,
            // particles, helpers, sound and empty entity.
            menu.Add(cameras);
            menu.Add(lights);
            menu.Add(primitives);
            menu.Add(lines);
            menu.Add(text);
            menu.Add(particle);
            menu.Add(helpers);
            menu.Add(sound);
            menu.Add(emptyEntity);
        }

        /// <summary>
        /// Adds the 2D creation items. It follows the same pattern as Add3DMenu: each
        /// ButtonPressEvent handler sends one creation message with the captured parent.
        /// </summary>
        private void Add2DMenu(ref Menu menu, EntityVM parent)
        {
            var cameras = new Gtk.MenuItem("Cameras 2D");
            var cameraSubMenu = new Gtk.Menu();

            var fixedCamera = new Gtk.MenuItem("Fixed Camera");
            fixedCamera.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera2D, parent)); };

            cameraSubMenu.Add(fixedCamera);

            var freeCamera = new Gtk.MenuItem("Free Camera");
            freeCamera.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateCameraMessage(CreateCameraMessage.CameraType.FreeCamera2D, parent)); };

            cameraSubMenu.Add(freeCamera);

            cameras.Submenu = cameraSubMenu;

            var text = new Gtk.MenuItem("Text 2D");
            text.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateText2DMessage(parent)); };

            var sprite = new Gtk.MenuItem("Sprite 2D");
            sprite.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateSpriteMessage(parent)); };

            var lines = new Gtk.MenuItem("Lines 2D");
            var lineSubMenu = new Gtk.Menu();

            var line = new Gtk.MenuItem("Line");
            line.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLineMessage(CreateLineMessage.LineType.Line, false, parent)); };

            lineSubMenu.Add(line);

            var bezier = new Gtk.MenuItem("Bezier");
            bezier.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLineMessage(CreateLineMessage.LineType.Bezier, false, parent)); };

            lineSubMenu.Add(bezier);

            var rectangle = new Gtk.MenuItem("Rectangle");
            rectangle.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLineMessage(CreateLineMessage.LineType.Rectangle, false, parent)); };

            lineSubMenu.Add(rectangle);

            var polygon = new Gtk.MenuItem("Polygon");
            polygon.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLineMessage(CreateLineMessage.LineType.Polygon, false, parent)); };

            lineSubMenu.Add(polygon);

            var arc = new Gtk.MenuItem("Arc");
            arc.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateLineMessage(CreateLineMessage.LineType.Arc, false, parent)); };

            lineSubMenu.Add(arc);

            lines.Submenu = lineSubMenu;

            var particle = new Gtk.MenuItem("Particle 2D System");
            particle.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateParticleMessage(CreateParticleMessage.Types.Particle2D, parent)); };

            var emptyEntity = new Gtk.MenuItem("Empty Entity 2D");
            emptyEntity.ButtonPressEvent += (s, o) => { WaveEditorServices.MessengerService.Send(new CreateEmptyEntityMessage(CreateEmptyEntityMessage.Types.Empty2D, parent)); };

            menu.Add(cameras);
            menu.Add(sprite);
            menu.Add(text);
            menu.Add(lines);
            menu.Add(particle);

            //append UI 2D element menu
            menu.Add(new Gtk.MenuItem("UI") { Sensitive = false });
            menu.Add(new Gtk.MenuItem("Layer") { Sensitive = false });

            menu.Add(emptyEntity);
        }

        /// <summary>
        /// Returning false removes the GLib timeout source, so the callback runs once and closes
        /// the double-click window.
        /// </summary>
        private bool DoubleClickTimer()
        {
            this.firstClick = false;

            return false;
        }

        private void Selection_Changed(object sender, EventArgs e)
        {
            // refreshing and selectedPathFromCode suppress echo: selection changes caused by
            // RefreshScene or by SelectEntityEvent must not push an undo command or rebroadcast
            // SelectEntityMessage, which would loop back into SelectEntityEvent. Each suppressed
            // change consumes one count.
            if (this.refreshing || this.selectedPathFromCode > 0)
            {
                // The counter is decremented even during a refresh, so it can go below zero.
                // SelectEntityEvent sets it again from the number of paths it unselects.
                this.selectedPathFromCode--;
                return;
            }

            // beforeItems refers to the same list that is cleared below. For that reason its paths
            // are copied into strings first.
            var beforeItems = this.currentEntities;
            var beforeSelectedEntities = new List<string>(beforeItems.Count);

            if (beforeItems.Count > 0)
            {
                foreach (var item in beforeItems)
                {
                    var entity = item.Model;
                    if (!entity.IsDisposed)
                    {
                        beforeSelectedEntities.Add(entity.EntityPath);
                    }
                }
            }

            // GetSelectedRows returns paths in the model the view is currently showing, the store
            // or the filter.
            var selectedItems = this.TreeEntities.Selection.GetSelectedRows();
            var afterSelectedEntities = new List<string>(this.selectedTreePaths.Count);

            this.selectedTreePaths = selectedItems.ToList();
            this.currentEntities.Clear();
            if (selectedItems.Length > 0)
            {
                foreach (var path in this.selectedTreePaths)
                {
                    // Depth-1 rows are the scene or prefab root. They are never added to the
                    // selection, so selecting only the root sends an empty selection.
                    if (path.Depth > this.MinDepth)
                    {
                        TreeIter iter;
                        this.TreeEntities.Model.GetIter(out iter, path);
                        var entity = this.TreeEntities.Model.GetValue(iter, 2) as EntityVM;
                        if (entity != null)
                        {
                            this.currentEntities.Add(entity);
                            // Each entity added to the new selection is logged at debug level by
                            // name.
                            WaveEditorServices.LogService.WriteDebug(this.GetType().Name, entity.Name);
                            afterSelectedEntities.Add(entity.EntityPath);
                        }
                    }
                }
            }

            var cmdArgs = new SelectEntityCommand.SelectedInfo()
            {
                BeforeSelectedEntities = beforeSelectedEntities,
                CurrentSelectedEntities = afterSelectedEntities
            };

            // Every user selection change becomes an undo step that records both the old and the
            // new entity paths. Disposed entities are left out of the "before" list.
            WaveEditorServices.UndoRedoService.Push(new SelectEntityCommand(cmdArgs));
            // The sender is passed so that this panel can be told apart as the source of the
            // message.
            WaveEditorServices.MessengerService.Send(this, new SelectEntityMessage(cmdArgs.CurrentSelectedEntities));
        }

        /// <summary>
        /// Each edit re-runs FilterTree on every row, including the edits made by the focus
        /// handlers when they set or clear the placeholder.
        /// </summary>
        protected void OnFilterEntryChanged(object sender, EventArgs e)
        {
            this.filter.Refilter();
        }

        /// <summary>
        /// Each EntityType gets its matching icon. Model and any unlisted type get the generic
        /// entity icon, and the scene and prefab icons are never chosen here.
        /// </summary>
        static Gdk.Pixbuf SelectIcon(EntityVM entity)
        {
            Gdk.Pixbuf entityIconGraph;
            switch (entity.EntityType)
            {
                case EntityVM.EntityTypes.Model:
                    entityIconGraph = entityIcon;
                    break;
                case EntityVM.EntityTypes.Camera:
                    entityIconGraph = cameraIcon;
                    break;
                case EntityVM.EntityTypes.PointLight:
                    entityIconGraph = pLightIcon;
                    break;
                case EntityVM.EntityTypes.DirectionalLight:
                    entityIconGraph = dLightIcon;
                    break;
                case EntityVM.EntityTypes.SpotLight:
                    entityIconGraph = sLightIcon;
                    break;
                case EntityVM.EntityTypes.Sprite:
                    entityIconGraph = spriteIcon;
                    break;
                case EntityVM.EntityTypes.Sound:
                    entityIconGraph = soundIcon;
                    break;
                case EntityVM.EntityTypes.UI:
                    entityIconGraph = UIIcon;
                    break;
                case EntityVM.EntityTypes.ParticleSystem:
                    entityIconGraph = particleIcon;
                    break;
                default:
                    entityIconGraph = entityIcon;
                    break;
            }

            return entityIconGraph;
        }

        /// <summary>
        /// When the entry still holds text, the filter model stays in view and the typed filter
        /// remains in force.
        /// </summary>
        protected void OnFilterEntryFocusOutEvent(object o, FocusOutEventArgs args)
        {
            // The filter model is used only while the entry has focus. When focus leaves an empty
            // entry, the tree goes back to the unfiltered store and the placeholder text returns.
            if (string.IsNullOrEmpty(this.filterEntry.Text))
            {
                this.TreeEntities.Model = this.store;
                this.TreeEntities.ExpandAll();

                // Font and color changes
                this.filterEntry.ModifyText(StateType.Normal, gray);
                this.filterEntry.ModifyFont(italicFont);
                this.filterEntry.Text = defaultFilterText;
            }
        }

        /// <summary>
        /// Switching the view to the filter model starts filtering as soon as the entry is focused.
        /// </summary>
        protected void OnFilterEntryFocusInEvent(object o, FocusInEventArgs args)
        {
            this.TreeEntities.Model = this.filter;
            this.TreeEntities.ExpandAll();

            // Font and color changes
            this.filterEntry.ModifyText(StateType.Normal, black);
            this.filterEntry.ModifyFont(normalFont);

            // FilterTree treats the placeholder text as "no filter", so it is cleared when the
            // entry gains focus and typing starts from empty.
            if (this.filterEntry.Text == defaultFilterText)
            {
                this.filterEntry.Text = string.Empty;
            }
        }

        /// <summary>
        /// The messenger registrations and the service event handlers are removed here, so the
        /// shared services do not keep calling into a destroyed widget.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            // These are the same seven message types that RegisterMessages subscribed.
            WaveEditorServices.MessengerService.Unregister<WaveEditor.Core.Messages.SelectEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<WaveEditor.Core.Messages.RenameEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<WaveEditor.Core.Messages.RemoveEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<WaveEditor.Core.Messages.AddedEntityMessage>(this);
            WaveEditorServices.MessengerService.Unregister<WaveEditor.Core.Messages.ModeChangedMessage>(this);
            WaveEditorServices.MessengerService.Unregister<WaveEditor.Core.Messages.RenameSceneMessage>(this);
            WaveEditorServices.MessengerService.Unregister<WaveEditor.Core.Messages.RefreshEntityMessage>(this);

            WaveEditorServices.ProjectService.OnProjectLoaded -= OnProjectLoaded;
            WaveEditorServices.ProjectService.OnSceneChanged -= OnSceneChanged;
            WaveEditorServices.ProjectService.OnProjectClosed -= OnProjectClosed;
        }

        /// <summary>
        /// Turns a drag-reorder in the view into a model change. A move within the same parent
        /// reorders its children or the scene's top-level list, and a move to another parent sends
        /// AddChildEntityMessage.
        /// </summary>
        private void reorder_changed(object o, RowChangedArgs args)
        {
            // Programmatic store edits (rebuilds and renames) raise RowChanged too. Without these
            // flags every rebuild or rename would be handled as a user drag-reorder.
            if (this.refreshing || this.updating)
            {
                return;
            }

            // ignore the root node
            if (args.Path.Depth < 2)
            {
                // A change at depth 1 shows an error prompt and rebuilds the tree from the model,
                // which puts the view back in the model's order.
                WaveEditorServices.MessengerService.Send(
                    new UserPromptMessage("Reorder fail",
                        "Only are available assets below to Scene node",
                        UserPromptMessage.MessageType.Error));
                RefreshScene();

                return;
            }

            // With Reorderable, a drag inserts a new row and later fills and changes it. Only the
            // change that carries an EntityVM in column 2 is acted on.
            var vm = this.store.GetValue(args.Iter, 2) as EntityVM;

            if (vm != null)
            {
                Gtk.TreeIter iterParent;
                var parent = args.Path;
                // Up() changes args.Path itself, so args.Path is the parent from here on. The new
                // row's index is therefore read again from args.Iter below.
                parent.Up();
                this.store.GetIter(out iterParent, parent);
                var parentVM = this.store.GetValue(iterParent, 2) as EntityVM;
                // The new parent row is expanded so the dropped row stays visible.
                this.TreeEntities.ExpandRow(parent, false);

                try
                {
                    TreePath path = this.store.GetPath(args.Iter);
                    int currentIndex = -1;

                    if (path != null)
                    {
                        // The last index is the row's position among its new siblings in the
                        // store. It is the target index passed to the reorder and add-child calls.
                        currentIndex = path.Indices[path.Indices.Length - 1];
                    }

                    // The same parent means a reorder inside one sibling list. A parentVM of null
                    // means the row sits directly under the scene root, so the scene's top-level
                    // list is reordered instead.
                    if (parentVM == vm.Parent)
                    {
                        if (parentVM != null)
                        {
                            // Example: dragging the third child to the top gives previousIndex 2
                            // from the model and currentIndex 0 from the store, so ReorderChild
                            // gets 0 and 2.
                            int previousIndex = parentVM.ChildrenVM.IndexOf(vm);

                            parentVM.ReorderChild(vm, currentIndex, previousIndex);
                        }
                        else
                        {
                            SceneVM scene = WaveEditorServices.ProjectService.CurrentScene;

                            if (scene != null)
                            {
                                int previousIndex = scene.EntitiesVM.IndexOf(vm);

                                scene.ReorderEntity(vm, currentIndex, previousIndex);
                            }
                        }
                    }
                    else
                    {
                        // A different parent means a re-parent, which is handed off by message.
                        // parentVM is null when the row was dropped directly under the scene root.
                        WaveEditorServices.MessengerService.Send(new AddChildEntityMessage(parentVM, vm, currentIndex));
                    }
                }
                catch (Exception)
                {
                    // Any exception from the reorder or the message send ends here. The handler
                    // shows a name error prompt and rebuilds the tree from the model.
                    string message = "There is another entity with the name " + vm.Name;
                    WaveEditorServices.MessengerService.Send(new UserPromptMessage("Name error", message, UserPromptMessage.MessageType.Error));
                    RefreshScene();
                }
            }
        }

        /// <summary>
        /// The create menu is built for one mode. Marking it dirty makes the next button click
        /// rebuild it with the 2D or 3D items.
        /// </summary>
        private void ModeChangedEvent(ModeChangedMessage message)
        {
            // Nothing is rebuilt here. The new mode is used by the next plus-button click and by
            // the next context menu.
            this.plusMenuDirty = true;
            this.currentMode = message.NewMode;
        }

        /// <summary>
        /// Writes a new name into the root rows without a rebuild. It relies on the first row being
        /// the scene root, or on the prefab layout of prefab row then root entity row.
        /// </summary>
        private void RenameSceneMessage(RenameSceneMessage message)
        {
            Gtk.Application.Invoke(delegate
            {
                // updating keeps these SetValue calls from being taken as a drag-reorder in
                // reorder_changed.
                this.updating = true;

                var currentPrefab = WaveEditor.Core.WaveEditorServices.ProjectService.CurrentPrefab;

                // While a prefab is open, the new name goes to both the prefab row and its root
                // entity row beneath it. Otherwise it goes to the scene root row.
                if (currentPrefab != null)
                {
                    var prefabName = string.Format("Prefab [{0}]", message.NewSceneName);

                    var prefabIter = TreeIter.Zero;

                    this.store.GetIterFirst(out prefabIter);

                    //modify root node prefab
                    store.SetValue(prefabIter, 1, prefabName);

                    if (this.store.IterHasChild(prefabIter))
                    {
                        var entityIter = TreeIter.Zero;
                        this.store.IterChildren(out entityIter, prefabIter);
                        store.SetValue(entityIter, 1, message.NewSceneName);
                    }
                }
                else
                {
                    var rootIter = TreeIter.Zero;

                    this.store.GetIterFirst(out rootIter);

                    //modify root node scene
                    store.SetValue(rootIter, 1, message.NewSceneName);
                }

                this.updating = false;
            });
        }

        /// <summary>
        /// Creates the widget tree: a plus button and a filter entry in a row, the tree view in a
        /// scrolled window, and the entity count label. Event handlers are connected last, after
        /// every widget they use exists.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.BinContainer.Attach(this);
            this.Name = "WaveEditor.DockPanels.EntitiesHierarchy";

            this.vbox4 = new Gtk.VBox();
            this.vbox4.Name = "vbox4";
            this.vbox4.Spacing = 6;
            this.vbox4.BorderWidth = 12;

            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.MenuButton = new Gtk.Button();
            this.MenuButton.TooltipMarkup = "Create entity";
            this.MenuButton.Sensitive = false;
            this.MenuButton.CanFocus = true;
            this.MenuButton.Name = "MenuButton";
            this.MenuButton.UseUnderline = true;
            var menuButtonImage = new Gtk.Image();
            // A fixed DarkTheme path is loaded here. The constructor then replaces this image
            // through SetThemeIcons.
            menuButtonImage.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/plus.png"));
            this.MenuButton.Image = menuButtonImage;
            this.hbox1.Add(this.MenuButton);
            var menuButtonChild = (Gtk.Box.BoxChild)this.hbox1[this.MenuButton];
            menuButtonChild.Position = 0;
            menuButtonChild.Expand = false;
            menuButtonChild.Fill = false;

            this.filterEntry = new Gtk.Entry();
            this.filterEntry.CanFocus = true;
            this.filterEntry.Name = "filterEntry";
            // The initial text equals defaultFilterText only while the catalog returns the string
            // unchanged.
            this.filterEntry.Text = Mono.Unix.Catalog.GetString("Filter Entities...");
            this.filterEntry.IsEditable = true;
            this.filterEntry.InvisibleChar = '●';
            this.hbox1.Add(this.filterEntry);
            var filterEntryChild = (Gtk.Box.BoxChild)this.hbox1[this.filterEntry];
            filterEntryChild.Position = 1;

            this.vbox4.Add(this.hbox1);
            var hbox1Child = (Gtk.Box.BoxChild)this.vbox4[this.hbox1];
            hbox1Child.Position = 0;
            hbox1Child.Expand = false;
            hbox1Child.Fill = false;

            this.scrolledwindow1 = new Gtk.ScrolledWindow();
            this.scrolledwindow1.CanFocus = true;
            this.scrolledwindow1.Name = "scrolledwindow1";
            this.scrolledwindow1.ShadowType = Gtk.ShadowType.In;

            this.TreeEntities = new Gtk.TreeView();
            this.TreeEntities.CanFocus = true;
            this.TreeEntities.Name = "TreeEntities";
            // The header is hidden, so the "IconText" column title set in the constructor is never
            // shown.
            this.TreeEntities.HeadersVisible = false;
            this.scrolledwindow1.Add(this.TreeEntities);

            this.vbox4.Add(this.scrolledwindow1);
            var scrolledwindow1Child = (Gtk.Box.BoxChild)this.vbox4[this.scrolledwindow1];
            scrolledwindow1Child.Position = 1;

            this.NumEntities = new Gtk.Label();
            this.NumEntities.Name = "NumEntities";
            this.NumEntities.Xalign = 0F;
            this.NumEntities.LabelProp = Mono.Unix.Catalog.GetString("0 Entities");
            this.vbox4.Add(this.NumEntities);
            var numEntitiesChild = (Gtk.Box.BoxChild)this.vbox4[this.NumEntities];
            numEntitiesChild.Position = 2;
            numEntitiesChild.Expand = false;
            numEntitiesChild.Fill = false;

            // The children are shown while the Bin itself is hidden, so the panel appears only
            // once something calls Show on it.
            this.Add(this.vbox4);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.Hide();

            // These handlers drive the plus menu, the refiltering and the switch between the
            // placeholder state and the filter model.
            this.MenuButton.Clicked += this.OnMenuButtonClicked;
            this.filterEntry.Changed += this.OnFilterEntryChanged;
            this.filterEntry.FocusOutEvent += this.OnFilterEntryFocusOutEvent;
            this.filterEntry.FocusInEvent += this.OnFilterEntryFocusInEvent;
        }
    }
}
