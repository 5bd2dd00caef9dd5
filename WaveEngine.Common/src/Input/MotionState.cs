namespace WaveEngine.Common.Input
{
    /// <summary>
    /// State of the motion sensor, as its listener reports it.
    /// </summary>
    public struct MotionState
    {
        /// <summary>
        /// Whether the sensor exists on this device.
        /// </summary>
        public bool IsConnected;
    }
}
