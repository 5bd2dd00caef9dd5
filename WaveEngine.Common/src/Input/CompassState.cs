namespace WaveEngine.Common.Input
{
    /// <summary>
    /// State of the compass sensor, as its listener reports it.
    /// </summary>
    public struct CompassState
    {
        /// <summary>
        /// Whether the sensor exists on this device.
        /// </summary>
        public bool IsConnected;
    }
}
