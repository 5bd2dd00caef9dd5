namespace WaveEngine.Framework.Services
{
    using WaveEngine.Common.Media;

    /// <summary>
    /// A video that the <see cref="VideoPlayer"/> can play, over the video info of the platform.
    /// </summary>
    public sealed class VideoInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideoInfo"/> class.
        /// </summary>
        /// <param name="internalVideoInfo">The video info of the platform.</param>
        internal VideoInfo(IVideoInfo internalVideoInfo)
        {
            this.InternalVideoInfo = internalVideoInfo;
        }

        /// <summary>
        /// Gets the path of the video.
        /// </summary>
        public string Path
        {
            get { return this.InternalVideoInfo.Path; }
        }

        /// <summary>
        /// Gets the video info of the platform.
        /// </summary>
        internal IVideoInfo InternalVideoInfo { get; private set; }
    }
}
