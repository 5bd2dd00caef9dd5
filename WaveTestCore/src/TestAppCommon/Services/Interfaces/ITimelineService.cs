/*
 * Builds a timeline of updates for one platform after Init, and converts timelines to and from
 * JSON.
 */
using ScreenShot.Models;
using WaveTestCore.Model;

namespace TestAppCommon.Services.Interfaces
{
    public interface ITimelineService
    {
        string SerializeTimeline();

        Timeline DeSerializeTimeline(string timelineJson);

        void Init(Platform platform);

        void AddUpdate(Update update);
    }
}
