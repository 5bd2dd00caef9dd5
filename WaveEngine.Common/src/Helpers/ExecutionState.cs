namespace WaveEngine.Common.Helpers
{
    /// <summary>
    /// NonInitialized is the zero value, so default(ExecutionState) reads as not initialized.
    /// Running, Active and Resumed are one value: the back ends set Running or Active after
    /// Initialize and Resume, and the physics manager steps a simulation that is Resumed.
    /// </summary>
    public enum ExecutionState
    {
        NonInitialized = 0,
        None = NonInitialized,
        Running = 1,
        Active = Running,
        Resumed = Running,
        Paused = 2,
    }
}
