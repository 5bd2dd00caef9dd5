namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// NonInitialized is -1, which keeps it apart from the zero-valued Running state.
    /// </summary>
    public enum ExecutionState
    {
        NonInitialized = -1,
        Running = 0,
        Paused = 1,
    }
}
