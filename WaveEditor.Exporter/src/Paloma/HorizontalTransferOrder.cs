/*
 * Pixel order along a row: RIGHT is zero, LEFT is one, and UNKNOWN is -1.
 */
namespace Paloma
{
	public enum HorizontalTransferOrder
	{
		UNKNOWN = -1,
		RIGHT = 0,
		LEFT = 1
	}
}
