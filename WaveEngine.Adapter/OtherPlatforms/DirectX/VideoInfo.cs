/*
 * Holds a video's duration, pixel size and path, which only code in this assembly can set, plus a
 * flag that starts false and marks whether they have been filled in.
 */
using System;
using WaveEngine.Common.Media;

namespace WaveEngine.DirectX
{
    public class VideoInfo : IVideoInfo, IDisposable
    {
        public TimeSpan Duration { get; internal set; }

        public int Width { get; internal set; }

        public int Height { get; internal set; }

        public string Path { get; internal set; }

        internal bool IsInitialized { get; set; }

        public VideoInfo()
        {
            this.IsInitialized = false;
        }

        public void Dispose()
        {
        }
    }
}
