namespace WaveEngine.Physics
{
    /// <summary>
    /// Simulation status enum, indicates simulation status
    /// </summary>
    public enum SimulationStatusEnum
    {
        /// <summary>
        /// It indicates the simulation is not initialized.
        /// </summary>
        NonInitialized = -1,

        /// <summary>
        /// It indicates the simulation is running.
        /// </summary>
        Running = 0,

        /// <summary>
        /// It indicates the simulation is paused.
        /// </summary>
        Paused = 1
    }
}
