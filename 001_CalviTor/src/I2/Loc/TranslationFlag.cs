/*
 * Byte-backed flags with distinct bit values 0x01 and 0x02, so both can be OR-combined.
 */
namespace I2.Loc
{
	public enum TranslationFlag : byte
	{
		Normal = 0x01,
		AutoTranslated = 0x02 
    } 
}
