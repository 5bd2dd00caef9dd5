/*
 * Shows an undecorated, centered 700 by 400 window holding the splash image and fades it in from
 * transparent to opaque. The constructor builds and shows the window, starts a 16 ms GLib timer
 * and sets Opacity to 0. OnTimer then raises opacity one step per tick until its frame budget runs
 * out.
 */
using System;
using System.IO;
using Gdk;
using Gtk;
using Mono.Unix;

namespace WaveEditor {
    public class SplashScreen : Gtk.Window {
        private Gtk.Image splash;
        /// <summary>
        /// Remaining fade steps: 20 steps of 0.05 take opacity from 0 to 1.0 in about 20 × 16 = 320
        /// ms.
        /// </summary>
        int frames = 20; 
        
        public SplashScreen () : 
        base (Gtk.WindowType.Toplevel) {
            this.SetIconFromFile (System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Resources/AppIcon.ico"));
            this.Build ();
            // The first tick comes only after control returns to the main loop, so Opacity is
            // already 0 when fading starts.
            GLib.Timeout.Add (16, new GLib.TimeoutHandler (OnTimer));
            this.Opacity = 0;
        }
        
        /// <summary>
        /// Returning true keeps the timer running; at zero frames it returns false and GLib removes
        /// it.
        /// </summary>
        private bool OnTimer() {
            if (frames <= 0) {
                return false;
            }
            
            this.Opacity += 0.05f;
            this.frames--;
            
            return true;
        }
        
        protected virtual void Build ()
        {
            this.WidthRequest = 700;
            this.HeightRequest = 400;
            this.Name = "WaveEditor.SplashScreen";
            this.Title = Catalog.GetString ("SplashScreen");
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Resizable = false;
            this.AllowGrow = false;
            this.Decorated = false;
           
            this.splash = new Gtk.Image ();
            this.splash.Name = "splash";
            this.splash.Pixbuf = new Gdk.Pixbuf (System.IO.Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "./Resources/SplashScreen.png"));
            this.Add (this.splash);
            
            if ((this.Child != null)) {
                this.Child.ShowAll ();
            }

            this.DefaultWidth = 700;
            this.DefaultHeight = 400;
            this.Show ();
        }
    }
}
