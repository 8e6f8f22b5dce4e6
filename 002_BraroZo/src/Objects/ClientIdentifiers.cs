/*
 * Named negative client id constants with distinct values.
 */
namespace BraroZo.Objects
{
	public static class ClientIdentifiers
	{
		public const int InvalidClientId = -2;
		public const int RetailByerId = -3;
	}
}
