using WaveEditor.Core.Services.Analytics.Hardware;

namespace WaveEditor.Core.Services.Analytics.OperationSystem
{
    /// <summary>
    /// The operating system that the editor runs on, as the analytics header describes it.
    /// </summary>
    public interface IOperatingSystem
    {
        /// <summary>
        /// Gets the platform name.
        /// </summary>
        string Platform { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Gets the machine's hardware.
        /// </summary>
        IHardware Hardware { get; }
    }
}
