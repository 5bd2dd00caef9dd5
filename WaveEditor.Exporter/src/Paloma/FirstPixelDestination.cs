/*
 * Names the image corner where the first pixel lands; UNKNOWN is the zero default.
 */
namespace Paloma
{
	public enum FirstPixelDestination
	{
		UNKNOWN,
		TOP_LEFT,
		TOP_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_RIGHT
	}
}
