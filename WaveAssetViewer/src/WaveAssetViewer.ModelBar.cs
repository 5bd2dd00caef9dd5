/*
 * Builds the model viewer's animation bar: a horizontal box with a play button, a pause button and
 * a slider, all packed from the box's end. Init and UpdateAnimation replace the slider's starting
 * range through SetRange. The IsPlaying setter shows only one of the two buttons at a time.
 */
namespace WaveAssetViewer
{
    public partial class ModelBar
    {
        private global::Gtk.HBox soundBar;

        private global::Gtk.Button playButton;

        private global::Gtk.Button pauseButton;

        private global::Gtk.HScale animationBar;

        protected virtual void Build()
        {
            global::Stetic.BinContainer.Attach(this);
            this.Name = "WaveAssetViewer.ModelBar";

            // Container soundBar
            this.soundBar = new global::Gtk.HBox();
            this.soundBar.Name = "soundBar";
            this.soundBar.Spacing = 6;

            // Container playButton
            this.playButton = new global::Gtk.Button();
            this.playButton.CanFocus = true;
            this.playButton.Name = "playButton";
            this.playButton.UseUnderline = true;
            this.playButton.Relief = global::Gtk.ReliefStyle.None;
            global::Gtk.Image playImage = new global::Gtk.Image();
            playImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/play.png"));
            this.playButton.Image = playImage;
            this.soundBar.Add(this.playButton);
            global::Gtk.Box.BoxChild playChild = (global::Gtk.Box.BoxChild)this.soundBar[this.playButton];
            // With PackType.End, position 0 lands at the far right, so from the right the order is
            // play, pause, then the slider.
            playChild.PackType = global::Gtk.PackType.End;
            playChild.Position = 0;
            playChild.Expand = false;
            playChild.Fill = false;

            // Container pauseButton
            this.pauseButton = new global::Gtk.Button();
            this.pauseButton.CanFocus = true;
            this.pauseButton.Name = "pauseButton";
            this.pauseButton.UseUnderline = true;
            this.pauseButton.Relief = global::Gtk.ReliefStyle.None;
            global::Gtk.Image pauseImage = new global::Gtk.Image();
            pauseImage.Pixbuf = new global::Gdk.Pixbuf(global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, "./Resources/DarkTheme/Icons/pause.png"));
            this.pauseButton.Image = pauseImage;
            this.soundBar.Add(this.pauseButton);
            global::Gtk.Box.BoxChild pauseChild = (global::Gtk.Box.BoxChild)this.soundBar[this.pauseButton];
            pauseChild.PackType = global::Gtk.PackType.End;
            pauseChild.Position = 1;
            pauseChild.Expand = false;
            pauseChild.Fill = false;

            // Container animationBar
            this.animationBar = new global::Gtk.HScale(null);
            this.animationBar.CanFocus = true;
            this.animationBar.Name = "animationBar";
            // Upper 100 and value 10 only hold until SetRange sets the range from the clip's frame
            // count, for example 0 to 30 for a clip from frame 10 to frame 40.
            this.animationBar.Adjustment.Upper = 100D;
            this.animationBar.Adjustment.PageIncrement = 10D;
            this.animationBar.Adjustment.StepIncrement = 1D;
            this.animationBar.Adjustment.Value = 10D;
            // No number is drawn on the slider; UpdateFrame sends the frame and time text as a
            // TextMessage instead.
            this.animationBar.DrawValue = false;
            this.animationBar.Digits = 0;
            this.animationBar.ValuePos = global::Gtk.PositionType.Right;
            this.soundBar.Add(this.animationBar);
            global::Gtk.Box.BoxChild barChild = (global::Gtk.Box.BoxChild)this.soundBar[this.animationBar];
            barChild.PackType = global::Gtk.PackType.End;
            // Expand and Fill keep their defaults from Add, so the slider takes the width the two
            // buttons leave.
            barChild.Position = 2;

            this.Add(this.soundBar);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.Hide();
            // ValueChanged also fires when OnTick moves the slider. OnFrameChanged skips those
            // calls through the isTicking flag, so playback does not send a FrameCommand of its
            // own on every 50 ms tick.
            this.animationBar.ValueChanged += new global::System.EventHandler(this.OnFrameChanged);
            this.pauseButton.Clicked += new global::System.EventHandler(this.OnPauseClicked);
            this.playButton.Clicked += new global::System.EventHandler(this.OnPlayClicked);
        }
    }
}
