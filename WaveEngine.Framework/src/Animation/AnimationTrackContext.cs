namespace WaveEngine.Framework.Animation
{
    /// <summary>
    /// The playing state of one clip: a value buffer per channel that sampling evaluates into, so
    /// that a clip can be played by several players at once.
    /// </summary>
    public class AnimationTrackContext
    {
        /// <summary>
        /// Gets the clip this context is for.
        /// </summary>
        public AnimationClip Clip { get; private set; }

        /// <summary>
        /// The last evaluated value of each channel, by the channel's index in the clip.
        /// </summary>
        public object[] Values;

        /// <summary>
        /// Prepares the context for a clip.
        /// </summary>
        /// <param name="clip">The clip.</param>
        public void Initialize(AnimationClip clip)
        {
            this.Clip = clip;
            this.Values = new object[clip.Channels.Count];
        }
    }
}
