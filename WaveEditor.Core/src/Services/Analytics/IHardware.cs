namespace WaveEditor.Core.Services.Analytics.Hardware
{
    /// <summary>
    /// The machine's hardware, as the analytics header describes it.
    /// </summary>
    public interface IHardware
    {
        /// <summary>
        /// Gets the processor name.
        /// </summary>
        string ProcessorName { get; }
    }
}
