/*
 * Runs the template game in a window titled with the project name: Main creates, runs and disposes
 * the application, whose Initialize builds the Game that Update and Draw then forward each frame
 * to.
 */
namespace $safeprojectname$
{
    using System;
    using WaveEngine.Adapter;

    /// <summary>
    /// Starts the game of project $safeprojectname$ in an OpenGL window.
    /// </summary>
    public class Program : WinGLApplication
    {
        private Game game;

        public Program()
        {
            this.WindowTitle = "$safeprojectname$";
        }

        public static void Main(string[] args)
        {
            using (var program = new Program())
            {
                program.Run();
            }
        }

        public override void Initialize()
        {
            this.game = new Game();
            this.game.Initialize(this);
        }

        public override void Update(TimeSpan elapsedTime)
        {
            // The game is only set in Initialize, so each frame relies on Initialize having run
            // first.
            this.game.UpdateFrame(elapsedTime);
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            this.game.DrawFrame(elapsedTime);
        }
    }
}
