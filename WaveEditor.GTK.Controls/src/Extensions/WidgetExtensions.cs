using Gdk;
using Gtk;

namespace WaveEditor.GTK.Controls.Extensions
{
    public static class WidgetExtensions
    {
        /// <summary>
        /// Shows the given cursor while the pointer is over the widget's window.
        /// </summary>
        public static void SetCursor(this Widget widget, CursorType cursorType)
        {
            widget.GdkWindow.Cursor = new Cursor(cursorType);
        }

        /// <summary>
        /// Drops the widget's own cursor, so the window shows its parent's cursor again.
        /// </summary>
        public static void ResetCursor(this Widget widget)
        {
            widget.GdkWindow.Cursor = null;
        }
    }
}
