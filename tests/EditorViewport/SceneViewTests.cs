using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.DockPanels;
using WaveEditor.Viewport;
using WaveEditor.Viewport.EditorHelpers.Entities.Components;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using WaveEngine.Tests.Adapter;
using WaveEngine.Tests.Editor;
using WaveEngine.Tests.GtkControls;
using Xunit;
using static WaveEngine.Tests.EditorViewport.ViewportTests;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.EditorViewport
{
    /// <summary>
    /// The Scene panel's view: drawn through the editor's own viewport cameras only, while Play
    /// draws through the scene's (in the viewport's game, in a domain of its own as in
    /// <see cref="ViewportTests"/>).
    /// </summary>
    public class SceneViewTests
    {
        [Fact]
        public void TheTwoDViewDrawsEachSpriteOnceWithATwoDCameraInTheSceneAndPlayDrawsThemThroughIt()
        {
            int[] red = AdapterDomain.Run(TwoSpritesAndACamera);

            // Both sprites (a line of the grid may cross one), and no more once the camera is in.
            Assert.InRange(red[0], 2 * 16 * 15, 2 * 16 * 16);
            Assert.Equal(red[0], red[1]);
            Assert.True(red[2] > 0, "Play draws no red");
        }

        /// <summary>
        /// Counts the red pixels of the 2D view with two dropped 16 by 16 red sprites, before and
        /// after a 3D and then a 2D camera are created with the + menu, and of Play.
        /// </summary>
        private static int[] TwoSpritesAndACamera()
        {
            var app = Open();
            string source = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SceneViewTests", Guid.NewGuid().ToString("N"))).FullName, "red.png");
            using (var image = new Bitmap(16, 16))
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.Red);
                image.Save(source);
            }

            var texture = Wait(app, WaveEditorServices.ProjectService.AssetFolder.AddNewAsset(source));
            Send(app, new ModeChangedMessage(ModeChangedMessage.Modes.mode2D));
            Send(app, new LoadAssetMessage(texture, new WaveEngine.Common.Math.Vector2(Width / 4, Height / 4)));
            Send(app, new LoadAssetMessage(texture, new WaveEngine.Common.Math.Vector2(Width / 2, Height / 2)));
            Send(app, new SelectEntityMessage(new List<string>()));
            int before = Red(Frames(app, 2));
            Send(app, new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera3D));
            Send(app, new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera2D));
            Send(app, new SelectEntityMessage(new List<string>()));
            int after = Red(Frames(app, 2));
            Send(app, new SimulateMessage(SimulateMessage.ActionType.Play));
            return new[] { before, after, Red(Frames(app, 2)) };
        }

        private static int Red(byte[] frame)
        {
            return Enumerable.Range(0, frame.Length / 4).Count(i => frame[i * 4] > 200 && frame[(i * 4) + 1] < 60 && frame[(i * 4) + 2] < 60);
        }
    }

    /// <summary>
    /// The wheel over the Scene panel of the editor's main window (the collection's one window).
    /// </summary>
    [Collection("EditorWindow")]
    public class SceneViewWheelTests
    {
        private readonly MainWindowFixture fixture;

        public SceneViewWheelTests(MainWindowFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TheWheelOverTheSceneZoomsTheThreeDAndTheTwoDView()
        {
            var viewport = this.fixture.Panel<WaveEditor.DockPanels.Viewport>();
            var scene = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();
            var position = scene.ViewportCamera3D.Position;
            Scroll(viewport);
            var zoom = scene.ViewportCamera2D.Zoom;
            WaveEditorServices.MessengerService.Send(new ModeChangedMessage(ModeChangedMessage.Modes.mode2D));
            Scroll(viewport);
            WaveEditorServices.MessengerService.Send(new ModeChangedMessage(ModeChangedMessage.Modes.mode3D));

            Assert.NotEqual(position, scene.ViewportCamera3D.Position);
            Assert.NotEqual(zoom, scene.ViewportCamera2D.Zoom);
        }

        /// <summary>
        /// Scrolls up once over the panel (a new event's direction is up), with no pointer move
        /// before it, then lets the game run.
        /// </summary>
        private static void Scroll(Gtk.Widget viewport)
        {
            var scroll = Gdk.EventHelper.New(Gdk.EventType.Scroll);
            Marshal.WriteIntPtr(scroll.Handle, IntPtr.Size, viewport.GdkWindow.Handle);
            viewport.ProcessEvent(scroll);
            var until = DateTime.UtcNow.AddMilliseconds(300);
            EditorWindow.RunUntil(() => DateTime.UtcNow > until);
        }
    }

    /// <summary>
    /// The corners of the Scene panel of the editor's main window: the axis gizmo, the view cube
    /// and a selected camera's preview in 3D, the world coordinates under the mouse in 2D; and the
    /// icons of the lights and cameras.
    /// </summary>
    [Collection("EditorWindow")]
    public class SceneViewCornerTests
    {
        private readonly MainWindowFixture fixture;

        public SceneViewCornerTests(MainWindowFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void TheAxisGizmoInTheLowerLeftCornerTurnsWithTheCamera()
        {
            var viewport = this.fixture.Panel<WaveEditor.DockPanels.Viewport>();
            int bottom = viewport.Allocation.Height;
            var before = Pixels(viewport, 0, bottom - 100, 100, 100, IsRed);

            // A drag with the right button turns the camera.
            Mouse(viewport, Gdk.EventType.MotionNotify, 200, 150, 0);
            Mouse(viewport, Gdk.EventType.ButtonPress, 200, 150, 3);
            Mouse(viewport, Gdk.EventType.MotionNotify, 260, 110, 0);
            Mouse(viewport, Gdk.EventType.ButtonRelease, 260, 110, 3);
            var after = Pixels(viewport, 0, bottom - 100, 100, 100, IsRed);

            Assert.NotEmpty(before);
            Assert.NotEmpty(after);
            Assert.NotEqual(before, after);
        }

        [Fact]
        public void AClickOnTheTopFaceOfTheViewCubeTurnsTheCameraToLookDown()
        {
            var viewport = this.fixture.Panel<WaveEditor.DockPanels.Viewport>();
            var scene = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();
            // From a known view (front and above), so the top face is where the click goes.
            scene.ViewportCamera3D.CameraView = WaveEditor.Viewport.EditorHelpers.Cameras.CameraView.Front_Top;
            var turned = DateTime.UtcNow.AddSeconds(1.5);
            EditorWindow.RunUntil(() => DateTime.UtcNow > turned);

            // The top face, above the centre of the cube in the upper right corner, shows light.
            int x = viewport.Allocation.Width - 50;
            Assert.Empty(Pixels(viewport, x - 5, 25, 10, 10, (r, g, b) => r < 100 || g < 100 || b < 100));
            Mouse(viewport, Gdk.EventType.MotionNotify, x, 30, 0);
            Mouse(viewport, Gdk.EventType.ButtonPress, x, 30, 1);
            Mouse(viewport, Gdk.EventType.ButtonRelease, x, 30, 1);

            // The panel loses the focus (the user goes on elsewhere) while the camera turns.
            var focusOut = Gdk.EventHelper.New(Gdk.EventType.FocusChange);
            Marshal.WriteIntPtr(focusOut.Handle, IntPtr.Size, viewport.GdkWindow.Handle);
            viewport.ProcessEvent(focusOut);
            var until = DateTime.UtcNow.AddSeconds(1.5);
            EditorWindow.RunUntil(() => DateTime.UtcNow > until);

            var position = scene.ViewportCamera3D.Position;
            Assert.True(position.Y > 1 && Math.Abs(position.X) < 0.0001 && Math.Abs(position.Z) < 0.0001, position.ToString());
        }

        [Fact]
        public void TheTwoDViewShowsTheCoordinatesUnderTheMouseInPlaceOfTheGizmoAndTheCube()
        {
            var viewport = this.fixture.Panel<WaveEditor.DockPanels.Viewport>();
            int width = viewport.Allocation.Width;
            int bottom = viewport.Allocation.Height;
            WaveEditorServices.MessengerService.Send(new ModeChangedMessage(ModeChangedMessage.Modes.mode2D));
            Mouse(viewport, Gdk.EventType.MotionNotify, 20, 20, 0);
            var near = Pixels(viewport, 0, bottom - 40, 200, 40, IsWhite);
            Mouse(viewport, Gdk.EventType.MotionNotify, width - 20, bottom - 60, 0);
            var far = Pixels(viewport, 0, bottom - 40, 200, 40, IsWhite);
            var cube = Pixels(viewport, width - 100, 0, 100, 100, IsLightGrey);
            WaveEditorServices.MessengerService.Send(new ModeChangedMessage(ModeChangedMessage.Modes.mode3D));
            var run = DateTime.UtcNow.AddMilliseconds(300);
            EditorWindow.RunUntil(() => DateTime.UtcNow > run);

            Assert.NotEmpty(near);
            Assert.NotEqual(near, far);
            Assert.Empty(cube);
            Assert.Empty(Pixels(viewport, 0, bottom - 40, 200, 40, IsWhite));
            Assert.NotEmpty(Pixels(viewport, width - 100, 0, 100, 100, IsLightGrey));
        }

        [Fact]
        public void EachLightAndAFreeCameraShowTheirIconAndAClickOnALightsIconSelectsThatLight()
        {
            var viewport = this.fixture.Panel<WaveEditor.DockPanels.Viewport>();
            var scene = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();
            var name = Descendants(this.fixture.Panel<EntityDetails>()).OfType<Gtk.Entry>().Single(e => e.Name == "eName");
            var messenger = WaveEditorServices.MessengerService;

            // The lights are made at (0, 2, 0); the camera at (0, 2, 10), under the view's camera,
            // is moved there. An icon is a light square (faded near the view's camera).
            var point = new Vector3(0, 2, 0);
            var icon = scene.RenderManager.ActiveCamera3D.Project(ref point);
            int x = (int)icon.X, y = (int)icon.Y;
            var empty = Pixels(viewport, x - 3, y - 3, 6, 6, IsLight).Count;
            var shown = new List<int>();
            foreach (var light in new[] { CreateLightMessage.LightType.Directional, CreateLightMessage.LightType.Point, CreateLightMessage.LightType.Spot })
            {
                messenger.Send(new CreateLightMessage(light));
                messenger.Send(new SelectEntityMessage(new List<string>()));
                shown.Add(Pixels(viewport, x - 3, y - 3, 6, 6, IsLight).Count);
                Mouse(viewport, Gdk.EventType.MotionNotify, x, y, 0);
                Mouse(viewport, Gdk.EventType.ButtonPress, x, y, 1);
                Mouse(viewport, Gdk.EventType.ButtonRelease, x, y, 1);
                EditorWindow.RunUntil(() => name.Text == light.ToString().ToLowerInvariant() + "Light", 5);
                messenger.Send(new RemoveSelectedEntityMessage());
            }

            messenger.Send(new CreateCameraMessage(CreateCameraMessage.CameraType.FreeCamera3D));
            messenger.Send(new SelectEntityMessage(new List<string>()));
            var camera = scene.EntityManager.Find("freeCamera3D");
            Func<Transform3D> facade = () => scene.EntityManager.AllEntities.FirstOrDefault(e => e.FindComponent<FacadeEntityData>()?.OriginalEntity == camera)?.FindComponent<Transform3D>();
            EditorWindow.RunUntil(() => facade() != null, 5);
            camera.FindComponent<Transform3D>().Position = point;
            EditorWindow.RunUntil(() => facade().Position == point, 5);
            shown.Add(Pixels(viewport, x - 3, y - 3, 6, 6, IsLight).Count);
            messenger.Send(new SelectEntityMessage(new List<string> { "freeCamera3D" }));
            messenger.Send(new RemoveSelectedEntityMessage());

            Assert.True(empty < 36, empty + " light pixels before");
            Assert.Equal(new[] { 36, 36, 36, 36 }, shown);
        }

        [Fact]
        public void ANewOrSelectedCameraShowsWhatItSeesInTheLowerRightCornerUntilAnotherEntityIsSelected()
        {
            var viewport = this.fixture.Panel<WaveEditor.DockPanels.Viewport>();
            var scene = WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();
            var messenger = WaveEditorServices.MessengerService;

            // A cube lit from above at the origin, which the camera made at (0, 2, 10) looks at:
            // the middle of the preview shows the cube's unlit front. A new camera is selected as
            // it is made.
            messenger.Send(new CreateLightMessage(CreateLightMessage.LightType.Directional));
            messenger.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Cube));
            int x = viewport.Allocation.Width - (scene.CameraPreview.Width / 2);
            int y = viewport.Allocation.Height - (scene.CameraPreview.Height / 2);
            var before = Pixels(viewport, x - 2, y - 2, 5, 5, IsDark).Count;
            messenger.Send(new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera3D));
            var created = Pixels(viewport, x - 2, y - 2, 5, 5, IsDark).Count;
            messenger.Send(new SelectEntityMessage(new List<string> { "cube" }));
            var gone = Pixels(viewport, x - 2, y - 2, 5, 5, IsDark).Count;
            messenger.Send(new SelectEntityMessage(new List<string> { "camera3D" }));
            var selected = Pixels(viewport, x - 2, y - 2, 5, 5, IsDark).Count;
            messenger.Send(new SelectEntityMessage(new List<string> { "cube", "camera3D", "directionalLight" }));
            messenger.Send(new RemoveSelectedEntityMessage());

            Assert.Equal(new[] { 0, 25, 0, 25 }, new[] { before, created, gone, selected });
        }

        /// <summary>
        /// Sends a pointer event to the panel, as the pointer does, then lets the game run.
        /// </summary>
        private static void Mouse(Gtk.Widget viewport, Gdk.EventType type, double x, double y, uint button)
        {
            var evnt = Gdk.EventHelper.New(type);
            Marshal.StructureToPtr(
                new CurvesEditorTests.PointerEvent { Type = (int)type, Window = viewport.GdkWindow.Handle, X = x, Y = y, Button = button },
                evnt.Handle,
                false);
            viewport.ProcessEvent(evnt);
            var until = DateTime.UtcNow.AddMilliseconds(300);
            EditorWindow.RunUntil(() => DateTime.UtcNow > until);
        }

        /// <summary>
        /// Gets the points (byte offsets) of a part of the panel, as shown, whose colour passes the
        /// test.
        /// </summary>
        private static List<int> Pixels(Gtk.Widget viewport, int left, int top, int width, int height, Func<byte, byte, byte, bool> test)
        {
            var until = DateTime.UtcNow.AddMilliseconds(300);
            EditorWindow.RunUntil(() => DateTime.UtcNow > until);
            using (var pixbuf = Gdk.Pixbuf.FromDrawable(viewport.GdkWindow, viewport.Colormap, left, top, 0, 0, width, height))
            {
                byte[] bytes = new byte[pixbuf.Rowstride * height];
                Marshal.Copy(pixbuf.Pixels, bytes, 0, bytes.Length);
                return Enumerable.Range(0, width * height)
                    .Select(i => ((i / width) * pixbuf.Rowstride) + ((i % width) * pixbuf.NChannels))
                    .Where(at => test(bytes[at], bytes[at + 1], bytes[at + 2]))
                    .ToList();
            }
        }

        private static bool IsRed(byte r, byte g, byte b) => r > 200 && g < 80 && b < 80;

        private static bool IsWhite(byte r, byte g, byte b) => r > 230 && g > 230 && b > 230;

        private static bool IsLight(byte r, byte g, byte b) => r > 150 && r == g && g == b;

        private static bool IsDark(byte r, byte g, byte b) => r < 40 && g < 40 && b < 40;

        private static bool IsLightGrey(byte r, byte g, byte b) => r > 200 && r < 220 && r == g && g == b;
    }
}
