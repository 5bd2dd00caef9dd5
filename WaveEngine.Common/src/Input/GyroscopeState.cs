namespace WaveEngine.Common.Input
{
    /// <summary>
    /// State of the gyroscope sensor, as its listener reports it.
    /// </summary>
    public struct GyroscopeState
    {
        /// <summary>
        /// Whether the sensor exists on this device.
        /// </summary>
        public bool IsConnected;
    }
}
