namespace WaveEngine.Framework.Services
{
    using WaveEngine.Common;

    /// <summary>
    /// Service under which the game registers its scheduled game actions. The framework
    /// registers it at start; nothing in this framework schedules actions on it.
    /// </summary>
    public class GameActionScheduler : Service
    {
    }
}
