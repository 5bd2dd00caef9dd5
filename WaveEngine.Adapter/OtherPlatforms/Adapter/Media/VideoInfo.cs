using System;
using Foundation;
using QTKit;
using WaveEngine.Common.Media;

namespace WaveEngine.Adapter.Media
{
    /// <summary>
    /// Video information class implementation
    /// </summary>
    public class VideoInfo : IVideoInfo
    {
        /// <summary>
        /// Gets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public int Width { get; private set; }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public int Height { get; private set; }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path
        {
            get;
            private set;
        }

        internal QTMovie Movie
        {
            get;
            private set;
        }

        internal VideoInfo(string path)
        {
            Path = path;

            NSError error;
            // The error is reported through the out parameter; any non-null error aborts
            // construction.
            Movie = QTMovie.FromMovieNamed(path, out error);
            if (error != null)
            {
                throw new InvalidOperationException("Error loading Video Info: " + error.LocalizedDescription);
            }

            // NaturalSize is the movie's pixel size, stored in an NSValue.
            var naturalSize = ((NSValue)Movie.GetAttribute(QTMovie.NaturalSizeAttribute));
            Width = (int)naturalSize.CGSizeValue.Width;
            Height = (int)naturalSize.CGSizeValue.Height;

            var durationTime = Movie.Duration;
            // The duration is a count of ticks divided by ticks per second, for example 3000 over
            // 600 gives 5 seconds.
            Duration = TimeSpan.FromSeconds(durationTime.TimeValue / (double)durationTime.TimeScale);
        }

        public void Dispose()
        {
        }
    }
}
