namespace WaveEngine.Common.Input
{
    /// <summary>
    /// State of the accelerometer sensor, as its listener reports it.
    /// </summary>
    public struct AccelerometerState
    {
        /// <summary>
        /// Whether the sensor exists on this device.
        /// </summary>
        public bool IsConnected;
    }
}
