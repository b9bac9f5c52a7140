using Microsoft.Xna.Framework;
namespace App.Input
{
		public sealed class HostRing
		{
			public float MinRadius;
			public float MaxRadius;
			public Vector3[] Vertices;
			public int[] Segments;
			public ushort HostIndex;
			public HostRing(Vector3[] e, float f, float g, ushort h)
			{
				this.MaxRadius = g;
				this.Vertices = e;
				this.MinRadius = f;
				this.Segments = new int[this.Vertices.Length - 1];
				this.HostIndex = h;
			}
			public override string ToString()
			{
				return "HostIndex:" + this.HostIndex.ToString() + " RingCount:" + this.Segments.Length.ToString();
			}
		}
}
