/*
 * Shows one project file or folder as a clickable tile: a scaled icon or thumbnail above an
 * editable name, with drag and drop, selection and a context menu. Setting File calls UpdateFile,
 * which picks the picture from the view-model's type and builds the child widgets, so File must be
 * set before the tile is used. Tiles that share a GroupName are kept in a static dictionary, and
 * selecting one clears the selection of the rest. Clicks, menu items and name edits turn into
 * model changes or messages sent through WaveEditorServices. A double click is detected by a flag
 * that a one-shot 500 ms timer clears.
 */
namespace WaveEditor.Widgets
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Gdk;
    using GLib;
    using Gtk;
    using WaveEditor.Core;
    using WaveEditor.Core.Helpers;
    using FileUtils = WaveEditor.Core.Helpers.FileUtils;
    using WaveEditor.Core.Messages;
    using WaveEditor.Core.Model;
    using WaveEditor.Core.ViewModels;
    using WaveEditor.DockPanels;
    using WaveEditor.GTKUtils.Helpers;
    using WaveEngine.Common.Attributes;
    using WaveEngine.Common.Graphics;
    using WaveEngine.Common.Math;
    using WaveEngine.Framework.Models;
    using WaveEngine.Framework.Models.Assets;
    using Color = Gdk.Color;

    [System.ComponentModel.ToolboxItem(true)]
    public class AssetPreview : EventBox
    {
        /// <summary>
        /// Drag targets shared by every tile as source and as destination. The info values match
        /// TargetType: 0 (String) for the two text targets and 1 (RootWindow) for a drop on the
        /// root window, which HandleSourceDragDataGet checks.
        /// </summary>
        private static TargetEntry[] target_table = new TargetEntry[] {
            new TargetEntry ("STRING", 0, 0),
            new TargetEntry ("text/plain", 0, 0),
            new TargetEntry ("application/x-rootwindow-drop", 0, 1)
        };

        /// <summary>
        /// Maps a group name to the tiles in it, so the Selected setter can deselect siblings. It
        /// is static, which is why the constructor's Destroyed handler removes each tile from every
        /// list.
        /// </summary>
        private static Dictionary<string, List<AssetPreview>> assetCollection = new Dictionary<string, List<AssetPreview>>();

        /// <summary>
        /// Fallback picture for a file whose type matches no branch in UpdateFile.
        /// </summary>
        private static Gdk.Pixbuf defaultTexture;
        private static Gdk.Pixbuf folderIcon;
        private static Gdk.Pixbuf sceneIcon;
        private static Gdk.Pixbuf soundIcon;
        private static Gdk.Pixbuf fontIcon;
        private static Gdk.Pixbuf modelIcon;
        private static Gdk.Pixbuf cubemapIcon;
        private static Gdk.Pixbuf materialIcon;
        private static Gdk.Pixbuf spriteSheetIcon;
        private static Gdk.Pixbuf prefabIcon;
        /// <summary>
        /// Overlay drawn in the bottom-right corner of an asset's icon when the asset is marked as
        /// raw.
        /// </summary>
        private static Gdk.Pixbuf rawStamp;

        /// <summary>
        /// Background colour of a selected tile.
        /// </summary>
        private static Gdk.Color blue = new Color(51, 153, 255);

        /// <summary>
        /// The name entry uses italic while idle and normal style while it has focus for editing.
        /// </summary>
        private static Pango.FontDescription italicFont = new Pango.FontDescription() { Style = Pango.Style.Italic };
        private static Pango.FontDescription normalFont = new Pango.FontDescription() { Style = Pango.Style.Normal };

        private enum TargetType
        {
            String,
            RootWindow
        }

        /// <summary>
        /// Backing field of File. Assigning it directly skips UpdateFile, so the tile's picture and
        /// name are not rebuilt.
        /// </summary>
        public IFileVM file = null;

        private Menu contextMenu;
        private Widget owner;
        /// <summary>
        /// Set by the first left-button release and cleared by DoubleClickTimer after 500 ms. A
        /// second release while it is set counts as a double click.
        /// </summary>
        private bool firstClick;
        private Gtk.Entry entry = null;
        private Gtk.Image image = null;

        // Selection
        private bool selected;
        private string groupName = null;

        /// <summary>
        /// Loads the shared icons once per process from resource files under the application base
        /// directory. Every tile uses these pixbufs directly or as the source of a scaled copy.
        /// </summary>
        static AssetPreview()
        {
            folderIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/folder.png")));
            sceneIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/scene.png")));
            soundIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/sound.png")));
            fontIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/font.png")));
            modelIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/model3d.png")));
            cubemapIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/cubeMap.png")));
            materialIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/material.png")));
            spriteSheetIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/spriteSheet.png")));
            prefabIcon = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/prefab.png")));
            rawStamp = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/raw.png")));

            defaultTexture = PixbufHelper.GetPixbuf(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileUtils.GetResourcePath("Preview/unknown.png")));
        }

        public IFileVM File
        {
            get
            {
                return this.file;
            }

            // Rebuilds the tile's picture, name entry and drop handling from the new value.
            set
            {
                this.file = value;
                this.UpdateFile();
            }
        }

        public string GroupName
        {
            get
            {
                return this.groupName;
            }

            // Adds the tile to the named group's list and creates the list on first use. Assigning
            // the current non-empty name again returns early, so the tile is not added to the same
            // list twice.
            set
            {
                if (!string.IsNullOrEmpty(this.groupName))
                {
                    if (this.groupName.Equals(value))
                    {
                        return;
                    }
                }

                this.groupName = value;
                if (AssetPreview.assetCollection.ContainsKey(this.groupName))
                {
                    AssetPreview.assetCollection[this.groupName].Add(this);
                }
                else
                {
                    AssetPreview.assetCollection.Add(this.groupName, new List<AssetPreview>() { this });
                }
            }
        }

        public bool Selected
        {
            get
            {
                return this.selected;
            }

            // Setting false only clears the background. Setting true paints it blue, makes this
            // tile AssetDetails.CurrentAssetPreview and sets Selected to false on every other tile
            // in the same group. Because the false branch never loops, the deselection does not
            // cascade further.
            set
            {
                this.selected = value;

                if (!this.selected)
                {
                    this.ModifyBg(Gtk.StateType.Normal);
                }
                else
                {
                    this.ModifyBg(Gtk.StateType.Normal, blue);

                    AssetDetails.CurrentAssetPreview = this;
                    if (!string.IsNullOrEmpty(this.groupName) && AssetPreview.assetCollection.ContainsKey(this.groupName))
                    {
                        foreach (var item in AssetPreview.assetCollection[this.groupName])
                        {
                            if (item != this)
                            {
                                item.Selected = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the stamp onto a copy of the icon, so the shared static pixbuf stays untouched.
        /// The stamp's top-left goes at (icon width minus stamp width, icon height minus stamp
        /// height). For a 128x128 icon and a 32x32 stamp that is (96, 96). Scale 1 with offset (x,
        /// y) draws it unscaled at that corner, and alpha 255 composites at full opacity.
        /// </summary>
        private static Pixbuf CreateIconWithStamp(Pixbuf icon, Pixbuf stamp)
        {
            Pixbuf mixPixbuf = icon.Copy();

            int x = mixPixbuf.Width - stamp.Width;
            int y = mixPixbuf.Height - stamp.Height;

            stamp.Composite(mixPixbuf, x, y, AssetPreview.rawStamp.Width, AssetPreview.rawStamp.Height, x, y, 1, 1, InterpType.Bilinear, 255);
            return mixPixbuf;
        }

        /// <summary>
        /// maxDimension sets the tile's width and the image height. The extra 20 pixels of height
        /// leave room for the name entry below the image.
        /// </summary>
        public AssetPreview(Widget owner, int maxDimension)
        {
            this.owner = owner;
            this.WidthRequest = maxDimension;
            this.HeightRequest = maxDimension + 20;

            // Any tile can start a drag with the left or right button, offering copy or move.
            Gtk.Drag.SourceSet(this, ModifierType.Button1Mask | ModifierType.Button3Mask, target_table, Gdk.DragAction.Copy | Gdk.DragAction.Move);
            this.DragDataGet += this.HandleSourceDragDataGet;
            // Drops the tile from all group lists when the widget is destroyed, so the static
            // dictionary does not keep it alive or try to deselect it.
            this.Destroyed += (s, e) =>
            {
                foreach (var list in AssetPreview.assetCollection.Values)
                {
                    list.Remove(this);
                }
            };
        }

        /// <summary>
        /// Chooses the picture in order of precedence. Folders, scenes and prefabs get fixed icons.
        /// Assets and materials use the model's thumbnail when there is one, otherwise an icon for
        /// their type. An asset marked as raw then gets the raw stamp on top of whatever was
        /// chosen. Any other type keeps defaultTexture.
        /// </summary>
        private void UpdateFile()
        {
            Pixbuf icon = AssetPreview.defaultTexture;

            if (this.file is AssetFolderVM)
            {
                icon = AssetPreview.folderIcon;
            }
            else if (this.file is SceneVM)
            {
                icon = AssetPreview.sceneIcon;
            }
            else if (this.file is AssetVM)
            {
                AssetVM assetVM = this.file as AssetVM;

                // A stored thumbnail wins over every type icon, so the type checks below run only
                // when it is null.
                var assetPreview = assetVM.Model.Thumbnail;

                if (assetPreview != null)
                {
                    icon = PixbufHelper.FromColorArray(assetPreview);
                }
                else if (assetVM.Asset is SpriteSheetModel)
                {
                    icon = AssetPreview.spriteSheetIcon;
                }
                else if (assetVM.Asset is TextureModel)
                {
                    icon = AssetPreview.spriteSheetIcon;
                }
                else if (assetVM.Asset is CubeMapModel)
                {
                    icon = AssetPreview.cubemapIcon;
                }
                else if (assetVM.Asset is SoundModel)
                {
                    icon = AssetPreview.soundIcon;
                }
                else if (assetVM.Asset is FontModel)
                {
                    // Fonts get a rendered thumbnail in their own typeface. The text colour
                    // follows the ColorTheme preference, and a theme outside Dark and Light keeps
                    // the initial value.
                    WaveEngine.Common.Graphics.Color fontColor = new WaveEngine.Common.Graphics.Color(0xD7);

                    switch ((GeneralDataModel.Themes)WaveEditorServices.ConfigurationService.GetPreferenceProperty("ColorTheme"))
                    {
                        case GeneralDataModel.Themes.Dark:
                            fontColor = new WaveEngine.Common.Graphics.Color(0xD7);
                            break;
                        case GeneralDataModel.Themes.Light:
                            fontColor = new WaveEngine.Common.Graphics.Color(0x5A);
                            break;
                    }

                    icon = new Gdk.Pixbuf(WaveEditorServices.FontService.GetFontThumbnail(this.file.FullPath, PixbufHelper.ThumbnailSize, fontColor, PixbufHelper.ThumbnailSize, PixbufHelper.ThumbnailSize));
                }
                else if (assetVM.Asset is ModelAssetModel)
                {
                    icon = AssetPreview.modelIcon;
                }

                // The stamp is applied after any of the branches above, thumbnails included.
                if (assetVM.AsRaw)
                {
                    icon = CreateIconWithStamp(icon, rawStamp);
                }
            }
            else if (this.file is PrefabVM)
            {
                icon = AssetPreview.prefabIcon;
            }
            else if (this.file is MaterialVM)
            {
                MaterialVM materialVM = this.file as MaterialVM;
                var materialPreview = materialVM.Model.Thumbnail;

                if (materialPreview != null)
                {
                    icon = PixbufHelper.FromColorArray(materialPreview);
                }
                else
                {
                    icon = AssetPreview.materialIcon;
                }
            }

            // Image on top, editable name below. The entry starts italic, and the focus handlers
            // switch it between fonts.
            VBox box = new VBox();
            this.Add(box);

            this.image = new Gtk.Image(this.ScaleTexture(icon, this.WidthRequest));
            box.PackStart(this.image, true, true, 0);

            this.entry = new Entry()
            {
                Text = this.file.NameWithoutExtension,
                WidthRequest = this.WidthRequest,
                HeightRequest = this.Allocation.Height - this.image.Allocation.Height,
                HasFrame = false,
                Xalign = 0.5f,
                IsEditable = true,
            };

            // Enter and losing focus both commit the rename through RenameAsset.
            this.entry.Activated += this.entry_Activated;
            this.entry.FocusInEvent += this.entry_FocusInEvent;
            this.entry.FocusOutEvent += this.entry_FocusOutEvent;

            box.PackEnd(this.entry, true, true, 0);

            this.entry.ModifyFont(italicFont);

            this.CanFocus = true;

            this.TooltipText = this.file.Name;

            // Only folders accept drops. A dropped tile's file Id arrives as text, and the folder
            // asks for the move by message instead of moving the file itself.
            if (this.file is AssetFolderVM)
            {
                Gtk.Drag.DestSet(this, DestDefaults.All, target_table, Gdk.DragAction.Copy | Gdk.DragAction.Move);
                this.DragDataReceived += (s, e) =>
                {
                    // Format 8 means 8-bit text data. Anything else finishes the drag as failed.
                    if (e.SelectionData.Length >= 0 && e.SelectionData.Format == 8)
                    {
                        // Dropping a folder onto itself is ignored but still reported as a
                        // successful drop, so the drag ends normally.
                        if (e.SelectionData.Text != this.file.Id)
                        {
                            WaveEditorServices.MessengerService.Send<MoveAssetMessage>(new MoveAssetMessage(e.SelectionData.Text, this.file as AssetFolderVM));
                        }

                        Gtk.Drag.Finish(e.Context, true, false, e.Time);
                    }
                    else
                    {
                        Gtk.Drag.Finish(e.Context, false, false, e.Time);
                    }
                };
            }
        }

        /// <summary>
        /// Supplies the drag payload. Text targets get the file Id, which a folder tile's drop
        /// handler reads. A drop on the root window is only logged.
        /// </summary>
        private void HandleSourceDragDataGet(object sender, DragDataGetArgs args)
        {
            if (args.Info == (uint) TargetType.RootWindow)
            {
                WaveEditorServices.LogService.WriteDebug("Asset Preview debug", "I was dropped on the rootwin");
            }
            else
            {
                args.SelectionData.Text = this.file.Id;
            }
        }

        /// <summary>
        /// Handles clicks on release. Left button: the first release selects the tile, announces it
        /// and starts the 500 ms window, and a second release inside that window opens the item by
        /// type. Right button: selects the tile and shows the context menu. Returning true stops
        /// the event from propagating to parent widgets.
        /// </summary>
        protected override bool OnButtonReleaseEvent(EventButton evnt)
        {
            this.GrabFocus();

            if (evnt.Button == 1)
            {
                if (!this.firstClick)
                {
                    this.firstClick = true;
                    // DoubleClickTimer returns false, so this timeout fires once and then clears
                    // firstClick.
                    GLib.Timeout.Add(500, this.DoubleClickTimer);

                    this.Selected = true;
                    WaveEditorServices.MessengerService.Send<SelectedFileMessage>(new SelectedFileMessage(this.file));
                }
                else
                {
                    // Open the asset Viewer of the asset with Double Click
                    if (this.file is AssetVM)
                    {
                        this.OpenAssetViewer();
                    }
                    // Open the folder
                    else if (this.file is AssetFolderVM)
                    {
                        AssetFolderVM asset = this.file as AssetFolderVM;
                        // Sent to the owner widget, which is expected to show this folder's
                        // contents.
                        WaveEditorServices.MessengerService.Send<RefreshFolderMessage>(this.owner, new RefreshFolderMessage(asset));
                    }
                    // Open the Scene
                    else if (this.file is SceneVM)
                    {
                        SceneVM scene = this.file as SceneVM;
                        // Opening a scene also clears CurrentPrefab, so RenameAsset treats the
                        // scene, not a prefab, as the open document.
                        WaveEditorServices.ProjectService.CurrentScene = scene;
                        WaveEditorServices.ProjectService.CurrentPrefab = null;
                    }
                    else if (this.file is MaterialVM)
                    {
                        this.OpenMaterialEditor();
                    }
                    else if (this.file is PrefabVM)
                    {
                        PrefabVM prefab = this.file as PrefabVM;
                        WaveEditorServices.ProjectService.CurrentPrefab = prefab;
                    }
                }
            }

            if (evnt.Button == 3)
            {
                this.Selected = true;

                // The menu is built once and reused. Only the sensitivity and check state of the
                // Instantiate and AsRaw items are refreshed on each popup, found by the Name set
                // on them here.
                if (this.contextMenu == null)
                {
                    this.contextMenu = new Menu();

                    MenuItem renameItem = new MenuItem("Rename");
                    renameItem.Activated += (s, e) => this.entry.GrabFocus();

                    MenuItem copyItem = new MenuItem("Copy");
                    copyItem.Activated += (s, e) => this.CopyToClipboard();

                    MenuItem deleteItem = new MenuItem("Delete");
                    deleteItem.Activated += (s, e) => this.Delete();

                    MenuItem instantiateItem = new MenuItem("Instantiate");
                    instantiateItem.Sensitive = false; // By default, its insensitive
                    instantiateItem.Name = "Instantiate";
                    instantiateItem.Activated += (s, e) => this.Instantiate();

                    CheckMenuItem asRawItem = new CheckMenuItem("Marked as raw")
                    {
                        Sensitive = false, // By default, its insensitive
                        Name = "AsRaw",
                    };
                    ((Widget)asRawItem).ButtonPressEvent += (s, e) => this.MarkAsRaw();

                    MenuItem openFileLocationItem = new MenuItem("Open file location");
                    openFileLocationItem.Activated += (s, e) => this.OpenFileLocation();

                    MenuItem copyPathToClipboard = new MenuItem("Copy path to clipboard");
                    copyPathToClipboard.Activated += (s, e) => this.CopyPathToGTKClipboard();

                    this.contextMenu.Add(renameItem);
                    this.contextMenu.Add(copyItem);
                    this.contextMenu.Add(deleteItem);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(instantiateItem);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(asRawItem);
                    this.contextMenu.Add(new SeparatorMenuItem());
                    this.contextMenu.Add(openFileLocationItem);
                    this.contextMenu.Add(copyPathToClipboard);

                    this.contextMenu.ShowAll();
                }

                // Update Instantiate sensitive
                var instantiate = this.contextMenu.Children.Where(e => e.Name == "Instantiate").FirstOrDefault();
                if (instantiate != null)
                {
                    // Prefabs can always be instantiated. Assets can only when their AssetType is
                    // Managed, the same rule Instantiate checks again.
                    bool sensitive = false;
                    if (this.file is PrefabVM)
                    {
                        sensitive = true;
                    }
                    else if (this.file is AssetVM)
                    {
                        sensitive = (this.file as AssetVM).AssetType == AssetType.Managed;
                    }

                    instantiate.Sensitive = sensitive;
                }

                var asRaw = this.contextMenu.Children.Where(e => e.Name == "AsRaw").FirstOrDefault() as CheckMenuItem;
                if (asRaw != null)
                {
                    // Raw marking applies only to assets that are not Native. The check mark
                    // mirrors the asset's current AsRaw value.
                    if (this.file is AssetVM && (this.file as AssetVM).AssetType != AssetType.Native)
                    {
                        asRaw.Sensitive = true;
                        AssetVM assetVM = this.file as AssetVM;
                        asRaw.Active = assetVM.AsRaw;
                    }
                    else
                    {
                        asRaw.Sensitive = false;
                    }
                }

                this.contextMenu.Popup();
            }

            return true;
        }

        /// <summary>
        /// Awaits the external material editor, then asks for an asset project refresh so changes
        /// made there, such as a new thumbnail, are picked up.
        /// </summary>
        private async void OpenMaterialEditor()
        {
            MaterialVM material = this.file as MaterialVM;
            await WaveEditorServices.ProcessService.StartMaterialEditor(material.ParentFolder.FullPath, material.FullPath);

            WaveEditorServices.MessengerService.Send(new RefreshAssetProjectMessage(true));
        }

        private void OpenPrefab()
        {
        }

        public async void OpenAssetViewer()
        {
            AssetVM asset = this.file as AssetVM;

            if (asset.Asset != null)
            {
                await WaveEditorServices.ProcessService.StartAssetViewer(asset.InfoPath);

                WaveEditorServices.MessengerService.Send(new RefreshAssetProjectMessage(true));
            }
            else
            {
                string explorerPath = string.Format("file://{0}", asset.FullPath);
                WaveEditorServices.ProcessService.StartFolder(explorerPath);
            }
        }

        /// <summary>
        /// Returning false removes the GLib timeout after this single call.
        /// </summary>
        private bool DoubleClickTimer()
        {
            this.firstClick = false;
            return false;
        }

        /// <summary>
        /// GrabFocus moves focus from the entry to the tile, which triggers entry_FocusOutEvent and
        /// a second RenameAsset call. The equality check at the top of RenameAsset stops a repeat
        /// once the model's name matches the text.
        /// </summary>
        private void entry_Activated(object sender, EventArgs e)
        {
            this.RenameAsset();
            this.GrabFocus();
        }

        /// <summary>
        /// Editing a name selects the tile first, so the group's other tiles lose their selection.
        /// </summary>
        private void entry_FocusInEvent(object o, FocusInEventArgs args)
        {
            if (!this.Selected)
            {
                this.Selected = true;
            }

            this.entry.ModifyFont(normalFont);
        }

        private void entry_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            this.RenameAsset();

            this.entry.ModifyFont(italicFont);
        }

        /// <summary>
        /// Does nothing when the text equals the current name. Otherwise it writes the name through
        /// the view-model for its type. For a folder it reports old and new names. For a scene or
        /// prefab it sends RenameSceneMessage only when that item is the open document: a scene
        /// counts as open only when no prefab is open. Any exception becomes an error prompt
        /// instead of escaping the event handler.
        /// </summary>
        private void RenameAsset()
        {
            if (this.entry.Text == this.file.NameWithoutExtension)
            {
                return;
            }

            try
            {
                if (this.file is AssetVM)
                {
                    (this.file as AssetVM).NameWithoutExtension = this.entry.Text;
                }
                else if (this.file is AssetFolderVM)
                {
                    AssetFolderVM asset = this.file as AssetFolderVM;
                    var oldName = asset.Name;
                    asset.Name = this.entry.Text;
                    WaveEditorServices.MessengerService.Send<RenameFolderMessage>(new RenameFolderMessage(oldName, asset.Name));
                }
                else if (this.file is SceneVM)
                {
                    SceneVM scene = this.file as SceneVM;
                    var name = scene.NameWithoutExtension;
                    scene.NameWithoutExtension = this.entry.Text;

                    if (WaveEditorServices.ProjectService.CurrentPrefab == null && WaveEditorServices.ProjectService.CurrentScene.Id == scene.Id)
                    {
                        WaveEditorServices.MessengerService.Send<RenameSceneMessage>(new RenameSceneMessage(name, scene.NameWithoutExtension));
                    }
                }
                else if (this.file is PrefabVM)
                {
                    PrefabVM prefab = this.file as PrefabVM;
                    var name = prefab.NameWithoutExtension;
                    prefab.NameWithoutExtension = this.entry.Text;

                    if (WaveEditorServices.ProjectService.CurrentPrefab != null && WaveEditorServices.ProjectService.CurrentPrefab.Id == prefab.Id)
                    {
                        WaveEditorServices.MessengerService.Send<RenameSceneMessage>(new RenameSceneMessage(name, prefab.NameWithoutExtension));
                    }
                }
                else if (this.file is MaterialVM)
                {
                    (this.file as MaterialVM).NameWithoutExtension = this.entry.Text;
                }

                // Announced after every successful rename so views showing the selected file
                // update its name.
                WaveEditorServices.MessengerService.Send<SelectedFileMessage>(new SelectedFileMessage(this.file));
            }
            catch (Exception exception)
            {
                WaveEditorServices.MessengerService.Send<UserPromptMessage>(new UserPromptMessage("Edit name error", exception.Message, UserPromptMessage.MessageType.Error));
            }
        }

        /// <summary>
        /// Copies to the editor's own clipboard service, not the GTK clipboard used by
        /// CopyPathToGTKClipboard.
        /// </summary>
        public void CopyToClipboard()
        {
            if (this.file != null)
            {
                WaveEditorServices.ClipboardService.Copy(this.file);
            }
        }

        /// <summary>
        /// Asks for confirmation with a modal dialog. Run blocks until the user answers. Each file
        /// type deletes itself and then refreshes its parent folder, which is read before Delete is
        /// called. The root asset folder cannot be deleted. The dialog is destroyed whatever the
        /// answer.
        /// </summary>
        private void Delete()
        {
            MessageDialog md = new MessageDialog(
                this.Toplevel as Gtk.Window,
                DialogFlags.DestroyWithParent,
                MessageType.Question,
                ButtonsType.YesNo,
                $"Are you sure that you want permanently delete the selected item?");

            ResponseType result = (ResponseType)md.Run();

            if (result == ResponseType.Yes)
            {
                try
                {
                    if (this.file is AssetVM)
                    {
                        AssetVM asset = this.file as AssetVM;
                        var parentFolder = asset.ParentFolder;
                        asset.Delete();

                        if (parentFolder != null)
                        {
                            WaveEditorServices.MessengerService.Send<RefreshFolderMessage>(new RefreshFolderMessage(parentFolder));
                        }
                    }
                    else if (this.file is PrefabVM)
                    {
                        PrefabVM prefab = this.file as PrefabVM;
                        var parentFolder = prefab.ParentFolder;
                        prefab.Delete();

                        if (parentFolder != null)
                        {
                            WaveEditorServices.MessengerService.Send<RefreshFolderMessage>(new RefreshFolderMessage(parentFolder));
                        }
                    }
                    else if (this.file is MaterialVM)
                    {
                        MaterialVM material = this.file as MaterialVM;
                        var parentFolder = material.ParentFolder;
                        material.Delete();

                        if (parentFolder != null)
                        {
                            WaveEditorServices.MessengerService.Send<RefreshFolderMessage>(new RefreshFolderMessage(parentFolder));
                        }
                    }
                    else if (this.file is AssetFolderVM)
                    {
                        AssetFolderVM asset = this.file as AssetFolderVM;
                        var rootFolder = WaveEditorServices.ProjectService.AssetFolder;
                        // Compares full paths to refuse deleting the project's root asset folder.
                        // Other folders report their name in DeleteFolderMessage.
                        if (asset.FullPath != rootFolder.FullPath)
                        {
                            var name = asset.Name;
                            asset.Delete();
                            WaveEditorServices.MessengerService.Send<DeleteFolderMessage>(new DeleteFolderMessage(name));
                        }
                        else
                        {
                            WaveEditorServices.LogService.WriteInfo(this.GetType().Name, "You can not delete the root directory");
                            WaveEditorServices.MessengerService.Send<UserPromptMessage>(new UserPromptMessage("Fail operation", "You can not delete the root directory", UserPromptMessage.MessageType.Error));
                        }
                    }
                    else if (this.file is SceneVM)
                    {
                        SceneVM scene = this.file as SceneVM;
                        var parentFolder = scene.ParentFolder;
                        scene.Delete();

                        if (parentFolder != null)
                        {
                            WaveEditorServices.MessengerService.Send<RefreshFolderMessage>(new RefreshFolderMessage(parentFolder));
                        }
                    }

                    // If the clipboard service holds the deleted item, matched by Id, it is
                    // cleared so it cannot be pasted later.
                    var clipboard = WaveEditorServices.ClipboardService.Value as IFileVM;
                    if (clipboard != null && this.file.Id == clipboard.Id)
                    {
                        WaveEditorServices.ClipboardService.Clear();
                    }
                }
                catch (Exception exception)
                {
                    WaveEditorServices.MessengerService.Send<UserPromptMessage>(new UserPromptMessage("Fail delete operation", exception.Message, UserPromptMessage.MessageType.Error));
                }
            }

            md.Destroy();
        }

        /// <summary>
        /// Runs on the UI thread and asks for the prefab or managed asset to be loaded at
        /// Vector2.Center. Other file types do nothing.
        /// </summary>
        private void Instantiate()
        {
            WaveEditorServices.UIThreadService.Invoke(() =>
            {
                if (this.file is PrefabVM)
                {
                    WaveEditorServices.MessengerService.Send(new LoadPrefabMessage(this.file as PrefabVM, Vector2.Center));
                }
                else if (this.file is AssetVM)
                {
                    AssetVM asset = this.file as AssetVM;
                    if (asset.AssetType == AssetType.Managed)
                    {
                        WaveEditorServices.MessengerService.Send(new LoadAssetMessage(asset, Vector2.Center));
                    }
                }
            });
        }

        /// <summary>
        /// Posts the work to the GTK main loop. The raw flag is toggled only for an asset with no
        /// dependencies, followed by awaiting UpdateWinfo and refreshing its parent folder.
        /// Otherwise an error prompt explains why.
        /// </summary>
        private void MarkAsRaw()
        {
            Gtk.Application.Invoke(async (a, b) =>
            {
                if (this.file is AssetVM)
                {
                    AssetVM assetVM = this.file as AssetVM;

                    if (!assetVM.HasDependencies)
                    {
                        assetVM.AsRaw = !assetVM.AsRaw;
                        await assetVM.UpdateWinfo();
                        WaveEditorServices.MessengerService.Send(new RefreshFolderMessage(assetVM.ParentFolder));
                    }
                    else
                    {
                        WaveEditorServices.MessengerService.Send(new UserPromptMessage("The Asset has dependencies", "It not possible to mark an asset as raw if it being used by components or materials", UserPromptMessage.MessageType.Error));
                    }
                }
            });
        }

        /// <summary>
        /// Opens the containing folder with the file selected. A null FullPath is only logged.
        /// </summary>
        private void OpenFileLocation()
        {
            string fullPath = this.file.FullPath;
            if (fullPath != null)
            {
                WaveEditorServices.ProcessService.StartFolderWithSelectedFile(fullPath);
            }
            else
            {
                WaveEditorServices.LogService.WriteInfo(this.GetType().Name, "Error with file path" + fullPath);
            }
        }

        /// <summary>
        /// Copies the relative path with backslashes turned into forward slashes. For example,
        /// Textures\wall.png becomes Textures/wall.png.
        /// </summary>
        private void CopyPathToGTKClipboard()
        {
            if (this.file != null)
            {
                string relativePath = this.file.RelativePath;
                relativePath = relativePath.Replace("\\", "/");

                this.GetClipboard(Gdk.Selection.Clipboard).Text = relativePath;
            }
            else
            {
                WaveEditorServices.LogService.WriteInfo(this.GetType().Name, "There isn't a selected folder");
            }
        }

        /// <summary>
        /// Scales to a fixed height of maxDimension and keeps the aspect ratio through integer
        /// arithmetic. For example, a 256x128 texture with maxDimension 96 gives width 256*96/128 =
        /// 192, so the result is 192x96.
        /// </summary>
        private Gdk.Pixbuf ScaleTexture(Gdk.Pixbuf texture, int maxDimension)
        {
            int width = texture.Width * maxDimension / texture.Height;
            return texture.ScaleSimple(width, maxDimension, InterpType.Bilinear);
        }
    }
}
