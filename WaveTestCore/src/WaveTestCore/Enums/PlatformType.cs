/*
 * Enum of target platform kinds; the model's Platform enum lists more values.
 */
namespace WaveTestCore.Enums
{
    public enum PlatformType
    {
        Windows,
        Android
    }
}
