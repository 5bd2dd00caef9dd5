using System;
using WaveEngine.Common;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;
using WaveTestCore;

namespace WaveTestCoreExample
{
    /// <summary>
    /// The game's host: it builds the game with its scene and runs the loop, handing each frame
    /// to the <see cref="TestingEngine"/> while a test runner records or replays it.
    /// </summary>
    public class ExampleApplication : IApplication
    {
        private Game game;
        private bool exited;

        public ExampleApplication()
        {
            this.Adapter = new HeadlessAdapter(this.Width, this.Height);
        }

        public IAdapter Adapter { get; }

        public bool FullScreen { get; set; }

        public int Width => 320;

        public int Height => 240;

        public double FrameRate => 60;

        public bool IsEditor => false;

        public ExecutionMode ExecutionMode => ExecutionMode.Game;

        public static void Main()
        {
            using (var application = new ExampleApplication())
            {
                application.Run();
            }
        }

        /// <summary>
        /// Reads .wetest and, in test mode, waits for the runner's command; then runs the loop
        /// until the game exits (or, outside test mode, the scripted keys run out) and sends the
        /// result.
        /// </summary>
        public void Run()
        {
            var testingEngine = new TestingEngine(this);
            testingEngine.Initialize();
            this.Initialize();

            Exception error = null;
            var step = TimeSpan.FromSeconds(1 / this.FrameRate);
            try
            {
                while (!this.exited && (testingEngine.IsInTestMode || !((ScriptedKeyboard)this.Adapter.InputManager).Finished))
                {
                    if (testingEngine.IsInTestMode)
                    {
                        testingEngine.VisualTestUpdate(step);
                        testingEngine.VisualTestDraw(step);
                    }
                    else
                    {
                        this.Update(step);
                        this.Draw(step);
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            testingEngine.SendResponse(error).Wait();
        }

        public void Initialize()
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

        public void Update(TimeSpan elapsedTime) => this.game.UpdateFrame(elapsedTime);

        public void Draw(TimeSpan elapsedTime) => this.game.DrawFrame(elapsedTime);

        public void Exit() => this.exited = true;

        public void OnActivated()
        {
        }

        public void OnDeactivate()
        {
        }

        public void ResizeScreen(int width, int height)
        {
        }

        public void Dispose()
        {
        }
    }
}
