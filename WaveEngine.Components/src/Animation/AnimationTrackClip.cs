namespace WaveEngine.Components.Animation
{
    using WaveEngine.Framework.Animation;

    /// <summary>
    /// A clip of a model as it plays: the clip, the range of frames played and the playback
    /// time inside it.
    /// </summary>
    public class AnimationTrackClip
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationTrackClip"/> class, over the
        /// whole clip.
        /// </summary>
        /// <param name="clip">The clip.</param>
        public AnimationTrackClip(AnimationClip clip)
        {
            this.Clip = clip;
            this.StartFrame = 0;
            this.EndFrame = clip.Duration * clip.Framerate;
        }

        /// <summary>
        /// Gets the clip.
        /// </summary>
        public AnimationClip Clip { get; private set; }

        /// <summary>
        /// Gets the first frame played.
        /// </summary>
        public float StartFrame { get; private set; }

        /// <summary>
        /// Gets the last frame played.
        /// </summary>
        public float EndFrame { get; private set; }

        /// <summary>
        /// Sets the range of frames played, and moves the playback into it.
        /// </summary>
        /// <param name="startFrame">The first frame.</param>
        /// <param name="endFrame">The last frame.</param>
        public void UpdateAnimationRange(float startFrame, float endFrame)
        {
            this.StartFrame = startFrame;
            this.EndFrame = endFrame;
            if (this.Frame < startFrame || this.Frame > endFrame)
            {
                this.Frame = startFrame;
            }
        }

        /// <summary>
        /// Gets or sets the current frame.
        /// </summary>
        internal float Frame { get; set; }
    }
}
