namespace WaveEngine.Components.Animation
{
    using System;
    using System.Runtime.Serialization;
    using WaveEngine.Components.Graphics2D;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Animation;

    /// <summary>
    /// Plays the sprites of the entity's sprite sheet one after another: the frame is the index
    /// of the sprite in the sheet, and the sprite atlas shows it.
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Animation")]
    public class Animation2D : Behavior
    {
        /// <summary>
        /// The sprite atlas whose sprite is changed.
        /// </summary>
        [RequiredComponent]
        private SpriteAtlas atlas;

        private int frame;

        private int firstFrame;

        private int lastFrame;

        private bool loop;

        private float speed;

        private int framesPerSecond;

        /// <summary>
        /// The seconds played since the first frame of the range.
        /// </summary>
        private float elapsed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Animation2D"/> class.
        /// </summary>
        public Animation2D()
            : base("Animation2D")
        {
        }

        /// <summary>
        /// Gets the name of the animation played last.
        /// </summary>
        public string CurrentAnimation { get; private set; }

        /// <summary>
        /// Gets the state of the playback.
        /// </summary>
        public AnimationState State { get; private set; }

        /// <summary>
        /// Gets or sets the frame, the index of the sprite shown; setting it shows that sprite.
        /// </summary>
        public int Frame
        {
            get
            {
                return this.frame;
            }

            set
            {
                this.frame = value;
                this.elapsed = this.framesPerSecond > 0 ? (value - this.firstFrame) / (float)this.framesPerSecond : 0;
                this.ShowFrame();
            }
        }

        /// <summary>
        /// Plays a range of frames of the sheet.
        /// </summary>
        /// <param name="name">The name the animation goes by.</param>
        /// <param name="firstFrame">The first frame.</param>
        /// <param name="lastFrame">The last frame.</param>
        /// <param name="loop">Whether the range loops; otherwise the playback stops on the last frame.</param>
        /// <param name="speed">The speed, 1 being the frame rate's own.</param>
        /// <param name="framesPerSecond">The frame rate.</param>
        public void PlayAnimation(string name, int firstFrame, int lastFrame, bool loop, float speed, int framesPerSecond)
        {
            this.CurrentAnimation = name;
            this.firstFrame = firstFrame;
            this.lastFrame = lastFrame;
            this.loop = loop;
            this.speed = speed;
            this.framesPerSecond = framesPerSecond;
            this.Frame = firstFrame;
            this.State = AnimationState.Playing;
        }

        /// <summary>
        /// Goes on playing from the frame where the playback stopped.
        /// </summary>
        public void ResumeAnimation()
        {
            if (this.CurrentAnimation != null)
            {
                this.State = AnimationState.Playing;
            }
        }

        /// <summary>
        /// Stops the playback on the current frame.
        /// </summary>
        public void StopAnimation()
        {
            this.State = AnimationState.Stopped;
        }

        /// <summary>
        /// Moves the playback on by the elapsed time.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            if (this.State != AnimationState.Playing)
            {
                return;
            }

            this.elapsed += (float)gameTime.TotalSeconds * this.speed;
            int count = this.lastFrame - this.firstFrame + 1;
            int played = (int)(this.elapsed * this.framesPerSecond);

            if (played >= count && !this.loop)
            {
                this.frame = this.lastFrame;
                this.State = AnimationState.Stopped;
            }
            else
            {
                this.frame = this.firstFrame + (played % count);
            }

            this.ShowFrame();
        }

        /// <summary>
        /// Shows the sprite of the current frame, when the sheet has it.
        /// </summary>
        private void ShowFrame()
        {
            var sprites = this.atlas?.SpriteSheet?.Sprites;
            if (sprites != null && this.frame >= 0 && this.frame < sprites.Length)
            {
                this.atlas.SpriteName = sprites[this.frame].Name;
            }
        }
    }
}
