using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEditor.DockPanels;
using WaveEditor.GTKUtils.Dialogs;
using WaveEditor.GTKUtils.Widgets;
using WaveEditor.Viewport;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework.Services;
using WaveEngine.Tests.Editor;
using Xunit;
using static WaveEngine.Tests.Editor.EditorWindow;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// The editor's main window (the collection's one window and project): the asset rows of
    /// Entity Details pick a texture for a sprite and a model for a mesh, and undo. The test
    /// removes the entities it added, as the other tests of the window expect the project's one
    /// entity. (The engine's tests that run before the window in this process leave their
    /// services registered ahead of its game's, so what its viewport loads and draws is checked
    /// in the viewport's own domain, in <see cref="LightsAndMaterialFilesTests"/>.)
    /// </summary>
    [Collection("EditorWindow")]
    public class AssetRowsTests
    {
        private readonly MainWindowFixture fixture;

        public AssetRowsTests(MainWindowFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TheAssetRowsPickATextureForASpriteAndAModelForAMeshAndTheChangesUndo()
        {
            AssetVM slab = Import("slab.gltf");
            Import("plank.gltf");
            Send(new LoadAssetMessage(slab, new Vector2(10, 10)));
            Send(new CreateSpriteMessage());
            var sprite = Scene().EntityManager.Find("sprite").FindComponent<Sprite>();
            var mesh = Scene().EntityManager.Find("slab").FindComponent<MeshComponent>();

            this.PickInRow("sprite", "TexturePath", "slab_0.png");
            string texturePath = sprite.TexturePath;
            this.PickInRow("slab", "ModelPath", "plank.gltf");
            string modelPath = mesh.ModelPath;

            // The undo sets the value on the game's next frame.
            Activate(this.fixture.Window, "_Edit", "_Undo");
            Pump(300);
            string undoneModel = mesh.ModelPath;
            Activate(this.fixture.Window, "_Edit", "_Undo");
            Pump(300);
            string undoneTexture = sprite.TexturePath;
            this.Remove("sprite", "slab");

            Assert.Equal("Content/slab_Textures/slab_0.png.wpk", texturePath);
            Assert.Equal("plank.gltf.wpk", modelPath);
            Assert.Equal("slab.gltf.wpk", undoneModel);
            Assert.Null(undoneTexture);
        }

        /// <summary>
        /// Selects the row of an asset in the asset picker and releases the mouse button on it.
        /// </summary>
        internal static void Pick(FloatingExplorerDialog explorer, string name)
        {
            var tree = Descendants(explorer).OfType<TreeView>().Single();
            TreePath row = null;
            tree.Model.Foreach((model, path, iter) =>
            {
                row = (string)model.GetValue(iter, 1) == name ? path.Copy() : row;
                return row != null;
            });
            tree.SetCursor(row, null, false);
            var release = Gdk.EventHelper.New(Gdk.EventType.ButtonRelease);
            System.Runtime.InteropServices.Marshal.WriteIntPtr(release.Handle, IntPtr.Size, tree.BinWindow.Handle);
            tree.ProcessEvent(release);
        }

        private static AssetVM Import(string name)
        {
            Task<AssetVM> imported = HandMadeGltf.Import(name);
            RunUntil(() => imported.IsCompleted);
            return imported.Result;
        }

        private static void Send<T>(T message)
            where T : WaveEditor.Core.Services.Interfaces.IMessage
        {
            WaveEditorServices.MessengerService.Send(message);
            Pump(300);
        }

        private static void Pump(int milliseconds)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            RunUntil(() => DateTime.UtcNow > until);
        }

        private static EditorScene Scene()
        {
            return WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();
        }

        /// <summary>
        /// Selects an entity and picks an asset through the asset row of its Entity Details.
        /// </summary>
        private void PickInRow(string entity, string row, string asset)
        {
            Send(new SelectEntityMessage(new List<string> { entity }));
            var details = this.fixture.Panel<EntityDetails>();
            RunUntil(() => Descendants(details).OfType<Label>().Any(l => l.Text == row));
            WhenShown<FloatingExplorerDialog>(explorer => Pick(explorer, asset));
            Row(details, row).OfType<IconTextButton>().Single().Click();
            RunUntil(() => !Window.ListToplevels().OfType<FloatingExplorerDialog>().Any(d => d.Visible));
            Rethrow();
            Pump(100);
        }

        private void Remove(params string[] names)
        {
            Send(new SelectEntityMessage(names.ToList()));
            Send(new RemoveSelectedEntityMessage());
        }
    }
}
