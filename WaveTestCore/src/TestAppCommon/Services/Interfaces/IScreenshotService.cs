/*
 * Stores raw screenshot bytes with their pixel size. Init starts a new collection and
 * GetScreenshots returns it.
 */
using System.Collections.Generic;
using WaveTestCore.Model;

namespace TestAppCommon.Services.Interfaces
{
    using ScreenShot = WaveTestCore.Model.ScreenShot;

    public interface IScreenshotService
    {
        void Init();

        void AddScreenshot(byte[] screenshotRawState, int width, int height);

        List<ScreenShot> GetScreenshots();
    }
}
