using System;

namespace Geometry {
	public partial struct Quaternion2 {
		public bool Equals(Quaternion2 other) {
			return X == other.X && Y == other.Y && Z == other.Z && W == other.W;
		}
	}
}
