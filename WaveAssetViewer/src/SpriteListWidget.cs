/*
 * Shows the sprites of one sprite sheet as a reorderable list with thumbnails, and keeps the sheet
 * model, the sprite image files in the sheet's folder and the animation frame ranges in step with
 * edits made in the list. RefreshAsync is the entry point: it records the model and its folder,
 * calls Pack to match the folder's files against the model's resources and repack them, and then
 * refills the list store. Edits (drag reorder, sort, Delete key, dropped or chosen files,
 * TexturePacker import) change files or the model and then usually send the shared refresh message
 * rather than editing rows directly. Selection is mirrored both ways through
 * SpriteSelectedMessage. The isSelecting and refreshing flags stop the widget's own list changes
 * from being echoed back.
 */
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Messages.AssetViewer;
using WaveEditor.Core.Shared.Messages.Global;
using static WaveEditor.Core.WaveEditorServices;
using WaveEditor.Exporter.Preprocessor;
using WaveEditor.Exporter.Utils;
using WaveEditor.GTKUtils.Helpers;
using WaveEngine.Common.Math;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;

namespace WaveAssetViewer
{
    [ToolboxItem(true)]
    public class SpriteListWidget : Gtk.Bin
    {
        private Gtk.VBox vbox1;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TreeView treeview1;
        private Gtk.HBox hbox1;
        private Gtk.Button sortAsc;
        private Gtk.Button sortDesc;
        private Gtk.Button sortDesc1;
        private Gtk.Button importButton;

        /// <summary>
        /// Edge in pixels of the square box that row thumbnails are scaled to fit, keeping aspect
        /// ratio (see RefreshAsync).
        /// </summary>
        private const int IconSize = 24;

        /// <summary>
        /// Row model for treeview1. Its columns are 0 thumbnail Pixbuf, 1 index text, 2 sprite name
        /// and 3 the SpriteSheetResource itself, which every lookup reads back by column 3.
        /// </summary>
        private Gtk.ListStore store;

        /// <summary>
        /// Model being edited; stays null until the first RefreshAsync, so Static reports false and
        /// ignores writes before then.
        /// </summary>
        private SpriteSheetModel spriteSheet = null;

        /// <summary>
        /// One message instance is reused for every refresh request this widget sends.
        /// </summary>
        private RefreshAssetViewerMessage refreshMessage = new RefreshAssetViewerMessage();
        /// <summary>
        /// Static, so it is shared by all instances. While true, ShowNewSpritesQuestion accepts new
        /// folder files without asking; it is set only around the refresh sent after a drop.
        /// </summary>
        static bool ignoreNewElements = false;
        private ImagePacker packer = new ImagePacker();
        /// <summary>
        /// Folder holding the individual sprite images: the asset path without its extension, e.g.
        /// "a/b/sheet.ext" gives "a/b/sheet".
        /// </summary>
        private string spriteSheetDirectory = string.Empty;

        /// <summary>
        /// True while selection is applied from a viewport message, so OnSelectChanged does not
        /// send it back out.
        /// </summary>
        private bool isSelecting = false;
        /// <summary>
        /// True while RefreshAsync rebuilds the store, so appended rows are not handled as a drag
        /// reorder by OnImageOrderChanged.
        /// </summary>
        private bool refreshing = false;

        /// <summary>
        /// Current sort direction; its setter also swaps which sort button is visible.
        /// </summary>
        private bool ascending = true;

        /// <summary>
        /// Creates the layout: a vertical box with the scrolled tree on top and a row of buttons
        /// below, whose order is set by the BoxChild positions 0 to 3. ShowAll runs first and the
        /// hides follow, so the descending sort button, the TexturePacker import button and the
        /// widget itself start hidden until shown elsewhere.
        /// </summary>
        protected virtual void Build ()
        {
            Stetic.BinContainer.Attach (this);
            this.Name = "WaveAssetViewer.SpriteListWidget";
            this.vbox1 = new global::Gtk.VBox ();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;
            this.GtkScrolledWindow = new global::Gtk.ScrolledWindow ();
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;
            this.treeview1 = new global::Gtk.TreeView ();
            this.treeview1.CanFocus = true;
            this.treeview1.Name = "treeview1";
            this.treeview1.Reorderable = true;
            this.GtkScrolledWindow.Add (this.treeview1);
            this.vbox1.Add (this.GtkScrolledWindow);
            global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.vbox1 [this.GtkScrolledWindow]));
            w7.Position = 0;
            // Container child vbox1.Gtk.Box+BoxChild
            this.hbox1 = new global::Gtk.HBox ();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;
			// Container child hbox1.Gtk.Box+BoxChild
            this.sortAsc = new global::Gtk.Button ();
            // One Tooltips object serves all three icon buttons.
            global::Gtk.Tooltips toolt = new Gtk.Tooltips();
            toolt.SetTip(this.sortAsc, "Order ascending", "Order ascending");
            this.sortAsc.CanFocus = true;
            this.sortAsc.Name = "sortAsc";
            this.sortAsc.UseUnderline = true;
            // Icons are loaded from the application base folder at construction, so a missing file
            // makes the constructor fail.
            Gtk.Image image = new Gtk.Image(new Gdk.Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/sortAscend.png")));
            this.sortAsc.Image = image;
            this.hbox1.Add(this.sortAsc);
            global::Gtk.Box.BoxChild box = ((global::Gtk.Box.BoxChild)(this.hbox1[this.sortAsc]));
            box.Position = 0;
            box.Expand = false;
            box.Fill = false;
            // Container child hbox1.Gtk.Box+BoxChild
            this.sortDesc = new global::Gtk.Button ();
            toolt.SetTip(this.sortDesc, "Order descending", "Order descending");
            this.sortDesc.CanFocus = true;
            this.sortDesc.Name = "sortDesc";
            this.sortDesc.UseUnderline = true;
            Gtk.Image image1 = new Gtk.Image(new Gdk.Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/sortDescend.png")));
            this.sortDesc.Image = image1;
            this.hbox1.Add(this.sortDesc);
            global::Gtk.Box.BoxChild box1 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.sortDesc]));
            box1.Position = 1;
            box1.Expand = false;
            box1.Fill = false;
            // Container child hbox1.Gtk.Box+BoxChild
            this.sortDesc1 = new global::Gtk.Button ();
            toolt.SetTip(this.sortDesc1, "Import TexturePacker file", "Import TexturePacker file");
            this.sortDesc1.CanFocus = true;
            this.sortDesc1.Name = "sortDesc1";
            this.sortDesc1.UseUnderline = true;
            Gtk.Image image2 = new Gtk.Image(new Gdk.Pixbuf(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/texturePacker.ico")));
            this.sortDesc1.Image = image2;
            this.hbox1.Add(this.sortDesc1);
            global::Gtk.Box.BoxChild box2 = ((global::Gtk.Box.BoxChild)(this.hbox1[this.sortDesc1]));
            box2.Position = 2;
            box2.Expand = false;
            box2.Fill = false;
			// Container child hbox1.Gtk.Box+BoxChild
            this.importButton = new Button();
            this.importButton.CanFocus = true;
            this.importButton.Name = "importButton";
            this.importButton.UseUnderline = true;
            this.importButton.Label = Mono.Unix.Catalog.GetString("Add Sprites...");
            Gtk.Image w20 = new Gtk.Image();
            w20.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-add", Gtk.IconSize.Menu);
            this.importButton.Image = w20;
            this.hbox1.Add(this.importButton);
            global::Gtk.Box.BoxChild w21 = ((global::Gtk.Box.BoxChild)(
            this.hbox1[this.importButton]));
            w21.Position = 3;
            this.vbox1.Add(this.hbox1);
            global::Gtk.Box.BoxChild w23 = ((global::Gtk.Box.BoxChild)(this.vbox1 [this.hbox1]));
            w23.Position = 1;
            w23.Expand = false;
            w23.Fill = false;
            this.Add (this.vbox1);
            if ((this.Child != null)) {
                this.Child.ShowAll ();
            }
            // Hidden after ShowAll, since ShowAll would otherwise make them visible again.
            this.sortDesc.Hide();
            this.sortDesc1.Hide();
            this.Hide();

            // The sortDesc1 button is the TexturePacker import button, not a sort button.
            this.sortDesc1.Clicked += OnImportClicked;
            this.importButton.Clicked += OnImportButtonClicked;
        }

        #region Editor properties
        /// <summary>
        /// Mirrors the model's Static flag. Static sheets are returned by Pack unchanged instead of
        /// being repacked, and adding or removing sprites clears it.
        /// </summary>
        public bool Static
        {
            get
            {
                return this.spriteSheet != null && this.spriteSheet.Static;
            }
            set
            {
                if (this.spriteSheet != null)
                {
                    this.spriteSheet.Static = value;
                }
            }
        }

        /// <summary>
        /// Visibility follows the next action rather than the current state: after an ascending
        /// sort only the descending button is shown, and the other way round.
        /// </summary>
        public bool Ascending
        {
            get
            {
                return this.ascending;
            }
            set
            {
                this.ascending = value;
                this.sortAsc.Visible = !value;
                this.sortDesc.Visible = value;
            }
        }
        #endregion EditorProperties

        #region Constructor
        /// <summary>
        /// Build must run first because every handler below attaches to widgets it creates. The
        /// store and column wiring must be in place before RefreshAsync fills rows.
        /// </summary>
        public SpriteListWidget()
        {
            this.Build();

            this.sortAsc.Clicked += (e, a) =>
            {
                this.Ascending = true;
                this.Sort();
            };

            this.sortDesc.Clicked += (e, a) =>
            {
                this.Ascending = false;
                this.Sort();
            };

            // Registers the widget as a drop target with no targets and no default action;
            // OnDragDrop then asks for the data and OnDragDataReceived handles it.
            Gtk.Drag.DestSet(this, 0, null, 0);
            this.DragDataReceived += this.OnDragDataReceived;
            this.DragDrop += this.OnDragDrop;

            // Configure TreeView
            this.treeview1.HeadersVisible = true;
            this.treeview1.Selection.Mode = SelectionMode.Multiple;
            this.treeview1.Selection.Changed += (s, e) =>
                {
                };

            // Both text renderers are non-editable, so their Edited handlers never fire from user
            // input.
            var textColum = new CellRendererText() { Editable = false };
            textColum.Edited += this.OnNameEdited;

            var descriptionColumn = new CellRendererText() { Editable = false };
            descriptionColumn.Edited += this.OnNameEdited;

            var pixbufTextureRenderer = new CellRendererPixbuf();

            // A single column packs thumbnail, index text and name side by side, each bound to a
            // store column by index.
            var editableColumn = new TreeViewColumn
            {
                Title = "Sprites",
            };
            editableColumn.PackStart(pixbufTextureRenderer, false);
            editableColumn.AddAttribute(pixbufTextureRenderer, "pixbuf", 0);
            editableColumn.PackStart(textColum, false);
            editableColumn.AddAttribute(textColum, "text", 1);
            editableColumn.PackStart(descriptionColumn, false);
            editableColumn.AddAttribute(descriptionColumn, "text", 2);

            this.treeview1.AppendColumn(editableColumn);

            // Column order here must match the indices used in AddAttribute above and in every
            // GetValue(iter, 3) call.
            this.store = new Gtk.ListStore(typeof(Pixbuf), typeof(string), typeof(string), typeof(SpriteSheetResource));
            // RowChanged also fires when a dragged row lands at its new place, which is how
            // reordering reaches the model.
            this.store.RowChanged += this.OnImageOrderChanged;
            this.treeview1.Model = this.store;
            this.treeview1.ExpandAll();

            this.treeview1.Selection.Changed += this.OnSelectChanged;
            this.treeview1.Reorderable = true;

            this.sortAsc.Visible = true;
            this.sortDesc.Visible = false;

            // Sprite selection made in the viewport comes back through this registration.
            MessengerService.Register<SpriteSelectedMessage>(this, this.OnSelectSprites, true);
        }

        #endregion Constructor

        #region Sort

        /// <summary>
        /// Orders resources by name (reversed for descending), clears the collection and adds them
        /// back in that order with Index set to 0..n-1. For example, names c, a, b descending
        /// become c=0, b=1, a=2. It then asks for a refresh so the list and texture are rebuilt.
        /// Animation ranges are not adjusted here.
        /// </summary>
        private void Sort()
        {
            var sprites = this.spriteSheet.Resources.Values.OrderBy(s => s.Name).ToList();
            if (!this.ascending)
            {
                sprites.Reverse();
            }

            this.spriteSheet.Resources.Clear();
            int index = 0;
            foreach (var sprite in sprites)
            {
                sprite.Index = index++;
                this.spriteSheet.Resources.Add(sprite.Name, sprite);
            }

            MessengerService.Send(this.refreshMessage);
        }

        #endregion Sort

        #region Sync Selection

        /// <summary>
        /// Runs the update on the GTK main thread. Only viewport-originated messages are applied,
        /// so selection sent by this widget itself is ignored.
        /// </summary>
        private void OnSelectSprites(SpriteSelectedMessage message)
        {
            Application.Invoke((a, d) =>
                {
                    if (!message.FromViewport)
                    {
                        return;
                    }

                    // isSelecting wraps the clear-and-select steps so the Changed events they
                    // raise are not re-broadcast.
                    this.isSelecting = true;
                    this.DeselectAll();
                    this.SelectSprites(message.SelectedSprites);
                    this.isSelecting = false;
                });
        }

        /// <summary>
        /// Delete removes every selected sprite. The selection is read once up front because each
        /// deletion changes the model and its indices.
        /// </summary>
        protected override bool OnKeyReleaseEvent(EventKey evnt)
        {
            if (evnt.Key == Gdk.Key.Delete)
            {
                List<SpriteSheetResource> sprites = this.GetSelectedSprites();
                var changed = false;
                foreach (var sprite in sprites)
                {
                    changed |= this.DeleteSprite(sprite);
                }

                // A refresh is sent only when at least one image file was actually deleted from
                // disk.
                if (changed)
                {
                    MessengerService.Send(this.refreshMessage);
                }
            }

            return base.OnKeyReleaseEvent(evnt);
        }

        /// <summary>
        /// Deletes the sprite's image file, fixes animation ranges and removes it from the
        /// resources, then renumbers. The return value only reports whether a file was found and
        /// deleted; the model is updated either way.
        /// </summary>
        private bool DeleteSprite(SpriteSheetResource sprite)
        {
            this.Static = false;
            var changed = false;

            // Files are matched by name with any extension, and only the first match is deleted.
            var spritePath = Directory.GetFiles(this.spriteSheetDirectory, $"{sprite.Name}.*").FirstOrDefault();
            if (spritePath != null)
            {
                File.Delete(spritePath);
                changed = true;
            }

            // Must run before RefreshIndices, because it reads the removed sprite's old Index.
            this.DeleteSpriteInAnimations(sprite);

            this.spriteSheet.Resources.Remove(sprite.Name);

            this.RefreshIndices();

            return changed;
        }

        /// <summary>
        /// Renumbers resources 0..n-1 in the collection's enumeration order.
        /// </summary>
        private void RefreshIndices()
        {
            var index = 0;
            foreach (var spriteResource in this.spriteSheet.Resources.Values)
            {
                spriteResource.Index = index++;
            }
        }

        /// <summary>
        /// Shifts animation frame ranges for a sprite taken out at sprite.Index. An animation
        /// starting after that index has First moved back by one; otherwise, if its End reaches the
        /// index, End moves back. Animations whose Length then falls below zero are dropped.
        /// </summary>
        private void DeleteSpriteInAnimations(SpriteSheetResource sprite)
        {
            var spriteIndex = sprite.Index;
            var removableAnimations = new List<string>();
            // Removals are collected in a list and applied after the loop, since removing during
            // the foreach would break the enumeration.
            foreach (var animation in this.spriteSheet.Animations)
            {
                string animationName = animation.Key;
                SpriteSheetAnimation animationValue = animation.Value;

                if (animationValue.First > spriteIndex)
                {
                    animationValue.First--;
                }
                else if (animationValue.End >= spriteIndex)
                {
                    animationValue.End--;
                }

                if (animationValue.Length < 0)
                {
                    removableAnimations.Add(animationName);
                }
            }

            foreach (var removableAnimation in removableAnimations)
            {
                this.spriteSheet.Animations.Remove(removableAnimation);
            }
        }

        /// <summary>
        /// Reverse of DeleteSpriteInAnimations for a sprite inserted at sprite.Index: First moves
        /// forward if the animation starts after it, else End moves forward if it reaches it.
        /// </summary>
        private void AddSpriteInAnimations(SpriteSheetResource sprite)
        {
            var spriteIndex = sprite.Index;
            foreach (var animation in this.spriteSheet.Animations)
            {
                SpriteSheetAnimation animationValue = animation.Value;

                if (animationValue.First > spriteIndex)
                {
                    animationValue.First++;
                }
                else if (animationValue.End >= spriteIndex)
                {
                    animationValue.End++;
                }
            }
        }

        /// <summary>
        /// Maps selected row paths to the resources stored in column 3, skipping rows without one.
        /// Returns an empty list when nothing is selected.
        /// </summary>
        private List<SpriteSheetResource> GetSelectedSprites()
        {
            var selectedSprites = new List<SpriteSheetResource>();

            var treeRows = this.treeview1.Selection.GetSelectedRows();
            if (treeRows.Length == 0)
            {
                return selectedSprites;
            }

            foreach (var path in treeRows.ToList())
            {
                Gtk.TreeIter iter;
                this.store.GetIter(out iter, path);
                var sprite = this.store.GetValue(iter, 3) as SpriteSheetResource;
                if (sprite != null)
                {
                    selectedSprites.Add(sprite);
                }
            }

            return selectedSprites;
        }

        private void DeselectAll()
        {
            this.treeview1.Selection.UnselectAll();
        }

        /// <summary>
        /// Selection happens by name. For each name the store is scanned from the first row; the
        /// first matching row is scrolled into view and selected, and the scan stops.
        /// </summary>
        private void SelectSprites(List<string> sprites)
        {
            // Names are copied to an array before looping over them.
            var spriteNames = new string[sprites.Count];
            sprites.CopyTo(spriteNames);

            foreach (var spriteName in spriteNames)
            {
                TreePath selectedPath = null;
                Gtk.TreeIter iter;
                this.store.GetIterFirst(out iter);
                do
                {
                    var sprite = this.store.GetValue(iter, 3) as SpriteSheetResource;
                    if (sprite != null && sprite.Name == spriteName)
                    {
                        selectedPath = this.store.GetPath(iter);
                    }

                    if (selectedPath != null)
                    {
                        this.treeview1.ScrollToCell(selectedPath, this.treeview1.Columns[0], true, 0, 0);
                        this.treeview1.Selection.SelectPath(selectedPath);
                        break;
                    }
                }
                while (this.store.IterNext(ref iter));
            }
        }

        /// <summary>
        /// Broadcasts the names of the selected sprites when the user changes the selection;
        /// skipped while a viewport selection is being applied.
        /// </summary>
        private void OnSelectChanged(object sender, EventArgs e)
        {
            if (this.isSelecting)
            {
                return;
            }

            var selectedSprites = this.GetSelectedSprites().Select(r => r.Name).ToList();
            MessengerService.Send(new SpriteSelectedMessage()
            {
                SelectedSprites = selectedSprites
            });
        }
        #endregion SyncSelection

        #region Editor Events
        /// <summary>
        /// Handles a drag reorder. During the move the dragged resource sits in the store twice, at
        /// its old row and at the new row args.Path. The loop keeps only the copy at the new row
        /// and rebuilds the resources in store order.
        /// </summary>
        private void OnImageOrderChanged(object o, RowChangedArgs args)
        {
            // Rows appended by RefreshAsync also raise RowChanged and must not be handled as
            // moves.
            if (this.refreshing)
            {
                return;
            }

            if (this.spriteSheet.Resources == null)
            {
                return;
            }

            Gtk.TreeIter iter;
            this.store.GetIter(out iter, args.Path);
            var spriteSheetResource = this.store.GetValue(iter, 3) as SpriteSheetResource;
            // Only the first index is used because the store is a flat list.
            var newIndex = args.Path.Indices[0];

            // Removes the sprite's old position from animation ranges while its Index still holds
            // the old value; AddSpriteInAnimations later re-adds it at the new Index.
            this.DeleteSpriteInAnimations(spriteSheetResource);

            this.spriteSheet.Resources.Clear();

            // Worked example: rows A,B,C with C dragged to the top give C,A,B,C and newIndex 0. C
            // at i=0 is kept, and C at i=3 is already listed and not at newIndex, so it is
            // skipped, giving C,A,B. Dragging A to the end gives A,B,C,A with newIndex 3. At i=3,
            // A is already listed and i equals newIndex, so the early A is removed and A is
            // re-added at the end, giving B,C,A.
            int numRows = this.store.IterNChildren();
            var resourceList = new List<SpriteSheetResource>();
            this.store.GetIterFirst(out iter);
            for (int i = 0; i < numRows; i++)
            {
                var spriteResource = this.store.GetValue(iter, 3) as SpriteSheetResource;

                bool remove = false;
                if (resourceList.Contains(spriteResource))
                {
                    if (i == newIndex)
                    {
                        resourceList.Remove(spriteResource);
                    }
                    else
                    {
                        remove = true;
                    }
                }

                if (!remove)
                {
                    resourceList.Add(spriteResource);
                }

                this.store.IterNext(ref iter);
            }

            // Rebuild resources
            int resourceIndex = 0;
            // Indices are reassigned 0..n-1 in the new order, and each resource is stored again
            // under its name.
            foreach (var spriteResource in resourceList)
            {
                spriteResource.Index = resourceIndex++;
                this.spriteSheet.Resources[spriteResource.Name] = spriteResource;
            }

            // Update animations indexes:
            this.AddSpriteInAnimations(spriteSheetResource);

            // Send message to refresh texture
            MessengerService.Send(this.refreshMessage);
        }

        private void OnNameEdited(object o, EditedArgs args)
        {
        }

        /// <summary>
        /// Handles dropped data as text with one URI per line. Each URI becomes a local path; files
        /// go through AddFile and folders through AddDirectory. A failing entry shows an error
        /// prompt, and the remaining entries are still processed.
        /// </summary>
        private void OnDragDataReceived(object o, DragDataReceivedArgs args)
        {
            // Format 8 means the selection data is in 8-bit units, which is required before
            // decoding the bytes as UTF-8 text.
            if (args.SelectionData.Length > 0 && args.SelectionData.Format == 8)
            {
                var dropData = args.SelectionData.Data;
                var encoding = System.Text.Encoding.UTF8;

                var array = new List<string>(encoding.GetString(dropData).Split(new[] { '\r', '\n' }));
                array.RemoveAll(string.IsNullOrEmpty);
                array.RemoveAt(array.Count - 1); // remove last item -> rare workaround to get correct filename on dragndrop

                var added = false;
                foreach (var uri in array)
                {
                    try
                    {
                        var newUri = new Uri(uri);
                        var path = newUri.LocalPath;

                        if (File.Exists(path))
                        {
                            added |= this.AddFile(path);
                        }
                        else if (Directory.Exists(path))
                        {
                            // is a directory...
                            added |= this.AddDirectory(path);
                        }
                    }
                    catch (Exception e)
                    {
                        MessengerService.Send(new UserPromptMessage("Import Sprite Error", e.Message, UserPromptMessage.MessageType.Error));
                    }
                }

                // New files are only copied into the sprite folder. The refresh then lets Pack
                // find them, and ignoreNewElements makes it accept them without a dialog. The flag
                // is cleared as soon as Send returns.
                if (added)
                {
                    ignoreNewElements = true;
                    MessengerService.Send(this.refreshMessage);
                    ignoreNewElements = false;
                }
            }
        }

        /// <summary>
        /// Adds the top-level files of a folder only; subfolders are not searched. Returns true if
        /// any file was copied.
        /// </summary>
        private bool AddDirectory(string path)
        {
            var result = false;

            var spritePathFiles = Directory.GetFiles(path);
            foreach (var spriteFile in spritePathFiles)
            {
                result |= this.AddFile(spriteFile);
            }

            return result;
        }

        /// <summary>
        /// Copies an image file into the sprite folder and does not touch the resources. Pack later
        /// sees it as a file not yet in Resources. A file is skipped when a sprite with the same
        /// name already exists or its lowercased extension is not a texture extension. Clearing
        /// Static happens before these checks, so it is cleared even when nothing is copied.
        /// </summary>
        private bool AddFile(string path)
        {
            if (this.Static)
            {
                this.Static = false; // On add/remove sprite, the resource becomes readwrite
            }

            string extension = System.IO.Path.GetExtension(path).ToLower();
            string fileName = System.IO.Path.GetFileName(path);

            if (!this.spriteSheet.Resources.ContainsKey(System.IO.Path.GetFileNameWithoutExtension(path)) && TexturePreprocessor.TextureExtension.Contains(extension))
            {
                string destFile = FileUtils.PathCombine(this.spriteSheetDirectory, fileName);
                // File.Copy without overwrite throws if a same-named file is already in the
                // folder.
                System.IO.File.Copy(path, destFile);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks for the data in the first offered format; GTK then raises DragDataReceived with it.
        /// </summary>
        private void OnDragDrop(object sender, DragDropArgs args)
        {
            Gtk.Drag.GetData((Widget)sender, args.Context, args.Context.Targets[0], args.Time);
        }
        #endregion Editor Events

        #region Refresh

        /// <summary>
        /// Runs on the GTK main thread and returns a task that completes once the rows are filled,
        /// or straight away if Pack returns null. The task completes before the property mask
        /// message is sent and before refreshing is cleared.
        /// </summary>
        public Task RefreshAsync(SpriteSheetModel spriteSheet, string assetPath)
        {
            var completionTask = new TaskCompletionSource<bool>();
            Application.Invoke((a, d) =>
                {
                    this.refreshing = true;
                    this.spriteSheet = spriteSheet;

                    // Clearing and refilling happen while refreshing is true, so RowChanged from
                    // AppendValues is ignored.
                    this.store.Clear();

                    // Get the path for sprites.
                    string assetDictionary = System.IO.Path.GetDirectoryName(assetPath);
                    string fileName = System.IO.Path.GetFileNameWithoutExtension(assetPath);
                    this.spriteSheetDirectory = FileUtils.PathCombine(assetDictionary, fileName);

                    // Pack.
                    var sprites = this.Pack();
                    int index = 0;
                    if (sprites == null)
                    {
                        completionTask.SetResult(true);
                        return;
                    }

                    foreach (var sprite in sprites)
                    {
                        // Find file
                        var spritePath = Directory.GetFiles(this.spriteSheetDirectory, $"{sprite.Name}.*").FirstOrDefault();

                        // Separators are normalized before the existence check, and sprites with
                        // no matching file are left out of the list.
                        spritePath = FileUtils.ToForwardSlash(spritePath);

                        if (!File.Exists(spritePath))
                        {
                            continue;
                        }

                        var image = PixbufHelper.GetPixbuf(spritePath);

                        int width;
                        int height;
                        // Scales the thumbnail into the IconSize box. A 48x24 image has ratio 2,
                        // giving 24x12. A 10x40 image has ratio 0.25, giving 6x24.
                        var ratio = (float)image.Width / (float)image.Height;
                        if (ratio > 1.0f)
                        {
                            width = IconSize;
                            height = (int)(IconSize / ratio);
                        }
                        else
                        {
                            width = (int)(IconSize * ratio);
                            height = IconSize;
                        }

                        Pixbuf preview = image.ScaleSimple(width, height, Gdk.InterpType.Bilinear);

                        string text = string.Format("  {0}   ", index);
                        // Each listed sprite's Index is set to its row number, so sprites skipped
                        // for a missing file are not counted.
                        sprite.Index = index;
                        this.store.AppendValues(preview, text, sprite.Name, sprite);
                        index++;
                    }

                    completionTask.SetResult(true);

                    // Refresh state images
                    var mask = this.Static ? TexturePackerMask.TexturePacker : TexturePackerMask.None;
                    // Reordering is allowed only when the model has a resource collection.
                    this.treeview1.Reorderable = this.spriteSheet.Resources != null;

                    MessengerService.Send(new PropertyMaskMessage((int)mask));
                    this.refreshing = false;
                });

            return completionTask.Task;
        }

        /// <summary>
        /// Matches the sprite folder against the model and returns the resources to list. Known
        /// sprites whose files exist are kept for packing. Known sprites without a file are
        /// deleted, with a warning. Files not yet known are added after confirmation or deleted
        /// from disk. Unless the sheet is Static, everything kept is repacked with the first
        /// profile's settings.
        /// </summary>
        private List<SpriteSheetResource> Pack()
        {
            string contentPath = this.spriteSheetDirectory;
            List<SpriteSheetResource> result;
            var folderImages = new List<string>();
            var spriteXml = new List<string>();
            var folderDictionary = new Dictionary<string, string>();
            var continueExecution = true;

            // Get all files in folder
            foreach (var file in Directory.GetFiles(contentPath))
            {
                string extension = System.IO.Path.GetExtension(file).ToLower();
                if (TexturePreprocessor.TextureExtension.Contains(extension))
                {
                    // spriteXml starts with every texture file; known ones are removed below, so
                    // what remains are files new to the sheet.
                    spriteXml.Add(file);

                    // Save the full ruta of the sprites
                    folderDictionary[System.IO.Path.GetFileNameWithoutExtension(file)] = file;
                }
            }

            if (this.spriteSheet != null)
            {
                // Check missing resources
                if (this.spriteSheet.Resources != null)
                {
                    var missingResources = new List<SpriteSheetResource>();
                    foreach (var resource in this.spriteSheet.Resources.Values)
                    {
                        if (folderDictionary.ContainsKey(resource.Name))
                        {
                            // Add to packer
                            var fullPath = folderDictionary[resource.Name];
                            folderImages.Add(fullPath);
                            // Moving a known sprite out of spriteXml and folderDictionary leaves
                            // only new files in both.
                            spriteXml.Remove(fullPath);
                            folderDictionary.Remove(resource.Name);
                        }
                        else
                        {
                            // remove resource
                            missingResources.Add(resource);
                        }
                    }

                    if (missingResources.Count > 0)
                    {
                        foreach (var spriteResource in missingResources)
                        {
                            this.DeleteSprite(spriteResource);
                        }

                        this.ShowMissingWarning(missingResources);
                    }
                }
                else
                {
                    // A model without a resource collection adds every new file without asking.
                    continueExecution = false;
                }
            }

            // If there are pending sprites, we can ignore it
            if (spriteXml.Count > 0)
            {
                // With continueExecution false the question is skipped and the new files are
                // added.
                if (!continueExecution || this.ShowNewSpritesQuestion(folderDictionary.Keys.ToList()))
                {
                    this.Static = false;
                    foreach (var missingResource in spriteXml)
                    {
                        folderImages.Add(missingResource);
                    }
                }
                else
                {
                    foreach (var missingResource in spriteXml)
                    {
                        // Declined new files are deleted from the sprite folder.
                        File.Delete(missingResource);
                    }
                }
            }

            // Static sheets keep their current resources and rectangles without repacking.
            if (this.spriteSheet.Static)
            {
                // Is static. Nothing to do
                return this.spriteSheet.Resources.Values.ToList();
            }            

            // Pack the images
            var assetProfile = this.spriteSheet.Profiles[0] as SpriteSheetProfileModel;
            Dictionary<string, SpriteSheetResource> resources = null;
            int width = 0;
            int height = 0;
            // Packs the kept image paths with the profile's power-of-two and square options and
            // the sheet's size, padding and order settings. The resource dictionary and the atlas
            // width and height come back through the ref parameters.
            var imageStatus = this.packer.Pack(folderImages, assetProfile.RequiresPowerOfTwo, assetProfile.ForceSquare, 
                this.spriteSheet.MaxWidth, this.spriteSheet.MaxHeight, this.spriteSheet.Padding, this.spriteSheet.KeepOrder, 
                ref resources, ref width, ref height);

            // Store parts for rendering
            this.spriteSheet.Status = imageStatus;
            this.spriteSheet.Resources = resources;

            if (this.spriteSheet.Profiles.Count > 0)
            {
                this.spriteSheet.Width = width;
                this.spriteSheet.Height = height;
            }

            // When the packer returns no resources, a plain list named after the kept files is
            // built with indices 0..n-1.
            if (resources != null)
            {
                result = resources.Values.ToList();
            }
            else
            {
                // No sprite used
                result = new List<SpriteSheetResource>();
                int index = 0;
                foreach (var spritePath in folderImages)
                {
                    var spriteResource = new SpriteSheetResource()
                    {
                        Index = index++,
                        Name = System.IO.Path.GetFileNameWithoutExtension(spritePath)
                    };

                    result.Add(spriteResource);
                }
            }

            return result;
        }

        #region Show messages

        /// <summary>
        /// Asks whether files found in the folder but not in the sheet should be added. The
        /// parameter holds sprite names, one line each when there are several. Returns true without
        /// a dialog while ignoreNewElements is set.
        /// </summary>
        private bool ShowNewSpritesQuestion(List<string> folderDictionary)
        {
            if (ignoreNewElements)
            {
                return true;
            }

            string title;
            var addMessage = new StringBuilder();
            if (folderDictionary.Count == 1)
            {
                title = "Add new sprite?";
                addMessage.Append("The sprite '");
                addMessage.Append(folderDictionary[0]);
                addMessage.AppendLine("' has been added.");
                addMessage.AppendLine();
                addMessage.AppendLine("Do you want to add it to this sprite sheet?");
            }
            else
            {
                title = "Add new sprites?";
                addMessage.AppendLine("The sprites");
                addMessage.AppendLine();
                for (int i = 0; i < folderDictionary.Count; i++)
                {
                    addMessage.Append("'");
                    addMessage.Append(folderDictionary[i]);
                    addMessage.AppendLine("'");
                }

                addMessage.AppendLine();
                addMessage.AppendLine("have been added.");
                addMessage.AppendLine();
                addMessage.AppendLine("Do you want to add them to this sprite sheet?");
            }

            var md = new Gtk.MessageDialog(this.Toplevel as Gtk.Window,
                DialogFlags.DestroyWithParent, MessageType.Info, ButtonsType.YesNo, addMessage.ToString());
            md.Title = title;
            // Run blocks until the user answers; only Yes counts as acceptance.
            var result = (ResponseType)md.Run();
            md.Destroy();

            return result == ResponseType.Yes;
        }

        /// <summary>
        /// Tells the user which sprites lost their image files; the resources are already removed
        /// by then.
        /// </summary>
        private void ShowMissingWarning(List<SpriteSheetResource> missingResources)
        {
            var missingMessage = new StringBuilder();
            if (missingResources.Count == 1)
            {
                missingMessage.Append("The sprite '");
                missingMessage.Append(missingResources[0].Name);
                missingMessage.Append("' has been removed outside the visual editor.");
            }
            else
            {
                missingMessage.AppendLine("The sprites");
                missingMessage.AppendLine();
                for (int i = 0; i < missingResources.Count; i++)
                {
                    missingMessage.Append("'");
                    missingMessage.Append(missingResources[i].Name);
                    missingMessage.AppendLine("'");
                }

                missingMessage.AppendLine();
                missingMessage.Append("have been removed outside the visual editor");
            }

            var md = new Gtk.MessageDialog(this.Toplevel as Gtk.Window,
                DialogFlags.DestroyWithParent, MessageType.Warning, ButtonsType.Close, missingMessage.ToString());
            md.Title = "Removed sprites";
            md.Run();
            md.Destroy();
        }

        #endregion Show messages

        #endregion Refresh

        #region TexturePacker

        /// <summary>
        /// Lets the user pick several png, jpeg or bmp files and copies each through AddFile. A
        /// refresh is sent only if at least one file was copied.
        /// </summary>
        protected void OnImportButtonClicked(object sender, EventArgs e)
        {
            var changed = false;
            var fileChooser = new FileChooserDialog(
                "Select one or more files to add",
                (Gtk.Window)this.Toplevel,
                FileChooserAction.Open);
            fileChooser.AddButton("Cancel", ResponseType.Cancel);
            fileChooser.AddButton("Open", ResponseType.Ok);
            fileChooser.SelectMultiple = true;

            var fileFilter = new FileFilter();
            fileFilter.AddMimeType("image/png");
            fileFilter.AddMimeType("image/jpeg");
            fileFilter.AddMimeType("image/bmp");
            fileFilter.AddPattern("*.jpg");
            fileFilter.AddPattern("*.png");
            fileFilter.AddPattern("*.bmp");
            fileChooser.Filter = fileFilter;

            // The file list is checked for null and emptiness before it is looped over.
            if (fileChooser.Run() == (int)ResponseType.Ok
                && FileChooserHelper.GetFilenames(fileChooser) != null
                && FileChooserHelper.GetFilenames(fileChooser).Length > 0)
            {
                foreach (var file in FileChooserHelper.GetFilenames(fileChooser))
                {
                    if (string.IsNullOrEmpty(file))
                    {
                        continue;
                    }

                    changed |= this.AddFile(file);                    
                }
            }

            fileChooser.Destroy();

            if (changed)
            {
                MessengerService.Send(this.refreshMessage);
            }
        }

        /// <summary>
        /// Imports a TexturePacker XML atlas. If the sheet already has sprites, the user must
        /// confirm, and the existing sprites and their files are deleted first.
        /// </summary>
        protected void OnImportClicked(object sender, EventArgs e)
        {
            // Get TexturePacker file
            string xmlPath = this.GetTexturePackerFile();

            if(string.IsNullOrEmpty(xmlPath))
            {
                return;
            }

            // Show warning
            if (this.spriteSheet.Resources.Count > 0)
            {
                if (!this.ShowImportQuestion(xmlPath))
                {
                    return;
                }

                // Clear current texture
                this.ClearSprites();
            }

            // Import 
            this.ImportTexturePacker(xmlPath);
        }

        /// <summary>
        /// Returns the chosen XML path, or null when the dialog is cancelled.
        /// </summary>
        private string GetTexturePackerFile()
        {
            string xmlPath = null;
            var fileChooser = new FileChooserDialog(
                "Select TexturePacker XML file",
                (Gtk.Window)this.Toplevel,
                FileChooserAction.Open);
            fileChooser.AddButton("Cancel", ResponseType.Cancel);
            fileChooser.AddButton("Open", ResponseType.Ok);

            fileChooser.SelectMultiple = false;
            var fileFilter = new FileFilter();
            fileFilter.AddPattern("*.xml");
            fileChooser.Filter = fileFilter;

            if (fileChooser.Run() == (int)ResponseType.Ok)
            {
                xmlPath = fileChooser.Filename;
            }

            fileChooser.Destroy();

            return xmlPath;
        }

        /// <summary>
        /// Values are copied into a list first because DeleteSprite removes entries from the
        /// collection being walked.
        /// </summary>
        private void ClearSprites()
        {
            var resources = new List<SpriteSheetResource>();
            foreach (var resource in this.spriteSheet.Resources.Values)
            {
                resources.Add(resource);
            }

            foreach (var resource in resources)
            {
                this.DeleteSprite(resource);
            }

            this.spriteSheet.Resources.Clear();
        }

        private bool ShowImportQuestion(string xmlPath)
        {
            string fileName = System.IO.Path.GetFileName(xmlPath);
            string addMessage = $"Importing {fileName} will remove the previous sprites. Do you want to continue?";

            var md = new Gtk.MessageDialog(this.Toplevel as Gtk.Window,
                DialogFlags.DestroyWithParent, MessageType.Info, ButtonsType.YesNo, addMessage);
            md.Title = $"Import {System.IO.Path.GetFileName(xmlPath)}?";
            var result = (ResponseType)md.Run();
            md.Destroy();

            return result == ResponseType.Yes;
        }

        /// <summary>
        /// Reads the atlas description, adds one resource per sprite with its atlas rectangle, and
        /// saves each region of the atlas bitmap as a PNG in the sprite folder. The sheet is then
        /// marked Static, so Pack keeps these rectangles instead of repacking.
        /// </summary>
        private void ImportTexturePacker(string xmlPath)
        {
            TexturePackerModel atlas = null;
            using (var stream = File.OpenRead(xmlPath))
            {
                try
                {
                    // A parse failure shows an error dialog and leaves atlas null, which ends the
                    // import before any change.
                    atlas = SerializationService.Deserialize<TexturePackerModel>(stream, SerializationType.XML);
                }
                catch (Exception)
                {
                    this.ShowTexturePackerError();
                }
            }

            if (atlas == null)
            {
                return;
            }

            // The atlas image path is read relative to the XML file's folder. If that image is
            // missing, no sprites are added, but a refresh is still sent.
            string bitmapPath = FileUtils.PathCombine(System.IO.Path.GetDirectoryName(xmlPath), atlas.ImagePath);
            if (File.Exists(bitmapPath))
            {
                var atlasBitmap = new System.Drawing.Bitmap(bitmapPath);
                int index = 0;
                foreach (var sprite in atlas.Sprites)
                {
                    // resource
                    var rectangle = new WaveEngine.Common.Math.Rectangle(sprite.X, sprite.Y, sprite.Width, sprite.Height);
                    string spriteName = System.IO.Path.GetFileNameWithoutExtension(sprite.Name);
                    var resource = new SpriteSheetResource()
                    {
                        Index = index++,
                        Name = spriteName,
                        Rectangle = rectangle
                    };
                    this.spriteSheet.Resources.Add(spriteName, resource);

                    // Add sprite and copy content including alpha
                    var crop = new System.Drawing.Rectangle(sprite.X, sprite.Y, sprite.Width, sprite.Height);
                    // Clone keeps the atlas pixel format, so the cropped image keeps its alpha.
                    var img = atlasBitmap.Clone(crop, atlasBitmap.PixelFormat);
                    string cropedImage = FileUtils.PathCombine(this.spriteSheetDirectory, string.Format("{0}.png", spriteName));

                    img.Save(cropedImage);
                }

                this.Static = true;
                this.spriteSheet.Width = atlas.Width;
                this.spriteSheet.Height = atlas.Height;
            }

            // Send message to refresh texture
            MessengerService.Send(this.refreshMessage);
        }

        private void ShowTexturePackerError()
        {
            var md = new Gtk.MessageDialog(this.Toplevel as Gtk.Window,
                DialogFlags.Modal, MessageType.Error, ButtonsType.Cancel, "Error loading Texturepacker File");
            md.Run();
            md.Destroy();
        }

        #endregion TexturePacker
    }
}
