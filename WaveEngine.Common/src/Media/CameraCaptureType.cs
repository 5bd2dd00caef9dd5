/*
 * Which camera to capture from, where Back is zero and so is the default.
 */
namespace WaveEngine.Common.Media
{
    public enum CameraCaptureType
    {
        Back = 0,
        Front = 1
    }
}
