using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Viewport;
using WaveEditor.WaveIntegration;
using WaveEngine.Common;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;
using WaveEngine.Framework.Threading;
using WaveEngine.Tests.Adapter;
using Xunit;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// The game of the editor's viewport (its <see cref="GameApp"/> over the adapter's hosted
    /// application) joined to the project service as the viewport widget joins it, on a project
    /// made with New Project: entities created as the entity hierarchy's menu asks for them, and
    /// simulate played and stopped as the toolbar asks. Each test runs in an application domain of
    /// its own (the editor's services and the game are statics); the frames are the ones the
    /// viewport widget shows.
    /// </summary>
    public class ViewportTests
    {
        internal const int Width = 320;

        internal const int Height = 240;

        [Fact]
        public void TheViewportShowsACreatedCubeAndSimulatePlaysTheSavedSceneAndStops()
        {
            string[] result = AdapterDomain.Run(CreateCubeAndSimulate);

            // The cube (and the manipulator of the selection) hides the grid lines behind it,
            // around the centre of the frame and nowhere near its corners.
            Assert.True(int.Parse(result[0]) > 30, result[0] + " pixels changed around the centre");
            Assert.Equal("0", result[1]);

            // Play swaps the editor's scenes for one scene loaded from the saved file; stop brings
            // them back.
            Assert.Equal("SimulateScene", result[2]);
            Assert.Subset(result[3].Split(',').ToHashSet(), new[] { "cube", "directionalLight", "camera3D" }.ToHashSet());
            Assert.Contains("<d2p1:Name>cube</d2p1:Name>", result[4]);
            Assert.Equal("AxisScene,ViewHelperScene,EditorScene", result[5]);
        }

        [Fact]
        public void CutAndPasteMovesAnEntityAndUndoOfARemovalBringsItBack()
        {
            string[] result = AdapterDomain.Run(CutPasteAndUndo);

            Assert.Equal(new[] { "cube|sphere", "sphere|sphere.cube", "sphere", "sphere|sphere.cube" }, result);
        }

        private static string[] CreateCubeAndSimulate()
        {
            var app = Open();

            byte[] before = (byte[])Frames(app, 3).Clone();
            Send(app, new CreateLightMessage(CreateLightMessage.LightType.Directional));
            Send(app, new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube));
            byte[] after = Frames(app, 3);
            int centre = Changed(before, after, Width / 4, Height / 4, Width * 3 / 4, Height * 3 / 4);
            int corners = Changed(before, after, 0, 0, 20, 20) + Changed(before, after, Width - 20, Height - 20, Width, Height);

            Send(app, new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera3D));
            Send(app, new SimulateMessage(SimulateMessage.ActionType.Play));
            var playing = WaveServices.ScreenContextManager.CurrentContext;
            string played = Scenes(playing);
            string entities = string.Join(",", playing[0].EntityManager.AllEntities.Select(e => e.Name));
            string saved = File.ReadAllText(WaveEditorServices.ProjectService.CurrentScene.FullPath);

            Send(app, new SimulateMessage(SimulateMessage.ActionType.Stop));
            return new[] { centre.ToString(), corners.ToString(), played, entities, saved, Scenes(WaveServices.ScreenContextManager.CurrentContext) };
        }

        private static string[] CutPasteAndUndo()
        {
            var app = Open();
            var result = new List<string>();

            Send(app, new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube));
            Send(app, new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Sphere));
            result.Add(Paths());

            // The cube is cut and pasted under the sphere.
            Send(app, new SelectEntityMessage("cube"));
            Send(app, new CutEntityToClipboardMessage());
            Send(app, new PasteEntityToClipboardMessage(WaveEditorServices.ProjectService.CurrentScene.FindEntity("sphere")));
            result.Add(Paths());

            // Delete removes the selection (the pasted cube); undo brings it back.
            Send(app, new RemoveSelectedEntityMessage());
            result.Add(Paths());
            WaveEditorServices.UndoRedoService.Undo();
            Frames(app, 2);
            result.Add(Paths());
            return result.ToArray();
        }

        /// <summary>
        /// Starts the viewport's game and opens a new project in it, with the two handlers the
        /// viewport widget gives the project service: the game reads the project's exported
        /// assets, and loads the project's scene once it is open.
        /// </summary>
        internal static GameApp Open()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "EditorViewportTests", Guid.NewGuid().ToString("N")));
            SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;

            var app = new GameApp(Width, Height);
            app.Run();
            WaveEditorServices.ProjectService.OnProjectLoading += (s, e) => WaveForegroundTask.Run(() => app.Adapter.IOManager.Location = WaveEditorServices.ProjectService.TempWPKDirectory);
            WaveEditorServices.ProjectService.OnProjectLoaded += (s, e) => app.Game.LoadProject();

            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "EditorViewportTests", Guid.NewGuid().ToString("N"))).FullName;
            Task created = WaveEditorServices.ProjectService.NewProject("Viewport Game", folder, "2.5.0.0", new List<PlatformType> { PlatformType.Linux });
            while (!created.IsCompleted)
            {
                Frames(app, 1);
                Thread.Sleep(20);
            }

            Frames(app, 3);
            return app;
        }

        /// <summary>
        /// Sends a message as a panel of the editor does, then lets the game run a few frames.
        /// </summary>
        internal static void Send<T>(GameApp app, T message)
            where T : IMessage
        {
            WaveEditorServices.MessengerService.Send(message);
            Frames(app, 3);
        }

        internal static T Wait<T>(GameApp app, Task<T> task)
        {
            Wait(app, (Task)task);
            return task.Result;
        }

        internal static void Wait(GameApp app, Task task)
        {
            while (!task.IsCompleted)
            {
                Frames(app, 1);
                Thread.Sleep(20);
            }

            Frames(app, 3);
        }

        internal static byte[] Frames(GameApp app, int count)
        {
            byte[] frame = null;
            for (int i = 0; i < count; i++)
            {
                frame = app.RenderFrame();
            }

            return frame;
        }

        internal static int Changed(byte[] before, byte[] after, int left, int top, int right, int bottom)
        {
            int count = 0;
            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++)
                {
                    int i = ((y * Width) + x) * 4;
                    if (before[i] != after[i] || before[i + 1] != after[i + 1] || before[i + 2] != after[i + 2])
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        internal static string Scenes(ScreenContext context)
        {
            return string.Join(",", Enumerable.Range(0, context.Count).Select(i => context[i].GetType().Name));
        }

        /// <summary>
        /// Gets the paths of the scene's entities (roots and their children) that the viewport's
        /// scene holds too.
        /// </summary>
        private static string Paths()
        {
            var scene = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();
            return string.Join("|", WaveEditorServices.ProjectService.CurrentScene.EntitiesVM
                .SelectMany(e => new[] { e }.Concat(e.ChildrenVM))
                .Where(e => scene.EntityManager.Find(e.EntityPath) != null)
                .Select(e => e.EntityPath)
                .OrderBy(p => p));
        }
    }
}
