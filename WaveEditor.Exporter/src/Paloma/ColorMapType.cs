/*
 * Byte-sized flag telling whether a color map is present, zero meaning none.
 */
namespace Paloma
{
	public enum ColorMapType : byte
	{
		NO_COLOR_MAP = 0,
		COLOR_MAP_INCLUDED = 1
	}
}
