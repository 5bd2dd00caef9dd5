/*
 * One frame of a timeline: its elapsed time in ticks, plus input and screenshot state, both
 * non-null by default.
 */
using Newtonsoft.Json;
using ScreenShot.Models.States;

namespace ScreenShot.Models
{
    public class Update
    {
        public long Instant { get; set; }
        public InputState InputState { get; set; } = new InputState();
        public ScreenshotState ScreenshotState { get; set; } = new ScreenshotState();
    }
}
