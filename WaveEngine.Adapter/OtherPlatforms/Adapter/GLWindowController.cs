/*
 * Wraps a Cocoa window: the constructor builds a GLView for the application, sized to the window's
 * frame, and adds it to the window's content view, and View exposes it.
 */
using MonoMac.AppKit;
using MonoMac.Foundation;
using System.Drawing;

namespace WaveEngine.Adapter
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name.
    /// </summary>
    [Register("GLWindowController")]
    class GLWindowController : NSWindowController
    {
        Application application;
        GLView view;

        public GLWindowController(NSWindow window, Application application) : base(window)
        {
            this.application = application;
            this.view = new GLView(this.application, new RectangleF(0, 0, this.Window.Frame.Width, this.Window.Frame.Height));
            this.Window.ContentView.AddSubview(this.view);
        }

        public GLView View
        {
            get
            {
                return view;
            }
        }
    }
}
