/*
 * Starts the example: Main creates an App window and runs it, disposing it once Run returns.
 * Initialize creates the Game, ties it to the app and switches to ExampleScene. Update and Draw
 * then forward each frame to the game.
 */
using System;
using WaveEngine.Adapter;
using WaveEngine.Framework;
using WaveEngine.Framework.Services;

namespace AdapterExample
{
    /// <summary>
    /// Runs the example game in an OpenGL window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            using (var app = new App())
            {
                app.Run();
            }
        }
    }

    /// <summary>
    /// The window application: one game, started on the example scene.
    /// </summary>
    public class App : WinGLApplication
    {
        private Game game;

        public App()
        {
            this.WindowTitle = "WaveEngine adapter example";
        }

        public override void Initialize()
        {
            this.game = new Game();
            this.game.Initialize(this);
            WaveServices.ScreenContextManager.To(new ScreenContext(new ExampleScene()));
        }

        public override void Update(TimeSpan elapsedTime)
        {
            // Once the game reports it has exited, frames are no longer forwarded to it.
            if (!this.game.HasExited)
            {
                this.game.UpdateFrame(elapsedTime);
            }
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            if (!this.game.HasExited)
            {
                this.game.DrawFrame(elapsedTime);
            }
        }
    }
}
