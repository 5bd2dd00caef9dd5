/*
 * Initialize sets a static flag on its first call, and later calls change nothing.
 */
namespace Stetic
{
	internal class Gui
	{		
		static bool initialized;
		
		internal static void Initialize (Gtk.Widget iconRenderer)
		{
			if (!initialized) {
				initialized = true;
			}
		}
	}
}
