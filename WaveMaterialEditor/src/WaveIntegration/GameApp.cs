/*
 * Hosts a Game inside a form application. Initialize creates the Game, starts it with this host,
 * and raises Initialized with it. Later update, draw and activation calls are passed on to it.
 */
using System;
using WaveEngine.Adapter;
using WaveEngine.Common;
using WaveEngine.Common.Math;
using WaveMaterialEditor.Viewport;


namespace WaveMaterialEditor.WaveIntegration
{
    public class GameApp : FormApplication
    {
        public Game Game;

        /// <summary>
        /// Occurs when the GL is initialized
        /// </summary>
        public event EventHandler<Game> Initialized;

        public GameApp(int width, int height) : base(width, height)
        {
        }

        public override void Initialize()
        {
            this.Game = new Game();
            this.Game.Initialize(this);

            if (this.Initialized != null)
            {
                this.Initialized(this, this.Game);
            }
        }

        public override void Update(TimeSpan elapsedTime)
        {
            // Game stays null until Initialize runs, and frames stop being forwarded once the game
            // has exited.
            if (this.Game != null && !this.Game.HasExited)
            {
                this.Game.UpdateFrame(elapsedTime);
            }
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            if (this.Game != null && !this.Game.HasExited)
            {
                this.Game.DrawFrame(elapsedTime);
            }
        }

        public override void OnActivated()
        {
            base.OnActivated();

            // Activation changes reach the Game only after it exists; the base handling runs first
            // either way.
            if (this.Game != null)
            {
                this.Game.OnActivated();
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            if (this.Game != null)
            {
                this.Game.OnDeactivated();
            }
        }
    }
}
