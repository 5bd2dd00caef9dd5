/*
 * Capture states, where Preview is zero and so is the default value.
 */
namespace WaveEngine.Common.Media
{
    public enum CameraCaptureState
    {
        Preview = 0,
        Recording = 1,
        Stopped = 2
    }
}
