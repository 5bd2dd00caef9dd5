using System;
using System.IO;
using System.Linq;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Core.Services.Interfaces;
using WaveEditor.Viewport;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;
using WaveEngine.Tests.Editor;
using WaveEngine.Tests.EditorCore;
using Xunit;
using static WaveEngine.Tests.Editor.EditorWindow;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// The viewport of the editor's main window (GTK takes a widget type once a process, so it is
    /// the window the editor's tests open), on a project of each test's own made with New
    /// Project: entities created as the entity hierarchy's menu asks for them, simulate played
    /// and stopped as the toolbar asks. The window's project is opened again afterwards.
    /// </summary>
    [Collection("EditorWindow")]
    public class ViewportTests : IDisposable
    {
        private readonly MainWindowFixture fixture;

        private readonly WaveEditor.DockPanels.Viewport viewport;

        public ViewportTests(MainWindowFixture fixture)
        {
            this.fixture = fixture;
            this.viewport = fixture.Panel<WaveEditor.DockPanels.Viewport>();
            var created = EditorEnvironment.NewProject("Viewport");
            RunUntil(() => created.IsCompleted);
            RunUntil(() => this.Scene() != null && this.Scene().EntityManager.Find("viewportCamera3D") != null);
            Pump(500);
        }

        [Fact]
        public void TheViewportShowsACreatedCubeAndSimulatePlaysTheSavedSceneAndStops()
        {
            byte[] before = this.Grab();
            Send(new CreateLightMessage(CreateLightMessage.LightType.Directional));
            Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube));
            byte[] after = this.Grab();

            // The cube (and the manipulator of the selection) hides the grid lines behind it in
            // the frame the widget shows, around its centre and nowhere near its corners.
            int width = this.viewport.Allocation.Width, height = this.viewport.Allocation.Height;
            int centre = Changed(before, after, width, width / 4, height / 4, width * 3 / 4, height * 3 / 4);
            int corners = Changed(before, after, width, 0, 0, 20, 20) + Changed(before, after, width, width - 20, height - 20, width, height);
            Assert.True(centre > 50, centre + " pixels changed around the centre");
            Assert.Equal(0, corners);

            // Play swaps the editor's scenes for one scene loaded from the saved file; stop brings
            // them back.
            Send(new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera3D));
            Send(new SimulateMessage(SimulateMessage.ActionType.Play));
            var playing = WaveServices.ScreenContextManager.CurrentContext;
            Assert.Equal("SimulateScene", Scenes(playing));
            Assert.Subset(playing[0].EntityManager.AllEntities.Select(e => e.Name).ToHashSet(), new[] { "cube", "directionalLight", "camera3D" }.ToHashSet());
            Assert.Contains("<d2p1:Name>cube</d2p1:Name>", File.ReadAllText(WaveEditorServices.ProjectService.CurrentScene.FullPath));

            Send(new SimulateMessage(SimulateMessage.ActionType.Stop));
            Assert.Equal("AxisScene,ViewHelperScene,EditorScene", Scenes(WaveServices.ScreenContextManager.CurrentContext));
        }

        [Fact]
        public void CutAndPasteMovesAnEntityAndUndoOfARemovalBringsItBack()
        {
            Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube));
            Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Sphere));
            Assert.Equal("cube|sphere", this.Paths());

            // The cube is cut and pasted under the sphere.
            Send(new SelectEntityMessage("cube"));
            Send(new CutEntityToClipboardMessage());
            Send(new PasteEntityToClipboardMessage(WaveEditorServices.ProjectService.CurrentScene.FindEntity("sphere")));
            Assert.Equal("sphere|sphere.cube", this.Paths());

            // Delete removes the selection (the pasted cube); undo brings it back.
            Send(new RemoveSelectedEntityMessage());
            Assert.Equal("sphere", this.Paths());
            WaveEditorServices.UndoRedoService.Undo();
            Pump(200);
            Assert.Equal("sphere|sphere.cube", this.Paths());
        }

        public void Dispose()
        {
            var loaded = WaveEditorServices.ProjectService.LoadProject(this.fixture.ProjectFile);
            RunUntil(() => loaded.IsCompleted);
            RunUntil(() => this.Scene().EntityManager.Find("Box") != null);
        }

        private static void Send<T>(T message)
            where T : IMessage
        {
            WaveEditorServices.MessengerService.Send(message);
            Pump(300);
        }

        private static void Pump(int milliseconds)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            RunUntil(() => DateTime.UtcNow > end);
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

        private EditorScene Scene()
        {
            return WaveServices.ScreenContextManager.CurrentContext?.FindScene<EditorScene>();
        }

        /// <summary>
        /// Reads back what the viewport's window shows, as RGB rows.
        /// </summary>
        private byte[] Grab()
        {
            var size = this.viewport.Allocation;
            using (var pixbuf = Gdk.Pixbuf.FromDrawable(this.viewport.GdkWindow, this.viewport.GdkWindow.Colormap, 0, 0, 0, 0, size.Width, size.Height))
            {
                var pixels = new byte[size.Width * size.Height * 3];
                for (int y = 0; y < size.Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(pixbuf.Pixels + (y * pixbuf.Rowstride), pixels, y * size.Width * 3, size.Width * 3);
                }

                return pixels;
            }
        }

        /// <summary>
        /// Gets the paths of the scene's entities (roots and their children) that the viewport
        /// holds too.
        /// </summary>
        private string Paths()
        {
            return string.Join("|", WaveEditorServices.ProjectService.CurrentScene.EntitiesVM
                .SelectMany(e => new[] { e }.Concat(e.ChildrenVM))
                .Where(e => this.Scene().EntityManager.Find(e.EntityPath) != null)
                .Select(e => e.EntityPath)
                .OrderBy(p => p));
        }
    }
}
