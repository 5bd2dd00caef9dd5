/*
 * Tells raw packets from run-length packets; RAW is the zero default value.
 */
namespace Paloma
{
	public enum RLEPacketType
	{
		RAW,
		RUN_LENGTH
	}
}
