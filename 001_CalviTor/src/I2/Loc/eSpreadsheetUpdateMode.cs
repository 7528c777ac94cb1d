/*
 * Update modes with explicit values 0–3; None is zero, so it is the default value.
 */
namespace I2.Loc
{
	public enum eSpreadsheetUpdateMode
	{
		None            = 0,
		Replace         = 1,
		Merge           = 2,
		AddNewTerms     = 3,
	}
}
