using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gtk;
using Newtonsoft.Json;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.ViewModels;
using WaveEditor.DockPanels;
using WaveEditor.GTKUtils.Dialogs;
using WaveEditor.GTKUtils.Widgets;
using WaveEditor.Viewport;
using WaveEditor.WaveIntegration;
using WaveEngine.Common.Math;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Components.Graphics3D;
using WaveEngine.Framework;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Tests.Editor;
using Xunit;
using static WaveEngine.Tests.Editor.EditorWindow;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// The editor's main window (the collection's one window, its project, its viewport): a
    /// hand-made glTF imported and dropped into the scene draws with the materials its import
    /// wrote, whose map the materials-map dialog changes; the asset rows of Entity Details pick a
    /// texture for a sprite and a model for a mesh, and undo. Each test removes the entities it
    /// added, as the other tests of the window expect the project's one entity.
    /// </summary>
    [Collection("EditorWindow")]
    public class AssetRowsAndMaterialsMapTests
    {
        private readonly MainWindowFixture fixture;

        public AssetRowsAndMaterialsMapTests(MainWindowFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ADroppedModelDrawsItsColoursAndTextureAndRedrawsWithTheMapTheDialogChanges()
        {
            AssetVM model = Import("tiles.gltf");
            Send(new CreateLightMessage(CreateLightMessage.LightType.Directional));
            Send(new LoadAssetMessage(model, new Vector2(10, 10)));
            Send(new SelectEntityMessage(new List<string>()));

            var drawn = this.Colours();

            // The map row of the dropped entity opens the dialog over its model's materials; the
            // Red row takes Green.wmat through the picker.
            Send(new SelectEntityMessage(new List<string> { "tiles" }));
            var details = this.fixture.Panel<EntityDetails>();
            RunUntil(() => Descendants(details).OfType<Button>().Any(b => b.Label == "< dictionary >"));
            string[] keys = null;
            WhenShown<MaterialsMapDialog>(dialog =>
            {
                var rows = Descendants(dialog).OfType<HBox>().Where(r => r.Children.FirstOrDefault() is ComboBox).ToList();
                keys = rows.Select(r => ((ComboBox)r.Children[0]).ActiveText).ToArray();
                WhenShown<FloatingExplorerDialog>(explorer =>
                {
                    Pick(explorer, "Green.wmat");
                    DialogButton(dialog, "gtk-ok").Click();
                });
                ((IconTextButton)rows.Single(r => ((ComboBox)r.Children[0]).ActiveText == "Red").Children[1]).Click();
            });
            Descendants(details).OfType<Button>().Single(b => b.Label == "< dictionary >").Click();
            Rethrow();
            Send(new SelectEntityMessage(new List<string>()));
            var redrawn = this.Colours();
            string map = string.Join(",", Scene().EntityManager.Find("tiles").FindComponent<MaterialsMap>().Materials.OrderBy(m => m.Key).Select(m => m.Key + "=" + m.Value));
            this.Remove("tiles", "directionalLight");

            // Left to right: the red, the green and the textured square, blue then yellow.
            Assert.True(drawn.All(c => c.Value.Count > 500), string.Join(", ", drawn.Select(c => c.Key + " " + c.Value.Count)));
            Assert.True(drawn["red"].X < drawn["green"].X && drawn["green"].X < drawn["blue"].X && drawn["blue"].X < drawn["yellow"].X);
            Assert.Equal(new[] { "Red", "Green", "Pattern" }, keys);
            Assert.Equal("Green=Content/Materials/Green.wmat,Pattern=Content/Materials/Pattern.wmat,Red=Content/Materials/Green.wmat", map);
            Assert.Equal(0, redrawn["red"].Count);
            Assert.True(redrawn["green"].Count > drawn["green"].Count * 3 / 2, redrawn["green"].Count + " green");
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
            bool textureLoaded = sprite.Texture != null;
            this.PickInRow("slab", "ModelPath", "plank.gltf");
            string modelPath = mesh.ModelPath;
            string drawnModel = mesh.InternalModel.AssetPath;

            // The undo sets the value on the game's next frame.
            Activate(this.fixture.Window, "_Edit", "_Undo");
            Pump(300);
            string undoneModel = mesh.InternalModel.AssetPath;
            Activate(this.fixture.Window, "_Edit", "_Undo");
            Pump(300);
            string undoneTexture = sprite.TexturePath;
            this.Remove("sprite", "slab");

            Assert.Equal("Content/slab_Textures/slab_0.png.wpk", texturePath);
            Assert.True(textureLoaded);
            Assert.Equal("plank.gltf.wpk", modelPath);
            Assert.Equal("plank.gltf.wpk", drawnModel);
            Assert.Equal("slab.gltf.wpk", undoneModel);
            Assert.Null(undoneTexture);
        }

        private static AssetVM Import(string name)
        {
            string source = Path.Combine(EditorCore.EditorEnvironment.NewFolder(), name);
            File.WriteAllText(source, Gltf());
            var folder = WaveEditorServices.ProjectService.AssetFolder;
            Task<AssetVM> imported = folder.AddNewAsset(source);
            RunUntil(() => imported.IsCompleted && folder.FoldersVM.Any(f => f.Name == "Materials" && f.MaterialsVM.Count == 3));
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
        /// Selects the row of an asset in the asset picker and releases the mouse button on it.
        /// </summary>
        private static void Pick(FloatingExplorerDialog explorer, string name)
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

        /// <summary>
        /// Gets the pixels of the viewport's frame, a few frames on, that are clearly red, green,
        /// blue or yellow: how many, and their mean column.
        /// </summary>
        private Dictionary<string, (int Count, double X)> Colours()
        {
            Pump(300);
            var widget = Descendants(this.fixture.Window).OfType<DirectXWidget>().Single();
            var frame = (byte[])typeof(DirectXWidget).GetField("frame", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(widget);
            var pixels = Enumerable.Range(0, frame.Length / 4).Select(i => (X: i % widget.Allocation.Width, R: frame[i * 4] > 150, G: frame[(i * 4) + 1] > 150, B: frame[(i * 4) + 2] > 150, Dark: frame[i * 4] < 60 || frame[(i * 4) + 1] < 60 || frame[(i * 4) + 2] < 60)).ToList();
            var colours = new Dictionary<string, Func<(int X, bool R, bool G, bool B, bool Dark), bool>>
            {
                ["red"] = p => p.R && !p.G && !p.B,
                ["green"] = p => p.G && !p.R && !p.B,
                ["blue"] = p => p.B && !p.R && !p.G,
                ["yellow"] = p => p.R && p.G && !p.B,
            };
            return colours.ToDictionary(c => c.Key, c =>
            {
                var matching = pixels.Where(p => p.Dark && c.Value(p)).ToList();
                return (matching.Count, matching.Count > 0 ? matching.Average(p => p.X) : 0);
            });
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

        /// <summary>
        /// A glTF with its buffer and image in data URIs: three unit squares side by side in the
        /// XZ plane, facing up, each a primitive of one mesh with a material of its own: "Red"
        /// and "Green" by colour, "Pattern" by a 2×1 texture, blue then yellow.
        /// </summary>
        private static string Gltf()
        {
            var data = new List<byte>();
            void Floats(params float[] values) => data.AddRange(values.SelectMany(BitConverter.GetBytes));
            float[] left = { -1.6f, -0.5f, 0.6f };
            foreach (float x in left)
            {
                Floats(x, 0, 0.5f, x + 1, 0, 0.5f, x + 1, 0, -0.5f, x, 0, -0.5f);
            }

            Floats(Enumerable.Repeat(new float[] { 0, 1, 0 }, 12).SelectMany(n => n).ToArray());
            Floats(Enumerable.Repeat(new float[] { 0, 1, 1, 1, 1, 0, 0, 0 }, 3).SelectMany(n => n).ToArray());
            data.AddRange(Enumerable.Repeat(new ushort[] { 0, 1, 2, 0, 2, 3 }, 3).SelectMany(n => n).SelectMany(BitConverter.GetBytes));

            byte[] png;
            using (var image = new System.Drawing.Bitmap(2, 1))
            using (var stream = new MemoryStream())
            {
                image.SetPixel(0, 0, System.Drawing.Color.Blue);
                image.SetPixel(1, 0, System.Drawing.Color.Yellow);
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }

            var accessors = new List<object>();
            var primitives = new List<object>();
            for (int p = 0; p < 3; p++)
            {
                primitives.Add(new { attributes = new Dictionary<string, int> { ["POSITION"] = accessors.Count, ["NORMAL"] = accessors.Count + 1, ["TEXCOORD_0"] = accessors.Count + 2 }, indices = accessors.Count + 3, material = p });
                accessors.Add(new { bufferView = 0, byteOffset = p * 48, componentType = 5126, count = 4, type = "VEC3", min = new[] { left[p], 0, -0.5f }, max = new[] { left[p] + 1, 0, 0.5f } });
                accessors.Add(new { bufferView = 1, byteOffset = p * 48, componentType = 5126, count = 4, type = "VEC3" });
                accessors.Add(new { bufferView = 2, byteOffset = p * 32, componentType = 5126, count = 4, type = "VEC2" });
                accessors.Add(new { bufferView = 3, byteOffset = p * 12, componentType = 5123, count = 6, type = "SCALAR" });
            }

            return JsonConvert.SerializeObject(new
            {
                asset = new { version = "2.0" },
                scene = 0,
                scenes = new[] { new { nodes = new[] { 0 } } },
                nodes = new[] { new { name = "Tiles", mesh = 0 } },
                meshes = new[] { new { name = "TilesMesh", primitives } },
                materials = new object[]
                {
                    new { name = "Red", pbrMetallicRoughness = new { baseColorFactor = new[] { 1f, 0, 0, 1 } } },
                    new { name = "Green", pbrMetallicRoughness = new { baseColorFactor = new[] { 0, 1f, 0, 1 } } },
                    new { name = "Pattern", pbrMetallicRoughness = new { baseColorTexture = new { index = 0 } } },
                },
                textures = new[] { new { source = 0 } },
                images = new[] { new { uri = "data:image/png;base64," + Convert.ToBase64String(png), mimeType = "image/png" } },
                buffers = new[] { new { byteLength = data.Count, uri = "data:application/octet-stream;base64," + Convert.ToBase64String(data.ToArray()) } },
                bufferViews = new[]
                {
                    new { buffer = 0, byteOffset = 0, byteLength = 144 },
                    new { buffer = 0, byteOffset = 144, byteLength = 144 },
                    new { buffer = 0, byteOffset = 288, byteLength = 96 },
                    new { buffer = 0, byteOffset = 384, byteLength = 36 },
                },
                accessors,
            });
        }
    }
}
