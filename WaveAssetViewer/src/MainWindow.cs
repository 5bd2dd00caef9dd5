using System;
using System.IO;
using System.Threading.Tasks;
using Gtk;
using WaveAssetViewer.GTK.Widgets;
using WaveAssetViewer.WaveIntegration;
using WaveEditor.Core;
using WaveEditor.Core.Helpers;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Messages.AssetViewer;
using WaveEditor.Core.Shared.Messages.Global;
using WaveEditor.Core.ViewModels;
using WaveEditor.Exporter.Utils;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;

namespace WaveAssetViewer
{
    /// <summary>
    /// The viewer's window: the asset shown by the game, the bar that fits its type under it, and
    /// beside it the asset's properties and its export profile. The project is loaded once the
    /// game runs; a change of a property (or a <see cref="RefreshAssetViewerMessage"/>) writes the
    /// asset's info file, exports the asset again and shows the new result. Closing the window
    /// renders the asset's thumbnail into its info file, which the editor reads once the viewer
    /// has ended.
    /// </summary>
    public class MainWindow : Gtk.Window
    {
        private readonly string projectPath;

        private readonly string infoPath;

        private readonly GameWidget viewport;

        private readonly VBox barBox;

        private readonly Label textLabel;

        private readonly VBox sideBox;

        private readonly PropertyPanel assetPanel;

        private readonly PropertyPanel profilePanel;

        private Viewport.Game game;

        private SpriteListWidget spriteList;

        private AssetModel model;

        private ExportResult result;

        public MainWindow(string[] args)
            : base(WindowType.Toplevel)
        {
            this.projectPath = args[0];
            this.infoPath = args[1];
            this.Title = string.Format("{0} - Asset Viewer", System.IO.Path.GetFileNameWithoutExtension(this.infoPath));
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.SetDefaultSize(1000, 600);

            this.viewport = new GameWidget() { WidthRequest = 400, HeightRequest = 300 };
            this.barBox = new VBox();
            this.textLabel = new Label();
            var viewBox = new VBox(false, 2);
            viewBox.PackStart(this.viewport, true, true, 0);
            viewBox.PackStart(this.barBox, false, false, 0);
            viewBox.PackStart(this.textLabel, false, false, 0);

            this.assetPanel = new PropertyPanel();
            this.profilePanel = new PropertyPanel();
            this.sideBox = new VBox(false, 6);
            this.sideBox.PackStart(this.assetPanel, false, false, 0);
            this.sideBox.PackStart(this.profilePanel, false, false, 0);
            var scrolled = new ScrolledWindow() { WidthRequest = 360 };
            scrolled.AddWithViewport(this.sideBox);

            var paned = new HPaned();
            paned.Pack1(viewBox, true, false);
            paned.Pack2(scrolled, false, false);
            this.Add(paned);
            paned.ShowAll();

            // The project and the asset wait for the game, which the viewport starts once shown.
            this.viewport.Initialized += (sender, game) =>
            {
                this.game = game;
                this.OnStart();
            };

            var messenger = WaveEditorServices.MessengerService;
            messenger.Register<RefreshAssetViewerMessage>(this, (m) => Application.Invoke(async (s, e) => await this.Refresh()), true);
            messenger.Register<TextMessage>(this, (m) => Application.Invoke((s, e) => this.textLabel.Text = m.Text), true);
            messenger.Register<PropertyMaskMessage>(this, (m) => Application.Invoke((s, e) => this.assetPanel.Mask = m.Mask), true);
            messenger.Register<UserPromptMessage>(this, (m) => Application.Invoke((s, e) => this.ShowPrompt(m)), true);

            this.DeleteEvent += this.OnDeleteEvent;
        }

        private async void OnStart()
        {
            await WaveEditorServices.ProjectService.LoadProject(this.projectPath, false);

            // The load logs its error and leaves no project: there is nothing to export then.
            if (WaveEditorServices.ProjectService.CurrentProject == null)
            {
                return;
            }

            await this.Export();

            Application.Invoke(async (s, e) =>
            {
                this.model = this.result.AssetInfo;
                if (this.model?.Asset == null)
                {
                    return;
                }

                // The bars are made before the asset is shown: its scene sends them its animation.
                this.ShowProperties(this.model.Asset);
                if (this.spriteList != null)
                {
                    await this.Refresh();
                }
                else
                {
                    this.game.ShowAsset(this.result);
                }
            });
        }

        /// <summary>
        /// Shows the asset's properties and its first export profile, and the bar of its type.
        /// </summary>
        private void ShowProperties(AssetElement asset)
        {
            this.assetPanel.CurrentInstance = new SimpleObjectVM(asset, null);
            this.profilePanel.CurrentInstance = new SimpleObjectVM(asset.Profiles[0], null);
            this.assetPanel.PropertyChanged += async (s, e) => await this.Refresh();
            this.profilePanel.PropertyChanged += async (s, e) => await this.Refresh();

            Widget bar = null;
            if (asset is ModelAssetModel modelAsset)
            {
                var modelBar = new ModelBar() { Asset = modelAsset };
                modelBar.Init(this.assetPanel);
                bar = modelBar;
            }
            else if (asset is SpriteSheetModel spriteSheet)
            {
                var spriteSheetBar = new SpriteSheetBar() { Asset = spriteSheet };
                spriteSheetBar.Init(this.game);
                bar = spriteSheetBar;
                this.spriteList = new SpriteListWidget();
                this.sideBox.PackStart(this.spriteList, true, true, 0);
                this.spriteList.Show();
            }
            else if (asset is SoundModel sound)
            {
                var soundBar = new SoundBar() { Asset = sound };
                soundBar.Init(this.game);
                bar = soundBar;
            }
            else if (asset is CubeMapModel cubeMap)
            {
                var cubeMapWidget = new CubeMapWidget() { Asset = cubeMap, AssetPath = this.result.AssetPath };
                cubeMapWidget.Init(this.game);
                cubeMapWidget.PropertyChanged += async (s, e) => await this.Refresh();
                this.sideBox.PackStart(cubeMapWidget, false, false, 0);
                cubeMapWidget.Show();
            }

            if (bar != null)
            {
                this.barBox.PackStart(bar, false, false, 0);
                bar.Show();
            }
        }

        /// <summary>
        /// Writes the info file, exports the asset again and shows the result; a sprite sheet is
        /// packed again first.
        /// </summary>
        private async Task Refresh()
        {
            if (this.spriteList != null)
            {
                await this.spriteList.RefreshAsync((SpriteSheetModel)this.model.Asset, this.infoPath);
            }

            WaveEditorServices.SerializationService.Serialize(this.infoPath, this.model);
            await this.Export();
            Application.Invoke((s, e) => this.game.ShowAsset(this.result));
        }

        /// <summary>
        /// Exports the asset into the project's exported assets, where the editor exports it.
        /// </summary>
        private async Task Export()
        {
            var projectService = WaveEditorServices.ProjectService;
            string folder = FileUtils.GetRelativePath(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(this.infoPath)), null);
            string exportPath = FileUtils.PathCombine(projectService.TempWPKDirectory, folder);
            this.result = await WaveEditorServices.ExportService.ExportFile(this.infoPath, exportPath, ProjectService.Platform, null, false, projectService.AssetFolder.FullPath, projectService.IntermediateDirectory);
        }

        private void ShowPrompt(UserPromptMessage message)
        {
            var type = (MessageType)Enum.Parse(typeof(MessageType), message.Type.ToString());
            var dialog = new MessageDialog(this, DialogFlags.DestroyWithParent, type, ButtonsType.Ok, false, "{0}", message.Message) { Title = message.Title };
            dialog.Run();
            dialog.Destroy();
        }

        /// <summary>
        /// Keeps the window until the asset's thumbnail is in its info file, then ends.
        /// </summary>
        private async void OnDeleteEvent(object sender, DeleteEventArgs args)
        {
            args.RetVal = true;
            if (this.model != null)
            {
                var sheet = this.model.Asset as SpriteSheetModel;
                if (this.result.Success && this.result.Outputs.Count > 0 && (sheet == null || sheet.Resources?.Count > 0))
                {
                    // Only a shown asset has a scene to draw (a sprite sheet without sprites has no
                    // texture, and its scene nothing). Scenes without a thumbnail give none and the
                    // one the asset has stays.
                    this.model.Thumbnail = await this.game.GetThumbnail() ?? this.model.Thumbnail;
                }

                WaveEditorServices.SerializationService.Serialize(this.infoPath, this.model);
            }

            // The viewport's end disposes the game's application, as the other hosts do.
            Application.Invoke((s, e) =>
            {
                this.viewport.Destroy();
                Application.Quit();
            });
        }
    }
}
