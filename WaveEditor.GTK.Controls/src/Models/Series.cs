/*
 * A label paired with a Gdk colour, which ToCairoColor can convert for Cairo drawing.
 */
namespace WaveEditor.GTK.Controls.Models
{
    public class Series
    {
        public string Label { get; set; }
        public Gdk.Color Color { get; set; }
    }
}
