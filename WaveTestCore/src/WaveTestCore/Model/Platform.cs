/*
 * Platform values stored on a timeline when TimelineService.Init starts it.
 */
namespace WaveTestCore.Model
{
    public enum Platform
    {
        Windows,

        Android,

        MacOS,

        Linux
    }
}
