namespace TestAppCommon.Services.Interfaces
{
    /// <summary>
    /// Provides the exit path used when the engine fails.
    /// </summary>
    public interface ITestLauncherService
    {
        /// <summary>
        /// Forces the exit if wavee engine fails during some algorythm
        /// </summary>
        void ForceExitWave();
    }
}
