/*
 * Captures the current WaveEngine screen context into a temporary render target sized to the
 * viewport and returns its pixels as a flat RGBA byte array. GetWaveCapture uses the width and
 * height helpers, and callers that store the capture read the same helpers. This keeps the byte
 * count equal to width × height × 4.
 */
#pragma warning disable 1591

using System;
using WaveEngine.Common.Graphics;
using WaveEngine.Framework.Services;

namespace TestAppCommon.Helpers
{
    public static class ScreenshotHelper
    {
        public static byte[] GetWaveCapture(TimeSpan elapsedTime)
        {
            var graphicsDevice = WaveServices.GraphicsDevice;
            var screenContext = WaveServices.ScreenContextManager.CurrentContext;
            var renderTargetManager = graphicsDevice.RenderTargets;
            int width = ScreenshotHelper.GetWaveCaptureWidth();
            int height = ScreenshotHelper.GetWaveCaptureHeight();

            // The target is borrowed from the render target manager and handed back once its
            // pixels have been copied out.
            RenderTarget tempScreenShot = renderTargetManager.GetTemporalRenderTarget(width, height, PixelFormat.R8G8B8A8);

            screenContext.TakeSnapshot(tempScreenShot, elapsedTime);
            Color[] actualPixels = renderTargetManager.GetData(tempScreenShot);

            renderTargetManager.ReleaseTemporalRenderTarget(tempScreenShot);

            return ScreenshotHelper.FromColorToBytes(actualPixels);
        }

        public static int GetWaveCaptureWidth()
        {
            var viewport = WaveServices.GraphicsDevice.Viewport;

            // The cast drops any fractional part of the viewport size.
            return (int)viewport.Width;
        }

        public static int GetWaveCaptureHeight()
        {
            var viewport = WaveServices.GraphicsDevice.Viewport;

            return (int)viewport.Height;
        }

        private static byte[] FromColorToBytes(Color[] colors)
        {            
            // Each pixel becomes four bytes in R, G, B, A order. For example, a 2×2 capture gives
            // 4 colors and a 16-byte array, and an empty color array gives an empty byte array.
            byte[] capture = new byte[colors.Length * 4];

            int colorIndex = 0;
            int byteIndex = 0;

            while (colorIndex < colors.Length)
            {
                capture[byteIndex] = colors[colorIndex].R;
                capture[byteIndex + 1] = colors[colorIndex].G;
                capture[byteIndex + 2] = colors[colorIndex].B;
                capture[byteIndex + 3] = colors[colorIndex].A;

                colorIndex++;
                byteIndex += 4;
            }

            return capture;
        }
    }
}
