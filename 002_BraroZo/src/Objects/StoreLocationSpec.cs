namespace BraroZo.Objects
{
	/// <summary>
	/// Property for class StoreLocation
	/// </summary>
	public static class StoreLocationSpec
	{
		/// <summary>
		/// MinLocation and CentralOffice share -1, so code cannot tell them apart by value.
		/// </summary>
		public const int MinLocation = -1;
		public const int CentralOffice = -1;
		public const int AllStoreLocations = -3;
		public const int InvalidLocation = -2;
	}
}
