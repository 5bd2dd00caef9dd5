/*
 * Shared Gdk colours given as 8-bit RGB values; the curve editor uses BasicColor for grid lines
 * and axis labels and Red for its default series.
 */
using Gdk;

namespace WaveEditor.GTK.Controls
{
    public static class Colors
    {
        public static Color BasicColor = Colors.Black;
        public static Color Black = new Color(0, 0, 0);
        public static Color White = new Color(255, 255, 255);
        public static Color Red = new Color(255, 0, 0);
        public static Color Green = new Color(0, 255, 0);
        public static Color Blue = new Color(0, 0, 255);
        public static Color Yellow = new Color(255, 255, 0);
        public static Color Cyan = new Color(0, 255, 255);
        public static Color Violet = new Color(255, 0, 255);
    }
}
