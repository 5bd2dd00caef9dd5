namespace $safeprojectname$
{
    using AppKit;
    using WaveEngine.Adapter;

    /// <summary>
    /// Starts the game of project $safeprojectname$ in a macOS window.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            NSApplication.Init();
            SimpleApp.Run(new Game());
        }
    }
}
