/*
 * A GTK bar that plays the asset's sound and shows its progress, with a loop toggle and play and
 * stop buttons. Init must be called after Asset is assigned. It reads the first profile,
 * subscribes to stop messages, starts a 50 ms timer and plays after two seconds. Play and stop
 * broadcast commands through the editor messenger. The timer's ticks run on the GTK thread and
 * turn the time since the last start or loop toggle into the bar's fraction. IsPlaying keeps only
 * one of the play and stop buttons visible.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Gtk;
using WaveAssetViewer.Viewport.Commands;
using WaveEditor.Core;
using WaveEngine.Framework.Models.Assets;
using WaveEngine.Framework.Models.Profiles;


namespace WaveAssetViewer.GTK.Widgets
{
    [ToolboxItem(true)]
    public class SoundBar : Gtk.Bin
    {
        private Gtk.HBox soundBar;
        private Gtk.ProgressBar timeBar;
        private Gtk.ToggleButton loopButton;
        private Gtk.Button stopButton;
        private Gtk.Button playButton;

        /// <summary>
        /// Timer period in milliseconds, so the bar updates about twenty times a second.
        /// </summary>
        private const double Interval = 50;
        private bool isPlaying;
        private Viewport.Manager.IAssetViewport viewport;

        /// <summary>
        /// Must be set before Init, which reads Profiles[0], and before any playing tick, which
        /// reads Duration.
        /// </summary>
        public SoundModel Asset;
        private SoundProfileModel profile;
        private System.Timers.Timer timer;
        /// <summary>
        /// Start of the current run; Play and OnLoopToggled reset it, so progress is counted from
        /// that moment.
        /// </summary>
        private DateTime initTime;

        protected virtual void Build()
        {
           Stetic.BinContainer.Attach(this);
           this.Name = "WaveAssetViewer.GTK.Widgets.SoundBar";
           this.soundBar = new Gtk.HBox();
           this.soundBar.Name = "soundBar";
           this.soundBar.Spacing = 6;
           this.timeBar = new Gtk.ProgressBar();
           // The bar only displays progress and takes no input.
           this.timeBar.Sensitive = false;
           this.timeBar.Name = "timeBar";
           this.soundBar.Add(this.timeBar);
           Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.soundBar[this.timeBar]));
           w1.Position = 0;
           // Container child soundBar.Gtk.Box+BoxChild
           this.loopButton = new Gtk.ToggleButton();
           this.loopButton.CanFocus = true;
           this.loopButton.Name = "loopButton";
           this.loopButton.UseUnderline = true;
           this.loopButton.Relief = Gtk.ReliefStyle.None;
           Gtk.Image w3 = new Gtk.Image();
           // Icons are looked up under the application's base directory rather than the current
           // working directory.
           string exePath = System.AppDomain.CurrentDomain.BaseDirectory;
            w3.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(exePath, "./Resources/DarkTheme/Icons/repeat.png"));
           this.loopButton.Image = w3;
           this.soundBar.Add(this.loopButton);
           Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.soundBar[this.loopButton]));
           w4.Position = 1;
           // Buttons keep their natural size, while the time bar, added with default packing,
           // takes the remaining width.
           w4.Expand = false;
           w4.Fill = false;
           // Container child soundBar.Gtk.Box+BoxChild
           this.stopButton = new Gtk.Button();
           this.stopButton.CanFocus = true;
           this.stopButton.Name = "stopButton";
           this.stopButton.UseUnderline = true;
           this.stopButton.Relief = Gtk.ReliefStyle.None;
           Gtk.Image w5 = new Gtk.Image();
            w5.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(exePath, "./Resources/DarkTheme/Icons/stop.png"));
           this.stopButton.Image = w5;
           this.soundBar.Add(this.stopButton);
           Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.soundBar[this.stopButton]));
           w6.Position = 2;
           w6.Expand = false;
           w6.Fill = false;
           // Container child soundBar.Gtk.Box+BoxChild
           this.playButton = new Gtk.Button();
           this.playButton.CanFocus = true;
           this.playButton.Name = "playButton";
           this.playButton.UseUnderline = true;
           this.playButton.Relief = Gtk.ReliefStyle.None;
           Gtk.Image w7 = new Gtk.Image();
            w7.Pixbuf = new Gdk.Pixbuf(System.IO.Path.Combine(exePath, "./Resources/DarkTheme/Icons/play.png"));
           this.playButton.Image = w7;
           this.soundBar.Add(this.playButton);
           Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.soundBar[this.playButton]));
           w8.Position = 3;
           w8.Expand = false;
           w8.Fill = false;
           this.Add(this.soundBar);
           if ((this.Child != null))
           {
               this.Child.ShowAll();
           }

           // The children were shown above, but the bar itself starts hidden until something calls
           // Show on it.
           this.Hide();
           loopButton.Toggled += new EventHandler(OnLoopToggled);
           stopButton.Clicked += new EventHandler(OnStopClicked);
           playButton.Clicked += new EventHandler(OnPlayClicked);
        }


        public SoundBar()
        {
            this.Build();
        }

        internal async void Init(Viewport.Manager.IAssetViewport assetViewport)
        {
            this.viewport = assetViewport;

            // A StopCommand sent from elsewhere reaches OnStop, which resets this bar.
            WaveEditorServices.MessengerService.Register<StopCommand>(this, OnStop, true);
            profile = this.Asset.Profiles[0] as SoundProfileModel;

            timeBar.Fraction = 0;
            // The timer runs from here on, but its ticks change nothing until Play sets isPlaying.
            timer = new System.Timers.Timer(Interval);
            timer.Elapsed += OnTick;
            timer.Start();
            // Init is async void, so the caller continues at this await and Play runs two seconds
            // later.
            await Task.Delay(2000);
            Play();
        }

        /// <summary>
        /// Ticks keep arriving while stopped but change nothing unless playing. The timer ticks on
        /// another thread; the bar is set on GTK's.
        /// </summary>
        private void OnTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            Application.Invoke((s, a) =>
            {
                if (this.isPlaying)
                {
                    var duration = this.Asset.Duration.TotalSeconds;
                    var now = (DateTime.Now - this.initTime).TotalSeconds;
                    // Elapsed time wraps at the duration. With a 4 s sound, 10 s after start gives
                    // 10 % 4 = 2, so the fraction is 0.5.
                    this.timeBar.Fraction = (now % duration) / duration;
                }
            });
        }

        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }

            set
            {
                // Only one of stop and play is shown, so the visible button is always the next
                // available action.
                this.isPlaying = value;
                stopButton.Visible = value;
                playButton.Visible = !value;
            }
        }

        protected void OnPlayClicked(object sender, EventArgs e)
        {
            this.Play();
        }

        private void Play()
        {
            this.IsPlaying = true;
            // The loop state is sent only here; toggling the loop button later sends no new
            // command.
            WaveEditorServices.MessengerService.Send(new PlayCommand { Loop = this.loopButton.Active });
            this.timer.Start();
            this.initTime = DateTime.Now;
        }

        protected void OnStopClicked(object sender, EventArgs e)
        {
            this.IsPlaying = false;
            WaveEditorServices.MessengerService.Send(new StopCommand());
            this.timer.Stop();
        }

        protected void OnLoopToggled(object sender, EventArgs e)
        {
            // Toggling loop restarts the progress count from zero without sending any command.
            this.initTime = DateTime.Now;
            this.timeBar.Fraction = 0;
        }

        /// <summary>
        /// Messenger callback for StopCommand; unlike the stop button handler, it also empties the
        /// bar.
        /// </summary>
        private void OnStop(WaveEditor.Core.Services.Interfaces.IMessage obj)
        {
            this.IsPlaying = false;
            this.timeBar.Fraction = 0;
            this.timer.Stop();
        }
    }
}
