/*
 * Plural category codes with explicit values zero through five, fixed regardless of member order.
 */
namespace I2.Loc
{
	public enum ePluralType
	{
		Zero = 0,
		One = 1,
		Two = 2,
		Few = 3,
		Many = 4,
		Plural = 5,
	}
}
