namespace WaveEngine.Common
{
    /// <summary>
    /// The mode the application runs in.
    /// </summary>
    public enum ExecutionMode
    {
        /// <summary>
        /// A game on its own.
        /// </summary>
        Game,

        /// <summary>
        /// Inside the editor, while editing.
        /// </summary>
        Editor,

        /// <summary>
        /// Inside the editor, while the scene is simulated.
        /// </summary>
        Play,
    }
}
