using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Viewport;
using WaveEngine.Framework.Services;
using WaveEngine.Tests.Adapter;
using WaveEngine.Tests.Editor;
using Xunit;
using static WaveEngine.Tests.EditorViewport.ViewportTests;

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
}
