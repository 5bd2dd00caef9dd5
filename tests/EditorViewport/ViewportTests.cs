using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Viewport;
using WaveEditor.Viewport.EditorHelpers.Scenes;
using WaveEngine.Common;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;
using Xunit;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// The editor's viewport as the main window holds it: the viewport widget in a window on the
    /// GTK loop, a project made with New Project, entities created as the entity hierarchy's menu
    /// asks for them, and simulate played and stopped as the toolbar asks. The editor's services
    /// and the game are statics, so they run in an application domain of their own; GTK takes a
    /// widget type once a process, so that domain is one for all the tests of this class, each
    /// test on a new project.
    /// </summary>
    public class ViewportTests
    {
        private static readonly Lazy<Runner> Domain = new Lazy<Runner>(() =>
        {
            var domain = AppDomain.CreateDomain("EditorViewport", null, AppDomain.CurrentDomain.SetupInformation);
            return (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
        });

        private static WaveEditor.DockPanels.Viewport viewport;

        [Fact]
        public void TheViewportShowsACreatedCubeAndSimulatePlaysTheSavedSceneAndStops()
        {
            string[] result = Domain.Value.Run(nameof(CreateCubeAndSimulate));

            // The cube (and the manipulator of the selection) hides the grid lines behind it in
            // the frame the widget shows, around its centre and nowhere near its corners.
            Assert.True(int.Parse(result[0]) > 50, result[0] + " pixels changed around the centre");
            Assert.Equal("0", result[1]);

            // Play swaps the editor's scenes for one scene loaded from the saved file; stop brings
            // them back.
            Assert.Equal("SimulateScene", result[2]);
            Assert.Contains("cube", result[3].Split(','));
            Assert.Contains("directionalLight", result[3].Split(','));
            Assert.Contains("<d2p1:Name>cube</d2p1:Name>", result[4]);
            Assert.Equal("AxisScene,ViewHelperScene,EditorScene", result[5]);
        }

        [Fact]
        public void CutAndPasteMovesAnEntityAndUndoOfARemovalBringsItBack()
        {
            string[] result = Domain.Value.Run(nameof(CutPasteAndUndo));

            Assert.Equal("cube|sphere", result[0]);
            Assert.Equal("sphere|sphere.cube", result[1]);
            Assert.Equal("sphere", result[2]);
            Assert.Equal("sphere|sphere.cube", result[3]);
        }

        private static string[] CreateCubeAndSimulate()
        {
            var viewport = Open();

            byte[] before = Grab(viewport);
            Send(new CreateLightMessage(CreateLightMessage.LightType.Directional));
            Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube));
            byte[] after = Grab(viewport);

            int width = viewport.Allocation.Width, height = viewport.Allocation.Height;
            int centre = Changed(before, after, width, width / 4, height / 4, width * 3 / 4, height * 3 / 4);
            int corners = Changed(before, after, width, 0, 0, 20, 20) + Changed(before, after, width, width - 20, height - 20, width, height);

            Send(new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera3D));
            Send(new SimulateMessage(SimulateMessage.ActionType.Play));
            var playing = WaveServices.ScreenContextManager.CurrentContext;
            string played = Scenes(playing);
            string entities = string.Join(",", playing[0].EntityManager.AllEntities.Select(e => e.Name));
            string saved = File.ReadAllText(WaveEditorServices.ProjectService.CurrentScene.FullPath);

            Send(new SimulateMessage(SimulateMessage.ActionType.Stop));
            return new[] { centre.ToString(), corners.ToString(), played, entities, saved, Scenes(WaveServices.ScreenContextManager.CurrentContext) };
        }

        private static string[] CutPasteAndUndo()
        {
            Open();
            var scene = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();

            Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube));
            Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Sphere));
            string created = Paths(scene);

            // The cube is cut and pasted under the sphere.
            Send(new SelectEntityMessage("cube"));
            Send(new CutEntityToClipboardMessage());
            Send(new PasteEntityToClipboardMessage(WaveEditorServices.ProjectService.CurrentScene.FindEntity("sphere")));
            string pasted = Paths(scene);

            // Delete removes the selection (the pasted cube); undo brings it back.
            Send(new RemoveSelectedEntityMessage());
            string removed = Paths(scene);
            WaveEditorServices.UndoRedoService.Undo();
            Pump(200);
            return new[] { created, pasted, removed, Paths(scene) };
        }

        private static WaveEditor.DockPanels.Viewport Open()
        {
            if (viewport == null)
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "EditorViewportTests", Guid.NewGuid().ToString("N")));
                SerializerFactory.DefaultSerializationType = SerializationType.DATACONTRACT;
                Gtk.Application.Init();
                WaveEditorServices.UIThreadService = new WaveEditor.Services.GtkUIThreadService();

                var window = new Gtk.Window("viewport");
                viewport = new WaveEditor.DockPanels.Viewport();
                window.Add(viewport);
                window.ShowAll();
                Pump(300);
            }

            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "EditorViewportTests", Guid.NewGuid().ToString("N"))).FullName;
            Task created = WaveEditorServices.ProjectService.NewProject("Viewport Game", folder, "2.5.0.0", new List<PlatformType> { PlatformType.Linux });
            while (!created.IsCompleted)
            {
                Pump(50);
            }

            Pump(500);
            return viewport;
        }

        private static void Send<T>(T message)
            where T : WaveEditor.Core.Services.Interfaces.IMessage
        {
            WaveEditorServices.MessengerService.Send(message);
            Pump(300);
        }

        private static void Pump(int milliseconds)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                while (Gtk.Application.EventsPending())
                {
                    Gtk.Application.RunIteration(false);
                }

                Thread.Sleep(5);
            }
        }

        private static byte[] Grab(Gtk.Widget widget)
        {
            var size = widget.Allocation;
            using (var pixbuf = Gdk.Pixbuf.FromDrawable(widget.GdkWindow, widget.GdkWindow.Colormap, 0, 0, 0, 0, size.Width, size.Height))
            {
                var pixels = new byte[size.Width * size.Height * 3];
                for (int y = 0; y < size.Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(pixbuf.Pixels + (y * pixbuf.Rowstride), pixels, y * size.Width * 3, size.Width * 3);
                }

                return pixels;
            }
        }

        private static int Changed(byte[] before, byte[] after, int width, int left, int top, int right, int bottom)
        {
            int count = 0;
            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++)
                {
                    int i = ((y * width) + x) * 3;
                    if (before[i] != after[i] || before[i + 1] != after[i + 1] || before[i + 2] != after[i + 2])
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        private static string Scenes(ScreenContext context)
        {
            return string.Join(",", Enumerable.Range(0, context.Count).Select(i => context[i].GetType().Name));
        }

        private static string Paths(EditorScene scene)
        {
            return string.Join("|", WaveEditorServices.ProjectService.CurrentScene.EntitiesVM
                .SelectMany(e => new[] { e }.Concat(e.ChildrenVM))
                .Where(e => scene.EntityManager.Find(e.EntityPath) != null)
                .Select(e => e.EntityPath)
                .OrderBy(p => p));
        }

        /// <summary>
        /// Runs a test's static method in the tests' domain; it returns plain data.
        /// </summary>
        private sealed class Runner : MarshalByRefObject
        {
            public string[] Run(string methodName)
            {
                try
                {
                    return (string[])typeof(ViewportTests).GetMethod(methodName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    throw new InvalidOperationException(e.InnerException.ToString());
                }
            }
        }
    }
}
