/*
 * An object with a settable ExecutionState that can be initialized, paused and resumed.
 */
namespace WaveEngine.Common.Helpers
{
    public interface IPausable
    {
        ExecutionState State { get; set; }

        void Initialize();

        void Pause();

        void Resume();
    }
}
