using System;
using System.Threading;
using Xunit;

namespace WaveEngine.Tests.GtkControls
{
    /// <summary>
    /// Initializes GTK once for the tests that create widgets (run them under xvfb-run).
    /// </summary>
    public class GtkFixture
    {
        public GtkFixture()
        {
            Gtk.Application.Init();
        }

        /// <summary>
        /// Queues a redraw of the widget and runs the main loop until it has been drawn.
        /// </summary>
        public static void DrawNow(Gtk.Widget widget)
        {
            bool drawn = false;
            Gtk.ExposeEventHandler handler = (o, args) => drawn = true;
            widget.ExposeEvent += handler;
            widget.QueueDraw();

            var timeout = DateTime.UtcNow.AddSeconds(10);
            while (!drawn && DateTime.UtcNow < timeout)
            {
                while (Gtk.Application.EventsPending())
                {
                    Gtk.Application.RunIteration();
                }

                Thread.Sleep(10);
            }

            widget.ExposeEvent -= handler;
            Assert.True(drawn, "the widget was not drawn");
        }
    }

    [CollectionDefinition("Gtk")]
    public class GtkCollection : ICollectionFixture<GtkFixture>
    {
    }
}
