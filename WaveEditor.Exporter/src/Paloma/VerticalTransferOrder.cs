/*
 * Row transfer order: BOTTOM is zero, TOP is one, and UNKNOWN is -1.
 */
namespace Paloma
{
	public enum VerticalTransferOrder
	{
		UNKNOWN = -1,
		BOTTOM = 0,
		TOP = 1
	}
}
