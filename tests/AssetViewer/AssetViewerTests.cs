using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Gtk;
using Newtonsoft.Json;
using WaveAssetViewer;
using WaveAssetViewer.Viewport.Scenes;
using WaveEditor.Core;
using WaveEditor.GTKUtils.Widgets;
using WaveEngine.Common;
using WaveEngine.Framework;
using WaveEngine.Framework.Models;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using WaveEngine.Framework.Services;
using Xunit;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.AssetViewer
{
    /// <summary>
    /// The asset viewer's window as its Main opens it, with the arguments the editor gives it, on
    /// a project made by New Project's converter: a glTF model with the info file the editor
    /// writes for a new file. The window's game, the editor's services and the GTK types of the
    /// viewer live in one application domain for these tests (a GTK widget type is registered once
    /// a process).
    /// </summary>
    public class AssetViewerTests
    {
        private static readonly Lazy<AppDomain> Domain = new Lazy<AppDomain>(() => AppDomain.CreateDomain("AssetViewer", null, AppDomain.CurrentDomain.SetupInformation));

        [Fact]
        public void TheModelIsShownARefreshExportsItAgainAndClosingWritesItsThumbnail()
        {
            string[] result = Run(ViewModel);

            // The asset's clips, a new export and scene after a change, the change in the info file.
            Assert.Equal(new[] { "Move", "True", "False" }, result.Take(3));

            // The thumbnail is the model drawn into a render target on a transparent background.
            int opaque = int.Parse(result[3]);
            Assert.True(opaque > 500 && opaque < 10000, opaque + " opaque pixels of 10000");
        }

        [Fact]
        public void AnAssetThatDoesNotExistShowsNothingAndClosingWritesNothing()
        {
            Assert.Equal(new[] { "True", "False", "False" }, Run(ViewMissingAsset));
        }

        [Fact]
        public void AnExcludedAssetGivesNoOutputAndTheViewKeepsWhatItShowed()
        {
            Assert.Equal(new[] { "True" }, Run(ExcludeModel));
        }

        private static string[] ViewModel()
        {
            string info = NewProject(out string project);
            var window = Open(project, info, out Scene before);
            RunUntil(() => Scene<ModelScene>() != null && Scene<ModelScene>() != before);
            var first = Scene<ModelScene>();
            var clips = (ListStore)Descendants(window).OfType<TreeView>().First().Model;
            string listed = string.Join(",", clips.Cast<object[]>().Select(row => ((AnimationClipModel)row[0]).Name));

            // A change in the asset's properties, as a click on its check box makes it.
            DateTime exported = File.GetLastWriteTimeUtc(Output(project));
            Row(window, "GenerateTangentSpace").OfType<CheckButton>().Single().Active = false;
            RunUntil(() => Scene<ModelScene>() != null && Scene<ModelScene>() != first);
            bool refreshed = File.GetLastWriteTimeUtc(Output(project)) > exported;
            bool saved = ((ModelAssetModel)Asset(info)).GenerateTangentSpace;

            Close(window);
            RunUntil(() => Thumbnail(info) != null);
            byte[] thumbnail = Thumbnail(info);
            int opaque = Enumerable.Range(0, thumbnail.Length / 4).Count(i => thumbnail[(i * 4) + 3] == 255);
            window.Hide();
            return new[] { listed, refreshed.ToString(), saved.ToString(), opaque.ToString() };
        }

        private static string[] ExcludeModel()
        {
            string info = NewProject(out string project);
            var window = Open(project, info, out Scene before);
            RunUntil(() => Scene<ModelScene>() != null && Scene<ModelScene>() != before);
            var shown = Scene<ModelScene>();

            Row(window, "ExcludeAsset").OfType<CheckButton>().Single().Active = true;
            RunUntil(() => Asset(info).Profiles[0].ExcludeAsset);
            var waited = DateTime.UtcNow.AddSeconds(2);
            RunUntil(() => DateTime.UtcNow > waited);
            bool kept = Scene<ModelScene>() == shown;
            window.Hide();
            return new[] { kept.ToString() };
        }

        private static string[] ViewMissingAsset()
        {
            NewProject(out string project);
            string info = Path.Combine(project, "Content", "missing.png.winfo");
            var errors = new StringWriter();
            Console.SetError(errors);
            var window = Open(project, info, out Scene before);
            RunUntil(() => errors.ToString().Contains("does not exist"));
            var panel = Descendants(window).OfType<PropertyPanel>().First();

            Close(window);
            var closed = DateTime.UtcNow.AddSeconds(2);
            RunUntil(() => DateTime.UtcNow > closed);
            window.Hide();
            return new[] { (Scene<AAssetScene>() == before).ToString(), (panel.CurrentInstance != null).ToString(), File.Exists(info).ToString() };
        }

        /// <summary>
        /// Makes a project as New Project does and adds a glTF quad with a material and an
        /// animation "Move", with the info file the editor writes for a new file.
        /// </summary>
        private static string NewProject(out string project)
        {
            string root = Path.Combine(Path.GetTempPath(), "AssetViewerTests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;
            string projectFile = WaveEditorServices.ConverterService.CreateProject(root, "Viewer", "2.5.0.0", new List<PlatformType> { PlatformType.Linux });
            project = Path.GetDirectoryName(projectFile);

            var data = new List<byte>();
            void Floats(params float[] values) => data.AddRange(values.SelectMany(BitConverter.GetBytes));
            Floats(-1, -1, 0, 1, -1, 0, 1, 1, 0, -1, 1, 0);
            Floats(0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 0, 1);
            Floats(0, 1, 1, 1, 1, 0, 0, 0);
            Floats(0, 0.5f, 1);
            Floats(0, 0, 0, 0, 1, 0, 0, 0, 0);
            data.AddRange(new ushort[] { 0, 1, 2, 0, 2, 3 }.SelectMany(BitConverter.GetBytes));
            var gltf = new
            {
                asset = new { version = "2.0" },
                scene = 0,
                scenes = new[] { new { nodes = new[] { 0 } } },
                nodes = new object[] { new { name = "Root", children = new[] { 1 } }, new { name = "Quad", mesh = 0 } },
                materials = new[] { new { name = "Orange", pbrMetallicRoughness = new { baseColorFactor = new[] { 1, 0.5f, 0, 1 } } } },
                meshes = new[] { new { primitives = new[] { new { attributes = new Dictionary<string, int> { ["POSITION"] = 0, ["NORMAL"] = 1, ["TEXCOORD_0"] = 2 }, indices = 5, material = 0 } } } },
                animations = new[] { new { name = "Move", samplers = new[] { new { input = 3, output = 4 } }, channels = new[] { new { sampler = 0, target = new { node = 1, path = "translation" } } } } },
                buffers = new[] { new { byteLength = data.Count, uri = "data:application/octet-stream;base64," + Convert.ToBase64String(data.ToArray()) } },
                bufferViews = new[] { View(0, 48), View(48, 48), View(96, 32), View(128, 12), View(140, 36), View(176, 12) },
                accessors = new object[]
                {
                    new { bufferView = 0, componentType = 5126, count = 4, type = "VEC3", min = new[] { -1, -1, 0 }, max = new[] { 1, 1, 0 } },
                    new { bufferView = 1, componentType = 5126, count = 4, type = "VEC3" },
                    new { bufferView = 2, componentType = 5126, count = 4, type = "VEC2" },
                    new { bufferView = 3, componentType = 5126, count = 3, type = "SCALAR", min = new[] { 0 }, max = new[] { 1 } },
                    new { bufferView = 4, componentType = 5126, count = 3, type = "VEC3" },
                    new { bufferView = 5, componentType = 5123, count = 6, type = "SCALAR" },
                },
            };

            string path = Path.Combine(project, "Content", "quad.gltf");
            File.WriteAllText(path, JsonConvert.SerializeObject(gltf));
            var model = new AssetModel() { Path = path };
            WaveEditorServices.ExportService.PreprocessAsset(model, Path.GetTempPath());
            WaveEditorServices.SerializationService.Serialize(path + ".winfo", model);
            return path + ".winfo";
        }

        private static object View(int offset, int length) => new { buffer = 0, byteOffset = offset, byteLength = length };

        /// <summary>
        /// Opens the window as Main does; the scene shown before (by a window of an earlier test
        /// in this domain) is given back.
        /// </summary>
        private static MainWindow Open(string project, string info, out Scene before)
        {
            before = Scene<AAssetScene>();
            Application.Init();
            var window = new MainWindow(new[] { Path.Combine(project, "Viewer.weproj"), info });
            window.Show();
            return window;
        }

        /// <summary>
        /// Asks the window to close, as its title bar's close button does.
        /// </summary>
        private static void Close(Window window)
        {
            window.ProcessEvent(Gdk.EventHelper.New(Gdk.EventType.Delete));
        }

        private static T Scene<T>()
            where T : Scene
        {
            return WaveServices.ScreenContextManager?.CurrentContext?.FindScene<T>(false);
        }

        private static string Output(string project) => Path.Combine(project, "Intermediate", "Tmp", "quad.gltf.wpk");

        private static AssetElement Asset(string info) => WaveEditorServices.SerializationService.Deserialize<AssetModel>(info).Asset;

        /// <summary>
        /// Gets the thumbnail in the info file, or null while there is none (or the file is being
        /// written).
        /// </summary>
        private static byte[] Thumbnail(string info)
        {
            try
            {
                var thumbnail = WaveEditorServices.SerializationService.Deserialize<AssetModel>(info).Thumbnail;
                return thumbnail?.Length == 40000 ? thumbnail : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void RunUntil(Func<bool> condition)
        {
            var timeout = DateTime.UtcNow.AddSeconds(90);
            while (!condition())
            {
                if (DateTime.UtcNow > timeout)
                {
                    throw new TimeoutException();
                }

                while (Application.EventsPending())
                {
                    Application.RunIteration();
                }

                Thread.Sleep(10);
            }
        }

        private static string[] Run(Func<string[]> body)
        {
            var runner = (Runner)Domain.Value.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
            return runner.Run(body.Method.Name);
        }

        private sealed class Runner : MarshalByRefObject
        {
            public string[] Run(string methodName)
            {
                try
                {
                    return (string[])typeof(AssetViewerTests).GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    throw new InvalidOperationException(e.InnerException.ToString());
                }
            }
        }
    }
}
