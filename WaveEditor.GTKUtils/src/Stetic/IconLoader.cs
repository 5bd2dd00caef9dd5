/*
 * Loads a named icon at a Gtk.IconSize, first from the widget's stock icons and then from the
 * default icon theme. If that fails it falls back to the theme's missing-image icon, and finally
 * draws a white square with a black border and a red cross.
 */
namespace Stetic
{
	internal class IconLoader
	{
		public static Gdk.Pixbuf LoadIcon (Gtk.Widget widget, string name, Gtk.IconSize size)
		{
			Gdk.Pixbuf icon = widget.RenderIcon (name, size, null);
			if (icon != null)
				return icon;

			int w, h;
			Gtk.Icon.SizeLookup (size, out w, out h);

			try {
				return Gtk.IconTheme.Default.LoadIcon (name, w, 0);
			}
			catch (System.Exception) {
				// There is at most one retry, because the retry uses the missing-image name
				// itself.
				if (name != "gtk-missing-image")
					return LoadIcon (widget, "gtk-missing-image", size);
				
				// Ok, no icon found. So return a generic one and delegate it to the activation handler
				Gdk.Pixmap px = new Gdk.Pixmap (Gdk.Screen.Default.RootWindow, w, w);
				Gdk.GC gc = new Gdk.GC (px);
				gc.RgbFgColor = new Gdk.Color (255, 255, 255);
				px.DrawRectangle (gc, true, 0, 0, w, w);
				gc.RgbFgColor = new Gdk.Color (0, 0, 0);
				px.DrawRectangle (gc, false, 0, 0, w - 1, w - 1);
				gc.SetLineAttributes (3, Gdk.LineStyle.Solid, Gdk.CapStyle.Round, Gdk.JoinStyle.Round);
				gc.RgbFgColor = new Gdk.Color (255, 0, 0);
				// With w 16 the cross runs from (4,4) to (11,11) and from (11,4) to (4,11); only w
				// is used, so the image is square.
				px.DrawLine (gc, w/4, w/4, w-1 - w/4, w-1 - w/4);
				px.DrawLine (gc, w-1 - w/4, w/4, w/4, w-1 - w/4);
				return Gdk.Pixbuf.FromDrawable (px, px.Colormap, 0, 0, 0, 0, w, w);
			}
		}
	}
}
