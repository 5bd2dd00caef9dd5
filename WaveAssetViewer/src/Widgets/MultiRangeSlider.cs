/*
 * A drawing area whose expose handling defers to the base class.
 */
using Gtk;

namespace WaveAssetViewer.Widgets
{
    public class MultiRangeSlider : Gtk.DrawingArea
    {
        protected override bool OnExposeEvent(Gdk.EventExpose evnt)
        {
            return base.OnExposeEvent(evnt);
        }
    }
}
