/*
 * Holds a single named constant marking an invalid price type.
 */
namespace BraroZo.Objects
{
    public static class PriceConst
	{
		public const int InvalidPriceType = -1;
	}
}
