/*
 * Read-only details of a video on a disposable object: duration, width, height and path.
 */
using System;

namespace WaveEngine.Common.Media
{
    public interface IVideoInfo : IDisposable
    {
        TimeSpan Duration
        {
            get;
        }

        int Width
        {
            get;
        }

        int Height
        {
            get;
        }

        string Path
        {
            get;
        }
    }
}
