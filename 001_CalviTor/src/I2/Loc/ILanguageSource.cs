/*
 * Contract for objects that hold a settable LanguageSourceData reference.
 */
namespace I2.Loc
{
	public interface ILanguageSource
	{
		LanguageSourceData SourceData { get; set; }
	}
}
