using ScreenShot.Models;
using TestAppCommon.Services.Interfaces;
using WaveTestCore.Model;
using WaveTestCore.Services.Interfaces;

namespace TestAppCommon.Services
{
    /// <summary>
    /// Holds one timeline per recording; Init must run before AddUpdate or serialization.
    /// </summary>
    public class TimelineService : ITimelineService
    {
        private Timeline timeline;

        readonly IJsonSerializatorService jsonSerializatorService;

        public TimelineService(IJsonSerializatorService jsonSerializatorService)
        {
            this.jsonSerializatorService = jsonSerializatorService;
        }

        /// <summary>
        /// Adds an update to the timeline.
        /// </summary>
        /// <param name="update">Update.</param>
        public void AddUpdate(Update update)
        {
            this.timeline.Updates.Add(update);
        }

        public void Init(Platform platform)
        {
            // A new timeline replaces the old one, so updates from earlier runs are dropped.
            this.timeline = new Timeline();
            this.timeline.Platform = platform;
        }

        /// <summary>
        /// Serializes the timeline and returns its JSON value.
        /// </summary>
        public string SerializeTimeline()
        {
            return this.jsonSerializatorService.Serialize<Timeline>(this.timeline);
        }

        /// <summary>
        /// DeSerializes the timeline from a JSON string.
        /// </summary>
        public Timeline DeSerializeTimeline(string timelineJson)
        {
            // The null start is always replaced by the deserializer's result.
            Timeline timeline = null;

            timeline = this.jsonSerializatorService.Deserialize<Timeline>(timelineJson);

            return timeline;
        }
    }
}
