/*
 * Keeps captured screenshots in memory in the order they are added. Init must run before
 * AddScreenshot, because the list is null until then. Calling Init again starts a fresh list, and
 * GetScreenshots returns the live list rather than a copy.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using TestAppCommon.Services.Interfaces;
using WaveTestCore.Model;

namespace TestAppCommon.Services
{
    using ScreenShot = WaveTestCore.Model.ScreenShot;

    public class ScreenshotService : IScreenshotService
    {
        private List<ScreenShot> screenshots;

        public void AddScreenshot(byte[] screenshotRawState, int width, int height)
        {
            this.screenshots.Add(new ScreenShot() { Data = screenshotRawState, Width = width, Height = height });
        }

        public List<ScreenShot> GetScreenshots()
        {
            return this.screenshots;
        }

        public void Init()
        {
            this.screenshots = new List<ScreenShot>();
        }
    }
}
