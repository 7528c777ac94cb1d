/*
 * Resolves a named parameter to its string value during localization.
 */
namespace I2.Loc
{
	public interface ILocalizationParamsManager
	{
		string GetParameterValue (string Param);
	}
}
