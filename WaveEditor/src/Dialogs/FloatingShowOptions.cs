namespace WaveEditor.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using GLib;
    using Gtk;
    using WaveEditor.Core;
    using WaveEditor.Core.Messages;
    using WaveEngine.Common.Graphics;
    using Window = Gdk.Window;

    /// <summary>
    /// Render layers visibility toolbox.
    /// </summary>
    public class FloatingShowOptions : Gtk.Window
    {
        /// <summary>
        /// The X position to the displayed toolbox.
        /// </summary>
        private int positionX;

        /// <summary>
        /// The Y position to the displayer toolbox.
        /// </summary>
        private int positionY;

        /// <summary>
        /// Number of frame to simulate fade-in-effect.
        /// </summary>
        private int frames = 20;

        /// <summary>
        /// Render layer dictionnary.
        /// </summary>
        private Dictionary<int, bool> layerDictionary;

        private Gtk.Frame frame1;
        private Gtk.Alignment GtkAlignment;
        private Gtk.VBox vbox2;
        private Gtk.Label GtkLabel;

        /// <summary>
        /// Initializes a new instance of <see cref="FloatingShowOptions"/> class.
        /// </summary>
        public FloatingShowOptions()
            : base(Gtk.WindowType.Toplevel)
        {
            this.Build();
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/AppIcon.ico"));
            this.layerDictionary = new Dictionary<int, bool>();

            this.CreateLayerList();

            // Roughly 16 ms per tick, about 60 frames a second; the timer runs until OnTimer
            // returns false after the twenty frames.
            GLib.Timeout.Add(1000 / 60, this.OnTimer);

            // Build already called Show with WindowPosition.Mouse, so the position read here is
            // near the pointer and becomes the base for the offset and the slide.
            this.GetPosition(out this.positionX, out this.positionY);

            this.positionX = this.positionX + 50;
            this.positionY = this.positionY + 12;
            this.Move(this.positionX, this.positionY);

            // Starts fully transparent; twenty timer steps of 0.05 bring opacity up to 1.0.
            this.Opacity = 0;
        }

        /// <summary>
        /// Create the toolbox item list.
        /// </summary>
        private void CreateLayerList()
        {
            // First the render layers
            List<RenderLayerDescription> renderLayers = WaveEditorServices.ProjectService.CurrentProject.GameInfo.Settings.RenderLayers;

            // Every layer starts as visible. Add throws if two layers share an Id, so render layer
            // ids must be unique.
            foreach (RenderLayerDescription layer in renderLayers)
            {
                this.layerDictionary.Add(layer.Id, true);
            }

            foreach (RenderLayerDescription layer in renderLayers)
            {
                var check = new Gtk.CheckButton(layer.Name)
                {
                    Active = this.layerDictionary[layer.Id],
                };

                // The lambda captures both layer and check, so each toggle updates and reports
                // only its own layer.
                check.Toggled += (object e, EventArgs a) =>
                {
                    this.layerDictionary[layer.Id] = check.Active;
                    // Other editor parts learn of the visibility change only through this message;
                    // the dictionary alone changes nothing outside this window.
                    WaveEditorServices.MessengerService.Send(new ShowLayerMessage(layer.Id, check.Active));
                };

                this.vbox2.Add(check);
                check.Show();
            }
        }

        /// <summary>
        /// Automatically hide the toolbox if focus is lost.
        /// </summary>
        /// <param name="o">The toolbox</param>
        /// <param name="e">The event info context.</param>
        protected void OnFocusOutEvent(object o, EventArgs e)
        {
            // Any focus loss closes and destroys the window, so each opening needs a new instance.
            this.Hide();
            this.Destroy();
        }

        /// <summary>
        /// Simulate fade-in effect.
        /// </summary>
        /// <returns>true if the fade-in effect shuld continue, false othewise.</returns>
        private bool OnTimer()
        {
            // Returning false removes the GLib timeout, so it stops firing once the fade is done.
            if (this.frames <= 0)
            {
                return false;
            }

            this.Opacity += 0.05;
            this.frames--;
            // Post-increment moves to the current Y and then adds one, so the window slides down
            // one pixel per frame, 20 pixels in all.
            this.Move(this.positionX, this.positionY++);

            return true;
        }

        protected virtual void Build()
        {
            this.WidthRequest = 150;
            this.Name = "WaveEditor.Dialogs.FloatingShowOptions";
            this.Title = Mono.Unix.Catalog.GetString("FloatingShowOptions");
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = Gtk.WindowPosition.Mouse;
            this.Resizable = false;
            this.AllowGrow = false;
            this.Decorated = false;

            // Container child FloatingShowOptions.Gtk.Container+ContainerChild
            this.frame1 = new Gtk.Frame();
            this.frame1.Name = "frame1";
            this.frame1.ShadowType = Gtk.ShadowType.Out;

            // Container child frame1.Gtk.Container+ContainerChild
            this.GtkAlignment = new Gtk.Alignment(0, 0, 1, 1);
            this.GtkAlignment.Name = "GtkAlignment";
            this.GtkAlignment.LeftPadding = 12;

            // Container child GtkAlignment.Gtk.Container+ContainerChild
            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;
            this.GtkAlignment.Add(this.vbox2);
            this.frame1.Add(this.GtkAlignment);

            // Container child frame1.Gtk.Container+ContainerChild
            this.GtkLabel = new Gtk.Label();
            this.GtkLabel.Name = "GtkLabel";
            this.GtkLabel.LabelProp = Mono.Unix.Catalog.GetString("<b>Layers</b>");
            this.GtkLabel.UseMarkup = true;
            this.frame1.LabelWidget = this.GtkLabel;
            this.Add(this.frame1);
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }

            this.DefaultWidth = 209;
            this.DefaultHeight = 342;
            this.Show();
            // The handler is attached after Show, so the focus-out close only applies once the
            // window is already on screen.
            this.FocusOutEvent += new Gtk.FocusOutEventHandler(this.OnFocusOutEvent);
        }
    }
}
