/*
 * Tags the TGA format variant; UNKNOWN is zero and so the default.
 */
namespace Paloma
{
	public enum TGAFormat
	{
		UNKNOWN = 0,
		ORIGINAL_TGA = 100,
		NEW_TGA = 200
	}
}
