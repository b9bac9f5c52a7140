namespace Geometry {
	/// <summary>
	/// Which fixtures of a broad phase may collide, by fixture index: two collide when each one's category
	/// is in the other's mask. Every fixture starts in all categories with a full mask.
	/// </summary>
	public static class CollisionFilter {
		public static readonly CollisionFlags[] Categories = NewTable();
		public static readonly CollisionFlags[] Masks = NewTable();

		public static bool ShouldCollide(ushort a, ushort b) {
			return (Categories[a] & Masks[b]) != CollisionFlags.None
				&& (Categories[b] & Masks[a]) != CollisionFlags.None;
		}

		private static CollisionFlags[] NewTable() {
			CollisionFlags[] table = new CollisionFlags[500];
			for (int i = 0; i < table.Length; i++)
				table[i] = CollisionFlags.All;
			return table;
		}
	}
}
