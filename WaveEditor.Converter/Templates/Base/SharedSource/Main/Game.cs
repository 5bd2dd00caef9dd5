namespace $safeprojectname$
{
    using WaveEngine.Common;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Services;

    /// <summary>
    /// The game of project $safeprojectname$: loads the game info and shows the first scene.
    /// </summary>
    public class Game : WaveEngine.Framework.Game
    {
        public override void Initialize(IApplication application)
        {
            base.Initialize(application);

            this.Load("$safeprojectname$.wgame");

            WaveServices.ScreenContextManager.To(new ScreenContext(new MyScene()));
        }
    }
}
