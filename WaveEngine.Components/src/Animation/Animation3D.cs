namespace WaveEngine.Components.Animation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using WaveEngine.Framework;
    using WaveEngine.Framework.Animation;
    using WaveEngine.Framework.Graphics;

    /// <summary>
    /// Plays the clips of a model over the entities of its nodes: each frame the clip is sampled
    /// and every channel's value is set on the property it names (a node's local position,
    /// orientation or scale, or a renderer's morph target weights).
    /// </summary>
    [DataContract(Namespace = "WaveEngine.Components.Animation")]
    public class Animation3D : Behavior
    {
        private readonly AnimationClip[] clips;

        private readonly Entity[] nodes;

        private readonly Dictionary<AnimationChannel, Action<object>> setters = new Dictionary<AnimationChannel, Action<object>>();

        private AnimationSample sample;

        private AnimationTrackContext context;

        private float playbackRate;

        private float transitionTime;

        private float transitionElapsed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Animation3D"/> class.
        /// </summary>
        /// <param name="clips">The clips of the model.</param>
        /// <param name="nodes">The entities of the model's nodes, by node index.</param>
        internal Animation3D(AnimationClip[] clips, Entity[] nodes)
            : base("Animation3D")
        {
            this.clips = clips;
            this.nodes = nodes;
            this.PlayAutomatically = true;
            this.Loop = true;
            this.playbackRate = 1;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the first clip plays, looping, when the
        /// component starts.
        /// </summary>
        [DataMember]
        public bool PlayAutomatically { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the playback starts again at the end of the
        /// range.
        /// </summary>
        [DataMember]
        public bool Loop { get; set; }

        /// <summary>
        /// Gets the state of the playback.
        /// </summary>
        public AnimationState State { get; private set; }

        /// <summary>
        /// Gets the clip being played, or null.
        /// </summary>
        public AnimationTrackClip Clip { get; private set; }

        /// <summary>
        /// Gets or sets the name of the current clip. Setting a name that no clip has stops the
        /// playback and leaves no current clip.
        /// </summary>
        public string CurrentAnimation
        {
            get
            {
                return this.Clip != null ? this.Clip.Clip.Name : null;
            }

            set
            {
                this.SetClip(value);
            }
        }

        /// <summary>
        /// Gets or sets the current frame; setting it shows the pose of that frame.
        /// </summary>
        public float Frame
        {
            get
            {
                return this.Clip != null ? this.Clip.Frame : 0;
            }

            set
            {
                if (this.Clip != null)
                {
                    this.Clip.Frame = value;
                    this.transitionTime = 0;
                    this.ApplyPose();
                }
            }
        }

        /// <summary>
        /// Plays a clip over a range of frames. An unknown name stops the playback, as setting
        /// <see cref="CurrentAnimation"/> does.
        /// </summary>
        /// <param name="name">The clip name.</param>
        /// <param name="loop">Whether the range loops.</param>
        /// <param name="transitionTime">The seconds over which the clip's pose blends in from the current one.</param>
        /// <param name="playbackRate">The speed, 1 being the clip's own.</param>
        /// <param name="startFrame">The first frame.</param>
        /// <param name="endFrame">The last frame.</param>
        public void PlayAnimation(string name, bool loop, float transitionTime, float playbackRate, float startFrame, float endFrame)
        {
            if (!this.SetClip(name))
            {
                return;
            }

            this.Loop = loop;
            this.playbackRate = playbackRate;
            this.transitionTime = transitionTime;
            this.transitionElapsed = 0;
            this.Clip.UpdateAnimationRange(startFrame, endFrame);
            this.Clip.Frame = startFrame;
            this.State = AnimationState.Playing;
            this.ApplyPose();
        }

        /// <summary>
        /// Goes on playing the current clip from where it stopped.
        /// </summary>
        public void ResumeAnimation()
        {
            if (this.Clip != null)
            {
                this.State = AnimationState.Playing;
            }
        }

        /// <summary>
        /// Stops the playback; the pose stays.
        /// </summary>
        public void StopAnimation()
        {
            this.State = AnimationState.Stopped;
        }

        /// <summary>
        /// Plays the first clip when asked to.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            if (this.PlayAutomatically && this.clips.Length > 0)
            {
                var first = new AnimationTrackClip(this.clips[0]);
                this.PlayAnimation(this.clips[0].Name, true, 0, 1, first.StartFrame, first.EndFrame);
            }
        }

        /// <summary>
        /// Moves the playback on and sets the pose.
        /// </summary>
        /// <param name="gameTime">The elapsed game time.</param>
        protected override void Update(TimeSpan gameTime)
        {
            if (this.State != AnimationState.Playing || this.Clip == null)
            {
                return;
            }

            float seconds = (float)gameTime.TotalSeconds * this.playbackRate;
            this.transitionElapsed += seconds;
            float frame = this.Clip.Frame + (seconds * this.Clip.Clip.Framerate);
            float length = this.Clip.EndFrame - this.Clip.StartFrame;

            if (frame > this.Clip.EndFrame)
            {
                if (this.Loop && length > 0)
                {
                    frame = this.Clip.StartFrame + ((frame - this.Clip.StartFrame) % length);
                }
                else
                {
                    frame = this.Clip.EndFrame;
                    this.State = AnimationState.Stopped;
                }
            }

            this.Clip.Frame = frame;
            this.ApplyPose();
        }

        /// <summary>
        /// Makes a clip current, with a new sample of its channels.
        /// </summary>
        /// <returns>False when no clip has the name.</returns>
        private bool SetClip(string name)
        {
            AnimationClip clip = this.clips.FirstOrDefault(c => c.Name == name);
            if (clip == null)
            {
                this.State = AnimationState.Stopped;
                this.Clip = null;
                return false;
            }

            if (this.Clip == null || this.Clip.Clip != clip)
            {
                this.Clip = new AnimationTrackClip(clip);
                this.context = new AnimationTrackContext();
                this.context.Initialize(clip);
                var poses = new AnimationSample.AnimationChannelPose[clip.Channels.Count];
                for (int i = 0; i < poses.Length; i++)
                {
                    poses[i].Channel = clip.Channels[i];
                    poses[i].Value = this.sample?.Poses.FirstOrDefault(p => p.Channel?.ChannelKey == clip.Channels[i].ChannelKey).Value;
                }

                this.sample = new AnimationSample { Poses = poses };
            }

            return true;
        }

        /// <summary>
        /// Samples the clip at the current frame and sets each channel's value.
        /// </summary>
        private void ApplyPose()
        {
            AnimationClip clip = this.Clip.Clip;
            float time = clip.Framerate > 0 ? this.Clip.Frame / clip.Framerate : 0;
            float weight = this.transitionTime > 0 ? Math.Min(1, this.transitionElapsed / this.transitionTime) : 1;
            clip.GetSample(time, this.sample, this.context, weight, clip.Type);

            foreach (var pose in this.sample.Poses)
            {
                if (pose.Value != null)
                {
                    this.GetSetter(pose.Channel)?.Invoke(pose.Value);
                }
            }
        }

        /// <summary>
        /// Finds the property a channel animates, on the component of its node's entity.
        /// </summary>
        /// <returns>The setter, or null when the node or the property is not there.</returns>
        private Action<object> GetSetter(AnimationChannel channel)
        {
            Action<object> setter;
            if (!this.setters.TryGetValue(channel, out setter))
            {
                Entity node = channel.NodeIndex >= 0 && channel.NodeIndex < this.nodes.Length ? this.nodes[channel.NodeIndex] : null;
                Component component = node?.Components.FirstOrDefault(c => c.GetType().FullName == channel.ComponentName);
                PropertyInfo property = component?.GetType().GetProperty(channel.PropertyName);
                if (property != null)
                {
                    setter = value => property.SetValue(component, value);
                }

                this.setters[channel] = setter;
            }

            return setter;
        }
    }
}
