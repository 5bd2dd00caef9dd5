using System;
using System.IO;
using System.Linq;
using System.Timers;
using Gtk;
using WaveAssetViewer.Viewport.Commands;
using WaveAssetViewer.Viewport.Manager;
using WaveEditor.Core;
using WaveEditor.Core.Messages.AssetViewer;
using WaveEditor.GTKUtils.Messages;
using WaveEngine.Components.Graphics2D;
using WaveEngine.Framework.Graphics;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;

namespace WaveAssetViewer
{
	[System.ComponentModel.ToolboxItem(true)]
	public class SpriteSheetBar : Gtk.Bin
	{
        private global::Gtk.HBox soundBar;

        private global::Gtk.Button playButton;

        private global::Gtk.Button pauseButton;

        private global::Gtk.HScale animationBar;

        /// <summary>
        /// The time between ticks (in ms)
        /// </summary>
        private const double Interval = 50;

        /// <summary>
        /// The is playing flag value
        /// </summary>
        private bool isPlaying;

        /// <summary>
        /// The asset viewport
        /// </summary>
        private IAssetViewport viewport;

        /// <summary>
        /// The component asset
        /// </summary>
        public SpriteSheetModel Asset;

        /// <summary>
        /// The component profile
        /// </summary>
        private SpriteSheetProfileModel profile;

        /// <summary>
        /// The timer for play animation
        /// </summary>
        private Timer timer;

        /// <summary>
        /// The initial time count
        /// </summary>
        private DateTime initTime;

        /// <summary>
        /// The is ticking flag
        /// </summary>
        private bool isTicking;

        /// <summary>
        /// The pause value
        /// </summary>
        private float pauseValue;

        /// <summary>
        /// The play command
        /// </summary>
        private PlayCommand playCommand;

        /// <summary>
        /// The pause command
        /// </summary>
        private StopCommand pauseCommand;

        /// <summary>
        /// The frame command.
        /// </summary>
        private FrameCommand frameCommand;

        /// <summary>
        /// The animation command
        /// </summary>
        private Animation2DCommand animationCommand;

        /// <summary>
        /// The current animation value
        /// </summary>
        private SpriteSheetAnimation currentAnimation;

        /// <summary>
        /// The text updater
        /// </summary>
        private TextMessage textMessage;

        protected virtual void Build ()
        {
            Stetic.BinContainer.Attach (this);
            this.Name = "WaveAssetViewer.SpriteSheetBar";

            // Widget WaveAssetViewer.SpriteSheetBar
            this.soundBar = new global::Gtk.HBox ();
            this.soundBar.Name = "soundBar";
            this.soundBar.Spacing = 6;
            this.playButton = new global::Gtk.Button ();
            this.playButton.CanFocus = true;
            this.playButton.Name = "playButton";
            this.playButton.UseUnderline = true;
            this.playButton.Relief = global::Gtk.ReliefStyle.None;
            global::Gtk.Image w1 = new global::Gtk.Image ();
            w1.Pixbuf = new global::Gdk.Pixbuf (System.IO.Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/play.png"));
            this.playButton.Image = w1;
            this.soundBar.Add (this.playButton);
            global::Gtk.Box.BoxChild w2 = ((global::Gtk.Box.BoxChild)(this.soundBar [this.playButton]));
            w2.PackType = global::Gtk.PackType.End;
            w2.Position = 0;
            w2.Expand = false;
            w2.Fill = false;
            this.pauseButton = new global::Gtk.Button ();
            this.pauseButton.CanFocus = true;
            this.pauseButton.Name = "pauseButton";
            this.pauseButton.UseUnderline = true;
            this.pauseButton.Relief = global::Gtk.ReliefStyle.None;
            global::Gtk.Image w3 = new global::Gtk.Image ();
            w3.Pixbuf = new global::Gdk.Pixbuf (System.IO.Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/pause.png"));
            this.pauseButton.Image = w3;
            this.soundBar.Add (this.pauseButton);
            global::Gtk.Box.BoxChild w4 = ((global::Gtk.Box.BoxChild)(this.soundBar [this.pauseButton]));
            w4.PackType = global::Gtk.PackType.End;
            w4.Position = 1;
            w4.Expand = false;
            w4.Fill = false;
            this.animationBar = new global::Gtk.HScale (null);
            this.animationBar.CanFocus = true;
            this.animationBar.Name = "animationBar";
            this.animationBar.Adjustment.Upper = 100;
            this.animationBar.Adjustment.PageIncrement = 10;
            this.animationBar.Adjustment.StepIncrement = 1;
            this.animationBar.Adjustment.Value = 10;
            this.animationBar.DrawValue = false;
            this.animationBar.Digits = 0;
            this.animationBar.ValuePos = global::Gtk.PositionType.Right;
            this.soundBar.Add (this.animationBar);
            global::Gtk.Box.BoxChild w5 = ((global::Gtk.Box.BoxChild)(this.soundBar [this.animationBar]));
            w5.PackType = global::Gtk.PackType.End;
            w5.Position = 2;
            this.Add (this.soundBar);
            if ((this.Child != null)) {
                this.Child.ShowAll ();
            }
            this.Hide ();
            this.animationBar.ValueChanged += new global::System.EventHandler (this.OnFrameChanged);
            this.pauseButton.Clicked += new global::System.EventHandler (this.OnPauseClicked);
            this.playButton.Clicked += new global::System.EventHandler (this.OnPlayClicked);
        }

        /// <summary>
        /// Gets or sets the current animation value.
        /// </summary>
        /// <value>The current animation value.</value>
        private SpriteSheetAnimation CurrentAnimation
        {
            get
            {
                return this.currentAnimation;
            }

            set
            {
                this.currentAnimation = value;
                this.UpdateAnimation();
            }
        }

        /// <summary>
        /// Updates the animation.
        /// </summary>
        private void UpdateAnimation()
        {
            // The bar runs from 0 to the animation length, so bar values are offsets from First;
            // OnFrameChanged adds First back to get the absolute frame.
            this.animationBar.SetRange(0, this.currentAnimation.End - this.currentAnimation.First);

            this.playCommand.Minimum = this.currentAnimation.First;
            this.playCommand.Maximum = this.currentAnimation.End;
            this.playCommand.FramesPerSecond = this.currentAnimation.FramesPerSecond;

            // Resending the play command while playing makes the viewport pick up the new frame
            // range and rate at once, without waiting for the next Play.
            if (this.IsPlaying)
            {
                WaveEditorServices.MessengerService.Send(this.playCommand);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is playing.
        /// </summary>
        /// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
        public bool IsPlaying
        {
            get
            {
                return this.isPlaying;
            }

            set
            {
                // Only one of play and pause is visible at a time, so the pair acts as a single
                // toggle button.
                this.isPlaying = value;
                this.pauseButton.Visible = value;
                this.playButton.Visible = !value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteSheetBar"/> class.
        /// </summary>
        public SpriteSheetBar()
        {
            this.Build();

            this.playCommand = new PlayCommand();
            this.pauseCommand = new StopCommand();
            this.frameCommand = new FrameCommand();

            this.textMessage = new TextMessage();

            // Both registrations are made before Init runs, so a message can arrive while Asset is
            // still unset.
            WaveEditorServices.MessengerService.Register<Animation2DMessage>(this, this.OnAnimationChange, true);
            WaveEditorServices.MessengerService.Register<Animation2DCommand>(this, this.OnAnimationCommandExecute, true);
        }

        /// <summary>
        /// Init the widget.
        /// </summary>
        internal void Init(IAssetViewport assetViewport)
        {
            this.viewport = assetViewport;
            this.IsPlaying = false;
            // Only the first profile is read; a profile of another type leaves this field null
            // without throwing.
            this.profile = this.Asset.Profiles[0] as SpriteSheetProfileModel;

            int count = 0;
            if (this.Asset.Resources != null)
            {
                count = this.Asset.Resources.Count;
            }

            // With no resources the range is 0 to 0, so the bar cannot move and the animation
            // covers no frames.
            this.animationBar.SetRange(0, count);
            this.animationBar.Value = 0;

            this.playCommand.Minimum = 0;
            this.playCommand.Maximum = count;
            this.playCommand.FramesPerSecond = 30;

            // The backing field is set instead of the property so that UpdateAnimation, and its
            // resend of the play command, does not run during Init.
            this.currentAnimation = new SpriteSheetAnimation
            {
                First = 0,
                End = count
            };
        }

        /// <summary>
        /// Called when [animation command execute].
        /// </summary>
        /// <param name="command">The command.</param>
        private void OnAnimationCommandExecute(Animation2DCommand command)
        {
            // The play range follows the current animation, so it matches the bar, whose values
            // are offsets from First.
            if (this.currentAnimation != null)
            {
                this.playCommand.Minimum = this.currentAnimation.First;
                this.playCommand.Maximum = this.currentAnimation.End;
            }

            this.animationCommand = command;

            // Each command creates a new timer; the timer from an earlier command is stopped and
            // released first.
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
        /// Executes the play command.
        /// </summary>
        private void Play()
        {
            // Play does nothing until an animation command has created the timer. A zero frame
            // rate also blocks it, since UpdateFrame divides by that rate.
            if (this.timer == null || (this.currentAnimation != null && this.currentAnimation.FramesPerSecond == 0))
            {
                return;
            }

            this.IsPlaying = true;

            WaveEditorServices.MessengerService.Send(this.playCommand);

            this.timer.Start();
            this.initTime = DateTime.Now;
        }

        /// <summary>
        /// Called when timer is tick.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ElapsedEventArgs"/> instance containing the event data.</param>
        private void OnTick(object sender, ElapsedEventArgs e)
        {
            // Timer ticks arrive on a thread-pool thread, so the widget update is marshalled to
            // the GTK main thread.
            Application.Invoke(
                (a, d) =>
                    {
                        // isTicking stops OnFrameChanged from treating this programmatic value
                        // change as a user seek and sending a frame command back.
                        this.isTicking = true;
                        this.animationBar.Value = (this.animationCommand.Frame - this.playCommand.Minimum);
                        this.UpdateFrame();
                        this.isTicking = false;
                    });
        }

        /// <summary>
        /// Updates the frame text.
        /// </summary>
        private void UpdateFrame()
        {
            // If Frame and FramesPerSecond are both integers, the division truncates to whole
            // seconds before scaling. For example, frame 45 at 30 fps gives 1 second, not 1.5.
            TimeSpan totalTime = TimeSpan.FromTicks(this.animationCommand.Frame / this.currentAnimation.FramesPerSecond * TimeSpan.TicksPerSecond);
            // The text reads as "frame (seconds:hundredths)", for example "45 (1:50)" for 1.5
            // seconds.
            this.textMessage.Text = string.Format("{0} ({1}{2:\\:ff})", this.animationCommand.Frame, (int)totalTime.TotalSeconds, totalTime);
            WaveEditorServices.MessengerService.Send(this.textMessage);
        }

        /// <summary>
        /// Executes the pause command.
        /// </summary>
        public void Pause()
        {
            if (this.timer == null)
            {
                return;
            }

            this.IsPlaying = false;

            WaveEditorServices.MessengerService.Send(this.pauseCommand);

            this.timer.Stop();

            // The bar position is kept here so the frame reached when paused is remembered.
            this.pauseValue = (float)this.animationBar.Value;
        }

        /// <summary>
        /// Called when play button clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnPlayClicked(object sender, EventArgs e)
        {
            this.Play();
        }

        /// <summary>
        /// Called when pause button clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnPauseClicked(object sender, EventArgs e)
        {
            this.Pause();
        }

        /// <summary>
        /// Goes to frame.
        /// </summary>
        /// <param name="frame">Destination frame.</param>
        private void GoToFrame(int frame)
        {
            this.frameCommand.Frame = frame;
            WaveEditorServices.MessengerService.Send(this.frameCommand);
        }

        /// <summary>
        /// Reset the tick
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnFrameChanged(object sender, EventArgs e)
        {
            // Only user moves of the bar seek; updates made during a timer tick are skipped.
            if (!this.isTicking)
            {
                // Exceptions are swallowed so a frame change fired before Init or before any
                // animation is set cannot break the GTK event loop.
                try
                {
                    int frame = (int)this.animationBar.Value + this.currentAnimation.First;
                    this.pauseValue = frame;
                    this.GoToFrame(frame);
                    this.UpdateFrame();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Called when a [animation2 d change].
        /// </summary>
        /// <param name="message">The message.</param>
        private void OnAnimationChange(Animation2DMessage message)
        {
            this.CurrentAnimation = message.Animation;
        }
    }
}
