/*
 * Drives the scene tools on the shared main window's toolbar and checks their effect by counting
 * pixels in frames rendered directly from the viewport's game. Each test sets preferences or sends
 * messages, reads the engine's current EditorScene through the Scene property, and puts back what
 * it changed, so later tests in the collection start in 3D mode with the usual camera values.
 * Every pixel helper renders three frames and inspects only the last, reading four bytes per pixel
 * and testing the first three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using WaveEditor.Core;
using WaveEditor.Core.Messages;
using WaveEditor.Dialogs;
using WaveEditor.DockPanels;
using WaveEditor.Viewport;
using WaveEditor.WaveIntegration;
using WaveEngine.Common.Math;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Services;
using Xunit;
using static WaveEngine.Tests.Editor.EditorWindow;
using static WaveEngine.Tests.GtkUtils.GtkUtilsEnvironment;

namespace WaveEngine.Tests.Editor
{
    /// <summary>
    /// The Scene panel's tools on the main window's toolbar (2D/3D mode, grid, camera options,
    /// layers), used on the collection's one window; each test puts back what it changes.
    /// </summary>
    [Collection("EditorWindow")]
    public class SceneToolsTests
    {
        private readonly MainWindowFixture fixture;

        public SceneToolsTests(MainWindowFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Looked up again on every use from the current screen context, so it follows a scene that
        /// a project reload replaces.
        /// </summary>
        private static EditorScene Scene => WaveServices.ScreenContextManager.CurrentContext.FindScene<EditorScene>();

        [Fact]
        public void TheTwoDToggleShowsTheModeAScenePutsAndSwitchesTheViewAndThePlusMenu()
        {
            var preferences = WaveEditorServices.UserPreferencesService;
            var toggle = (ToggleToolButton)this.Tool("2D");

            // A loaded scene's mode, as the project service sets it.
            preferences.SceneMode = ModeChangedMessage.Modes.mode2D;
            // The preference change reaches the toolbar on the main loop, so the toggle is polled
            // rather than read at once.
            RunUntil(() => toggle.Active);
            Assert.Equal(EditorScene.Modes.mode2D, Scene.Mode);
            // PlusMenu opens and closes the menu on each call, so every check reads it afresh.
            Assert.Contains("Cameras 2D", this.PlusMenu());
            Assert.Contains("Text 2D", this.PlusMenu());

            // Unticking the toggle sets both the preference and the scene to 3D with no wait, and
            // it also leaves the shared window in 3D for the tests that follow.
            toggle.Active = false;
            Assert.Equal(ModeChangedMessage.Modes.mode3D, preferences.SceneMode);
            Assert.Equal(EditorScene.Modes.mode3D, Scene.Mode);
            Assert.Contains("Cameras 3D", this.PlusMenu());
        }

        [Fact]
        public void InTwoDACameraShowsItsIconAndTheGridToggleHidesAndShowsTheGridsAxes()
        {
            var preferences = WaveEditorServices.UserPreferencesService;
            var toggle = (ToggleToolButton)this.Tool("Grid");
            preferences.SceneMode = ModeChangedMessage.Modes.mode2D;
            RunUntil(() => Scene.Mode == EditorScene.Modes.mode2D);
            // With the grid on, the black pixels are the grid's axes; this count is the reference
            // for the shown count below.
            int axes = Count(IsBlack);
            toggle.Active = false;
            Assert.False(preferences.GridEnabled);
            int hidden = Count(IsBlack);
            toggle.Active = true;
            int shown = Count(IsBlack);

            // The camera is made at the middle of the virtual screen: the view is moved there, and
            // shows its 32×32 icon (its edges may fall between two pixels).
            int before = Count(IsWhite);
            // The new camera is deselected before the frame is counted, so the count reflects the
            // unselected camera.
            WaveEditorServices.MessengerService.Send(new CreateCameraMessage(CreateCameraMessage.CameraType.FixedCamera2D));
            WaveEditorServices.MessengerService.Send(new SelectEntityMessage(new List<string>()));
            // Moves the 2D viewport camera onto the new camera entity, so the entity's icon falls
            // inside the rendered frame.
            Scene.ViewportCamera2D.Position = Scene.EntityManager.Find("camera2D").FindComponent<Transform2D>().Position;
            int icon = Count(IsWhite) - before;
            // Puts the view back, then selects and removes the camera and returns to 3D. All of
            // this happens before the asserts, so a failing assert still leaves the shared window
            // unchanged.
            Scene.ViewportCamera2D.Position = Vector2.Zero;
            WaveEditorServices.MessengerService.Send(new SelectEntityMessage(new List<string> { "camera2D" }));
            WaveEditorServices.MessengerService.Send(new RemoveSelectedEntityMessage());
            preferences.SceneMode = ModeChangedMessage.Modes.mode3D;
            RunUntil(() => Scene.Mode == EditorScene.Modes.mode3D);

            Assert.True(axes > 100, axes + " black pixels of the axes");
            Assert.Equal(0, hidden);
            Assert.Equal(axes, shown);
            // Between 30×30 = 900 and 32×32 = 1024 pixels, which allows a pixel lost on each side
            // when the icon straddles pixel boundaries.
            Assert.InRange(icon, 30 * 30, 32 * 32);
        }

        [Fact]
        public void TheCameraOptionsChangeTheViewAndAreStillSetWhenTheProjectIsOpenedAgain()
        {
            var preferences = WaveEditorServices.UserPreferencesService;
            // Open clicks the tool's inner button and requires exactly one toplevel window of this
            // type.
            var options = Open<FloatingCameraOptions>(this.Tool("Camera"));
            Descendants(options).OfType<HScale>().Single(s => s.Name == "hFOV").Value = 75;
            Descendants(options).OfType<HScale>().Single(s => s.Name == "hSpeed").Value = 30;

            // The window takes the values back from the messages on the main loop before it goes
            // (a focus loss may have closed it meanwhile).
            var until = DateTime.UtcNow.AddMilliseconds(200);
            RunUntil(() => DateTime.UtcNow > until);
            // Destroyed only if it is still listed, so a window that a focus loss already closed
            // is left alone.
            if (Window.ListToplevels().Contains(options))
            {
                options.Destroy();
            }
            // The scale holds degrees and the camera holds radians; the two are compared to four
            // decimal places.
            Assert.Equal(MathHelper.ToRadians(75), Scene.ViewportCamera3D.FieldOfView, 4);
            Assert.Equal(30, Scene.ViewportCamera3D.Speed, 4);

            try
            {
                bool loaded = false;
                EventHandler onLoaded = (s, e) => loaded = true;
                WaveEditorServices.ProjectService.OnProjectLoaded += onLoaded;
                WaveEditorServices.MessengerService.Send(new LoadProjectMessage(this.fixture.ProjectFile));
                // The project load gets a longer limit than the other waits.
                RunUntil(() => loaded, 180);
                // Removed right after the load, so the handler does not stay on the shared service
                // past this test.
                WaveEditorServices.ProjectService.OnProjectLoaded -= onLoaded;
                // Loaded can fire before the hierarchy is filled, so the test also waits for the
                // fixture project's Box entity.
                RunUntil(() => this.fixture.Panel<EntitiesHierarchy>().Names().Contains("Box"));

                Assert.Equal(MathHelper.ToRadians(75), preferences.Camera3dFOV, 4);
                Assert.Equal(MathHelper.ToRadians(75), Scene.ViewportCamera3D.FieldOfView, 4);
            }
            finally
            {
                // Puts back π/4 and 10 whatever the outcome, so later tests see those values.
                preferences.Camera3dFOV = MathHelper.PiOver4;
                preferences.Camera3dSpeed = 10;
            }
        }

        [Fact]
        public void TheDiagnosticBoxShowsTheDiagnosticsInTheTopLeftOfTheView()
        {
            var options = Open<FloatingCameraOptions>(this.Tool("Camera"));
            var diagnostic = Descendants(options).OfType<CheckButton>().Single(c => c.Name == "cDiagnostic");
            diagnostic.Active = true;
            // TopLeftYellow renders new frames, so each count follows the checkbox state set just
            // before it.
            int shown = TopLeftYellow();
            diagnostic.Active = false;
            int hidden = TopLeftYellow();
            options.Destroy();

            Assert.True(shown > 50, shown + " yellow pixels of the diagnostics");
            Assert.Equal(0, hidden);
        }

        [Fact]
        public void UntickingALayerHidesItsEntitiesInTheView()
        {
            var messenger = WaveEditorServices.MessengerService;
            messenger.Send(new CreateLightMessage(CreateLightMessage.LightType.Directional));
            messenger.Send(new CreatePrimitiveMessage(CreatePrimitiveMessage.PrimitiveType.Teapot));
            messenger.Send(new SelectEntityMessage(new List<string>()));
            int shown = Lit();

            var layers = Open<FloatingShowOptions>(this.Tool("Layers"));
            // Filtered on Visible so that Single finds just the shown Opaque check button.
            var opaque = Descendants(layers).OfType<CheckButton>().Single(c => c.Label == "Opaque" && c.Visible);
            opaque.Active = false;
            int hidden = Lit();
            opaque.Active = true;
            layers.Destroy();

            // Cleanup removes both created entities by name; the Lit call renders frames between
            // the selection and the removal.
            messenger.Send(new SelectEntityMessage(new List<string> { "teapot", "directionalLight" }));
            Lit();
            messenger.Send(new RemoveSelectedEntityMessage());
            RunUntil(() => !this.fixture.Panel<EntitiesHierarchy>().Names().Contains("teapot"));

            Assert.True(shown > 100, shown + " lit pixels of the teapot");
            Assert.Equal(0, hidden);
        }

        /// <summary>
        /// Counts the nearly white pixels (the lit side of the teapot) of the viewport's next frames.
        /// </summary>
        private static int Lit()
        {
            // Cast to GameApp for RenderFrame; three frames are rendered and only the last one's
            // bytes are kept.
            var app = (GameApp)WaveEngine.Framework.Game.Current.Application;
            byte[] frame = null;
            for (int i = 0; i < 3; i++)
            {
                frame = app.RenderFrame();
            }

            // Four bytes per pixel; a pixel counts when each of its first three bytes exceeds 220.
            return Enumerable.Range(0, frame.Length / 4).Count(i => frame[i * 4] > 220 && frame[(i * 4) + 1] > 220 && frame[(i * 4) + 2] > 220);
        }

        /// <summary>
        /// Counts the pixels of the viewport's next frames whose colour passes the test.
        /// </summary>
        private static int Count(Func<byte, byte, byte, bool> test)
        {
            var app = (GameApp)WaveEngine.Framework.Game.Current.Application;
            byte[] frame = null;
            for (int i = 0; i < 3; i++)
            {
                frame = app.RenderFrame();
            }

            // Uses the same layout as Lit, but the colour rule is passed in as the test.
            return Enumerable.Range(0, frame.Length / 4).Count(i => test(frame[i * 4], frame[(i * 4) + 1], frame[(i * 4) + 2]));
        }

        private static bool IsWhite(byte r, byte g, byte b) => r > 240 && g > 240 && b > 240;

        private static bool IsBlack(byte r, byte g, byte b) => r < 20 && g < 20 && b < 20;

        /// <summary>
        /// Counts the yellow pixels (the diagnostics' lines) in the top left 200×60 of the viewport's next frames.
        /// </summary>
        private static int TopLeftYellow()
        {
            var app = (GameApp)WaveEngine.Framework.Game.Current.Application;
            byte[] frame = null;
            for (int i = 0; i < 3; i++)
            {
                frame = app.RenderFrame();
            }

            // Byte offset of pixel (x, y) is (y × Width + x) × 4; for example, x = 10, y = 2 on a
            // view 640 wide gives (1280 + 10) × 4 = 5160. A pixel counts as yellow when its first
            // two bytes exceed 200 and its third is below 80.
            return Enumerable.Range(0, 60).SelectMany(y => Enumerable.Range(0, 200).Select(x => ((y * app.Width) + x) * 4))
                .Count(i => frame[i] > 200 && frame[i + 1] > 200 && frame[i + 2] < 80);
        }

        /// <summary>
        /// Clicks a tool button and gets the floating window it opens.
        /// </summary>
        private static T Open<T>(ToolItem tool)
            where T : Window
        {
            ((Button)((ToolButton)tool).Child).Click();
            // Single throws if the click opened no window of type T, or more than one.
            return Window.ListToplevels().OfType<T>().Single();
        }

        private ToolItem Tool(string label)
        {
            // Finds the toolbar button by its label text; the label must be unique on the window.
            return Descendants(this.fixture.Window).OfType<ToolButton>().Single(b => b.Label == label);
        }

        /// <summary>
        /// Clicks the entity hierarchy's create button and reads the menu it pops up.
        /// </summary>
        private string[] PlusMenu()
        {
            var hierarchy = this.fixture.Panel<EntitiesHierarchy>();
            Descendants(hierarchy).OfType<Button>().Single(b => b.TooltipMarkup == "Create entity").Click();
            // Searches every toplevel's descendants; the popped-up menu must be the only visible
            // Menu.
            var menu = Window.ListToplevels().SelectMany(Descendants).OfType<Menu>().Single(m => m.Visible);
            // An item whose child is not a Label gives a null entry in the result.
            var labels = menu.Children.OfType<MenuItem>().Select(i => (i.Child as Label)?.LabelProp).ToArray();
            // Popped down before returning, so the next call finds only its own menu visible.
            menu.Popdown();
            return labels;
        }
    }
}
