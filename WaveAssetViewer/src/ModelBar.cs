using System;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;
using WaveEditor.Core;
using WaveEditor.GTKUtils.Widgets;
using System.Timers;
using WaveAssetViewer.Viewport.Commands;
using System.Linq;
using WaveEditor.Core.Messages.AssetViewer;
using WaveEditor.GTKUtils.Messages;

namespace WaveAssetViewer
{
    using Gtk;

    /// <summary>
    /// Model Bar.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public partial class ModelBar : Bin
    {
        #region Attributes

        /// <summary>
        /// Interval milliseconds
        /// </summary>
        private const double Interval = 50;

        /// <summary>
        /// Is Playing flag.
        /// </summary>
        private bool isPlaying;

        /// <summary>
        /// The asset.
        /// </summary>
        public ModelAssetModel Asset;

        /// <summary>
        /// The Model profile.
        /// </summary>
        private ModelProfileModel profile;

        /// <summary>
        /// Timer of animation.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Start time of animation.
        /// </summary>
        private DateTime initTime;

        /// <summary>
        /// The ticking flag.
        /// </summary>
        private bool isTicking;

        /// <summary>
        /// The pause value frame.
        /// </summary>
        private float pauseValue = 0;

        /// <summary>
        /// The asset property panel.
        /// </summary>
        private PropertyPanel assetPropertyPanel;

        /// <summary>
        /// Update Command.
        /// </summary>
        private UpdateCommand updateCommand;

        /// <summary>
        /// Play command.
        /// </summary>
        private PlayCommand playCommand;

        /// <summary>
        /// Pause command.
        /// </summary>
        private StopCommand pauseCommand;

        /// <summary>
        /// Frame command.
        /// </summary>
        private FrameCommand frameCommand;

        /// <summary>
        /// Current animation command.
        /// </summary>
        private AnimationCommand animationCommand;

        /// <summary>
        /// The current animation clip.
        /// </summary>
        private AnimationClipModel currentAnimation;

        /// <summary>
        /// Text Message instance.
        /// </summary>
        private TextMessage textMessage;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current animation.
        /// </summary>
        /// <value>
        /// The current animation.
        /// </value>
        private AnimationClipModel CurrentAnimation
        {
            get
            {
                return this.currentAnimation;
            }

            set
            {
                this.currentAnimation = value;
                this.UpdateAnimation(true);
            }
        }

        /// <summary>
        /// Updates the animation.
        /// </summary>
        /// <param name="useStart">if set to <c>true</c> [use start].</param>
        private void UpdateAnimation(bool useStart = true)
        {
            // The slider runs from 0 to the clip length in frames, so a clip from frame 10 to 40
            // gives a range of 0 to 30.
            this.animationBar.SetRange(0, this.currentAnimation.EndFrame - this.currentAnimation.StartFrame);
            this.playCommand.Minimum = this.currentAnimation.StartTime;
            this.playCommand.Maximum = this.currentAnimation.EndTime;
            this.playCommand.TrackName = this.currentAnimation.SourceTrack;
            this.updateCommand.Minimum = this.currentAnimation.StartTime;
            this.updateCommand.Maximum = this.currentAnimation.EndTime;
            this.updateCommand.TrackName = this.currentAnimation.SourceTrack;
            // While playing, the new bounds are sent to the running animation; when stopped, the
            // bounds are sent and the viewport jumps to one end.
            if (this.IsPlaying)
            {
                WaveEditorServices.MessengerService.Send<PlayCommand>(this.playCommand);
            }
            else
            {
                WaveEditorServices.MessengerService.Send<UpdateCommand>(this.updateCommand);

                // A start-frame edit shows the first frame and an end-frame edit shows the last,
                // so the user sees the bound they changed.
                if (useStart)
                {
                    this.GoToFrame(0);
                }
                else
                {
                    // This is the clip length in frames, cast down, so 30.7 becomes 30.
                    this.GoToFrame((int)(this.currentAnimation.EndFrame - this.currentAnimation.StartFrame));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is playing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is playing; otherwise, <c>false</c>.
        /// </value>
        public bool IsPlaying
        {
            get
            {
                return this.isPlaying;
            }

            set
            {
                this.isPlaying = value;
                this.pauseButton.Visible = value;
                this.playButton.Visible = !value;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ModelBar"/> class.
        /// </summary>
        public ModelBar()
        {
            // The command objects are created once and sent again each time with changed fields.
            this.Build();
            this.playCommand = new PlayCommand();
            this.updateCommand = new UpdateCommand();
            this.pauseCommand = new StopCommand();
            this.frameCommand = new FrameCommand();

            this.textMessage = new TextMessage();

            // Changes of animation from any sender arrive here and replace the current clip.
            WaveEditorServices.MessengerService.Register<AnimationMessage>(
                this,
                this.OnAnimationChange,
                true);
        }

        /// <summary>
        /// Initializes the specified property panel.
        /// </summary>
        /// <param name="propertyPanel">The property panel.</param>
        internal void Init(PropertyPanel propertyPanel)
        {
            // This also makes play the only visible button.
            this.IsPlaying = false;

            this.assetPropertyPanel = propertyPanel;
            // Removing before adding keeps a repeated Init from attaching the handler twice.
            this.assetPropertyPanel.PropertyChanged -= this.OnAssetPropertyChanged;
            this.assetPropertyPanel.PropertyChanged += this.OnAssetPropertyChanged;

            // Unlike the panel handler, this one is added again on every Init call.
            this.Asset.SelectedAnimationChanged += this.Asset_SelectedAnimationChanged;
            var animation = this.Asset.SourceAnimationTracks.FirstOrDefault();
            // An asset with no source tracks gets no clip, no timer and no animation command
            // subscription, so play and pause do nothing.
            if (animation != null)
            {
                this.profile = this.Asset.Profiles[0] as ModelProfileModel;
                // Range in frames, for example 2 seconds at 30 frames per second gives 0 to 60.
                this.animationBar.SetRange(0, animation.Duration * animation.Framerate);
                this.animationBar.Value = 0;

                this.playCommand.TrackName = animation.Name;
                this.playCommand.Minimum = 0;
                this.playCommand.Maximum = animation.Duration;

                this.updateCommand.TrackName = animation.Name;
                this.updateCommand.Minimum = 0;
                this.updateCommand.Maximum = animation.Duration;

                if (this.Asset.Clips != null && this.Asset.Clips.Count > 0)
                {
                    // Setting the property also runs UpdateAnimation, which sends the commands and
                    // moves to the first frame.
                    this.CurrentAnimation = this.Asset.Clips.First();
                }
                else
                {
                    // With no clips, a clip covering the whole first track is built; its EndTime
                    // is set from the duration.
                    this.CurrentAnimation = new AnimationClipModel()
                    {
                        Name = animation.Name,
                        Framerate = animation.Framerate,
                        StartTime = 0,
                        EndTime = animation.Duration,
                        SourceTrack = animation.Name,
                    };
                }

                // The timer is only made once an animation command arrives, so Play and Pause
                // return early until then.
                WaveEditorServices.MessengerService.Register<AnimationCommand>(
                    this,
                    this.OnAnimationCommandExecute,
                    true);
            }
        }

        /// <summary>
        /// Called when [asset property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedHandler"/> instance containing the event data.</param>
        private void OnAssetPropertyChanged(object sender, PropertyChangedHandler e)
        {
            bool? useStart = null;

            // Editing StartFrame or EndFrame pauses playback first, then applies the new bound;
            // other properties are ignored.
            if (e.Property.Name == "StartFrame")
            {
                // Use start frame
                if (this.isPlaying)
                {
                    this.Pause();
                }

                // The property value must be boxed as float, or this cast throws.
                this.currentAnimation.StartFrame = (float)e.Property.Value;
                useStart = true;
            }
            else if (e.Property.Name == "EndFrame")
            {
                if (this.isPlaying)
                {
                    this.Pause();
                }

                this.currentAnimation.EndFrame = (float)e.Property.Value;
                useStart = false;
            }

            // Only start and end frame edits reach here with a value.
            if (useStart.HasValue)
            {
                this.UpdateAnimation(useStart.Value);
            }
        }

        private void Asset_SelectedAnimationChanged(object sender, AnimationClipModel e)
        {
            // The new clip is broadcast and comes back through OnAnimationChange, which sets
            // CurrentAnimation.
            WaveEditorServices.MessengerService.Send<AnimationMessage>(new AnimationMessage() { Animation = e });
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when [animation command execute].
        /// </summary>
        /// <param name="command">The animation command.</param>
        private void OnAnimationCommandExecute(AnimationCommand command)
        {
            this.animationCommand = command;

            // Each command makes a new 50 ms timer; an older one is stopped and released first.
            if (this.timer != null)
            {
                this.timer.Stop();
                this.timer.Elapsed -= this.OnTick;
                this.timer.Dispose();
            }

            this.timer = new Timer(Interval);
            this.timer.Elapsed += this.OnTick;
            if (this.IsPlaying)
            {
                this.timer.Start();
            }
        }

        /// <summary>
        /// Plays this animation.
        /// </summary>
        private void Play()
        {
            if (this.timer == null)
            {
                return;
            }

            this.IsPlaying = true;
            WaveEditorServices.MessengerService.Send<PlayCommand>(this.playCommand);

            // initTime is set but not read anywhere in this class.
            this.timer.Start();
            this.initTime = DateTime.Now;
        }

        /// <summary>
        /// Called when [tick].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void OnTick(object sender, ElapsedEventArgs e)
        {
            // Timer ticks come on a pool thread, so slider and text updates are passed to the GTK
            // thread.
            Gtk.Application.Invoke((o, ea) =>
            {
                // isTicking marks the slider change as coming from playback, so OnFrameChanged
                // does not seek back.
                this.isTicking = true;
                // The slider holds frames from the clip start; for example frame 25 with Minimum
                // 10 puts the slider at 15.
                this.animationBar.Value = this.animationCommand.Frame - this.updateCommand.Minimum;
                this.UpdateFrame();
                this.isTicking = false;
            });
        }

        /// <summary>
        /// Updates the frame.
        /// </summary>
        private void UpdateFrame()
        {
            // Time in seconds is frame over framerate; frame 45 at 30 frames per second gives
            // 1.500.
            var time = this.animationCommand.Frame / this.currentAnimation.Framerate;
            this.textMessage.Text = string.Format(
                "{0} - {1} ({2:0.000})",
                this.currentAnimation.Name,
                Math.Round(this.animationCommand.Frame),
                time);
            WaveEditorServices.MessengerService.Send<TextMessage>(this.textMessage);
        }

        /// <summary>
        /// Stop and pause this animation.
        /// </summary>
        public void Pause()
        {
            if (this.timer == null)
            {
                return;
            }

            this.IsPlaying = false;
            WaveEditorServices.MessengerService.Send<StopCommand>(this.pauseCommand);
            this.timer.Stop();
            // The slider position is saved at pause time; pauseValue is not read anywhere in this
            // class.
            this.pauseValue = (float)this.animationBar.Value;
        }

        /// <summary>
        /// Called when play is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnPlayClicked(object sender, EventArgs e)
        {
            this.Play();
        }

        /// <summary>
        /// Called when pause is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnPauseClicked(object sender, EventArgs e)
        {
            this.Pause();
        }

        /// <summary>
        /// Goes the frame.
        /// </summary>
        /// <param name="frame">The current frame.</param>
        private void GoToFrame(int frame)
        {
            this.frameCommand.Frame = frame;
            WaveEditorServices.MessengerService.Send<FrameCommand>(this.frameCommand);
        }

        /// <summary>
        /// Called when [frame changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnFrameChanged(object sender, EventArgs e)
        {
            // Only user drags seek; changes made by OnTick are skipped.
            if (!this.isTicking)
            {
                try
                {
                    // The slider offset is added to the clip's StartTime and rounded to a whole
                    // frame.
                    var frame = (int)Math.Round(this.animationBar.Value + this.currentAnimation.StartTime);
                    this.pauseValue = frame;
                    this.GoToFrame(frame);
                    this.UpdateFrame();
                }
                catch (Exception)
                {
                }
            }
        }

        private void OnAnimationChange(AnimationMessage message)
        {
            this.CurrentAnimation = message.Animation;
        }
        #endregion
    }
}
