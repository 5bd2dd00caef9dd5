using System;
using WaveEngine.Adapter;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;
using WaveTestCore;

namespace WaveTestCoreExample
{
    /// <summary>
    /// The game's host: the adapter's window runs the loop; while a test runner records or
    /// replays the game, each frame goes to the <see cref="TestingEngine"/>, which runs the game's
    /// frame through this application's own Update and Draw.
    /// </summary>
    public class ExampleApplication : WinGLApplication
    {
        private readonly ITestingEngine testingEngine;
        private Game game;
        private bool inTestFrame;

        public ExampleApplication()
        {
            this.Width = 320;
            this.Height = 240;
            this.WindowTitle = "WaveTestCore example";
            this.testingEngine = new TestingEngine(this);
        }

        /// <summary>
        /// Reads .wetest and, in test mode, waits for the runner's command; runs the window until
        /// the game exits; sends the result.
        /// </summary>
        public static void Main()
        {
            using (var application = new ExampleApplication())
            {
                application.testingEngine.Initialize();
                Exception error = null;
                try
                {
                    application.Run();
                }
                catch (Exception e)
                {
                    error = e;
                }

                application.testingEngine.SendResponse(error).Wait();
            }
        }

        public override void Initialize()
        {
            this.game = new Game();
            this.game.Initialize(this);
            WaveServices.ScreenContextManager.To(new ScreenContext(new ExampleScene()));

            // The switch to the scene waits for an update, the viewport for a draw: one frame
            // here puts both in place, so that a replay can capture the screen before its first
            // frame.
            this.game.UpdateFrame(TimeSpan.Zero);
            this.game.DrawFrame(TimeSpan.Zero);
        }

        /// <summary>
        /// A frame from the window goes to the testing engine in test mode; the frame the testing
        /// engine runs, and every frame outside test mode, is the game's.
        /// </summary>
        public override void Update(TimeSpan elapsedTime)
        {
            if (this.testingEngine.IsInTestMode && !this.inTestFrame)
            {
                this.inTestFrame = true;
                this.testingEngine.VisualTestUpdate(elapsedTime);
                this.inTestFrame = false;
            }
            else
            {
                this.game.UpdateFrame(elapsedTime);
            }
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            if (this.testingEngine.IsInTestMode && !this.inTestFrame)
            {
                this.inTestFrame = true;
                this.testingEngine.VisualTestDraw(elapsedTime);
                this.inTestFrame = false;
            }
            else
            {
                this.game.DrawFrame(elapsedTime);
            }
        }
    }
}
