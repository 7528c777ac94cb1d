/*
 * Flag values 1, 2 and 4 use separate bits, so they can be combined bitwise.
 */
namespace I2.Loc
{
	public enum eLanguageDataFlags
	{
		DISABLED = 0x01,
		KEEP_LOADED = 0x02,
		NOT_LOADED = 0x04
	}
}
