/*
 * Hosts a Game inside a FormApplication window. Initialize creates the Game, passes it this
 * application and then raises Initialized with it. The per-frame Update and Draw overrides and the
 * activation callbacks pass their calls on to that Game.
 */
using System;
using WaveAssetViewer.Viewport;
using WaveEngine.Adapter;

namespace WaveAssetViewer.WaveIntegration
{
    public class GameApp : FormApplication
    {
        public event EventHandler<Game> Initialized;

        public Game Game;

        public GameApp(int width, int height) : base(width, height)
        {
        }

        public override void Initialize()
        {
            Game = new Game();
            Game.Initialize(this);

            // Raised only after Game.Initialize returns, so subscribers receive a Game that has
            // already been initialized.
            this.Initialized?.Invoke(this, this.Game);
        }

        public override void Update(TimeSpan elapsedTime)
        {
            // Game stays null until Initialize runs, and once HasExited is true frames are no
            // longer updated or drawn.
            if (this.Game != null && this.Game.HasExited == false)
            {
                this.Game.UpdateFrame(elapsedTime);
            }
        }

        public override void Draw(TimeSpan elapsedTime)
        {
            if (this.Game != null && this.Game.HasExited == false)
            {
                this.Game.DrawFrame(elapsedTime);
            }
        }

        public override void OnActivated()
        {
            base.OnActivated();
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
