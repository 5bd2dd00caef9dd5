namespace $safeprojectname$
{
    using WaveEngine.Framework;

    /// <summary>
    /// The scene edited in Content/MyScene.wscene.
    /// </summary>
    public class MyScene : Scene
    {
        protected override void CreateScene()
        {
            this.Load("Content/MyScene.wscene");
        }
    }
}
