/*
 * A borderless popup that shows a row of animated dots while work runs elsewhere. The constructor
 * picks colours from the configured theme and starts a 90 ms GLib timer. Each tick fades the
 * window in a little, moves the three highlighted dots one place to the right, and repaints the
 * whole row with Cairo. Finish sets a flag and destroys the window. On the next tick the timer
 * sees that flag and stops itself.
 */
using System;
using Gdk;
using Gtk;
using Mono.Unix;
using Cairo;
using static WaveEditor.Core.WaveEditorServices;
using WaveEditor.Core.Model;
using GLib;

namespace WaveEditor.GTKUtils.Dialogs
{
    public class Loading : Gtk.Window
    {
        /// <summary>
        /// Horizontal step between dot positions; dot i is centred at x = 50 + circleWidth + space
        /// * i, so i = 0 gives 70 and i = 7 gives 280, inside the 350-pixel width.
        /// </summary>
        private float space;
        private float circleWidth;
        /// <summary>
        /// Number of dots; headDot, middleDot and tailDot always stay in 0..dotCount-1 through the modulo step.
        /// </summary>
        private int dotCount;
        private int headDot;
        private int middleDot;
        private int tailDot;

        /// <summary>
        /// Set by Finish and checked first in every tick, so the timer stops instead of drawing on
        /// a destroyed window.
        /// </summary>
        private bool close;
        private int frames;

        /// <summary>
        /// Filled by the constructor's theme switch; the primary colour marks the three moving dots
        /// and the secondary colour the rest.
        /// </summary>
        private Cairo.Color bgColor;
        private Cairo.Color secondaryColor;
        private Cairo.Color primaryColor;

        private Gtk.DrawingArea drawingarea;

        public Loading(bool blocked) : base(Gtk.WindowType.Popup)
        {
            this.space = 30.0f;
            this.circleWidth = 20.0f;
            this.dotCount = 8;

            // The three highlighted dots start adjacent, so they move as a trail with headDot at
            // the head.
            this.headDot = 3;
            this.middleDot = 2;
            this.tailDot = 1;

            this.frames = 20;

            this.Build();
            this.SetIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/AppIcon.ico"));
            // Build has already set Modal to true, so this line must come after Build for the
            // caller's choice to take effect.
            this.Modal = blocked;
            // Opacity starts at 0 and each tick adds 0.1, so the window fades in over about ten
            // ticks, roughly 900 ms.
            this.Opacity = 0;

            // The stored preference is cast to the theme enum; any value other than Light gets the
            // same colours as Dark.
            GeneralDataModel.Themes currentTheme = (GeneralDataModel.Themes)ConfigurationService.GetPreferenceProperty("ColorTheme");
            switch (currentTheme)
            {
                case GeneralDataModel.Themes.Dark:
                    this.bgColor = new Cairo.Color(0.20f, 0.20f, 0.20f);
                    this.primaryColor = new Cairo.Color(0.843137f, 0.843137f, 0.843137f);
                    this.secondaryColor = new Cairo.Color(0.674510f, 0.674510f, 0.674510f);
                    break;
                case GeneralDataModel.Themes.Light:
                    this.bgColor = new Cairo.Color(0.960784f, 0.960784f, 0.960784f);
                    this.primaryColor = new Cairo.Color(0.352941f, 0.352941f, 0.352941f);
                    this.secondaryColor = new Cairo.Color(0.674510f, 0.674510f, 0.674510f);
                    break;
                default:
                    this.bgColor = new Cairo.Color(0.20f, 0.20f, 0.20f);
                    this.primaryColor = new Cairo.Color(0.843137f, 0.843137f, 0.843137f);
                    this.secondaryColor = new Cairo.Color(0.674510f, 0.674510f, 0.674510f);
                    break;
            }

            // A true return from OnTimer keeps this 90 ms source running, and a false return
            // removes it.
            GLib.Timeout.Add(90, OnTimer);
        }

        public void Finish()
        {
            // The flag is set before Destroy so a tick that is already queued returns false rather
            // than drawing.
            this.close = true;
            this.Destroy();
        }

        private bool OnTimer()
        {
            if (this.close)
            {
                return false;
            }

            this.Opacity += 0.1;
            this.frames--;

            // A new Cairo context is made on the drawing area's window on every tick and disposed
            // at the end of the tick.
            var cr = Gdk.CairoHelper.Create(this.drawingarea.GdkWindow);

            var height = this.Allocation.Height;

            // Painting the whole background first erases the previous frame's dots.
            cr.SetSourceRGB(this.bgColor.R, this.bgColor.G, this.bgColor.B);
            cr.Paint();
            // Advancing all three by one keeps their spacing fixed; with dotCount 8, headDot goes
            // 3,4,...,7,0.
            this.headDot = (this.headDot + 1) % this.dotCount;
            this.middleDot = (this.middleDot + 1) % this.dotCount;
            this.tailDot = (this.tailDot + 1) % this.dotCount;

            // Radii shrink from head to tail (10, 9, 8), and every other dot gets 7; the else-if
            // order gives the head priority.
            for (int i = 0; i < this.dotCount; i++)
            {
                if (i == this.headDot)
                {
                    cr.SetSourceRGB(this.primaryColor.R, this.primaryColor.G, this.primaryColor.B);
                    // With head at i = 3, the centre is 50 + 20 + 90 = 160; y is height / 2 in
                    // integer pixels.
                    cr.Arc(50 + (this.circleWidth + (this.space * i)), height / 2, 10, 0, 2 * Math.PI);
                }
                else if (i == this.middleDot)
                {
                    cr.SetSourceRGB(this.primaryColor.R, this.primaryColor.G, this.primaryColor.B);
                    cr.Arc(50 + (this.circleWidth + (this.space * i)), height / 2, 9, 0, 2 * Math.PI);
                }
                else if (i == this.tailDot)
                {
                    cr.SetSourceRGB(this.primaryColor.R, this.primaryColor.G, this.primaryColor.B);
                    cr.Arc(50 + (this.circleWidth + (this.space * i)), height / 2, 8, 0, 2 * Math.PI);
                }
                else
                {
                    cr.SetSourceRGB(this.secondaryColor.R, this.secondaryColor.G, this.secondaryColor.B);
                    cr.Arc(50 + (this.circleWidth + (this.space * i)), height / 2, 7, 0, 2 * Math.PI);
                }

                cr.Fill();
            }

            cr.GetTarget().Dispose();
            cr.Dispose();

            return true;
        }

        /// <summary>
        /// Requests a fixed 350×100, always-centred, undecorated, non-focusable window holding only
        /// the drawing area, and shows it at once.
        /// </summary>
        protected virtual void Build()
        {
            this.WidthRequest = 350;
            this.HeightRequest = 100;
            this.Name = "WaveEditor.GTKUtils.Dialogs.Loading";
            this.Title = Catalog.GetString("Loading");
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Modal = true;
            this.Resizable = false;
            this.AllowGrow = false;
            this.AcceptFocus = false;
            this.Decorated = false;

            this.drawingarea = new Gtk.DrawingArea();
            this.drawingarea.Name = "drawingarea";
            this.Add(this.drawingarea);

            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.DefaultWidth = 350;
            this.DefaultHeight = 100;
            this.Show();
        }
    }
}
