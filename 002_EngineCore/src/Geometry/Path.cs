using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Geometry
{
	/// <summary>
	/// One closed polygon of an outline.
	/// </summary>
	public sealed class PathBuilder
	{
		public readonly Vector2[] Vertices;
		public PathBuilder(Vector2[] vertices)
		{
			Vertices = vertices;
		}
		/// <summary>
		/// Thickens the open line through the vertices into one quad per segment, width wide.
		/// </summary>
		public static PathBuilder[] CreateFromVertices(ICollection<Vector2> vertices, float width)
		{
			Vector2[] points = new Vector2[vertices.Count];
			vertices.CopyTo(points, 0);
			List<PathBuilder> parts = new List<PathBuilder>();
			for (int i = 0; i + 1 < points.Length; i++)
			{
				Vector2 along = points[i + 1] - points[i];
				if (along == Vector2.Zero)
				{
					continue;
				}
				along.Normalize();
				Vector2 side = new Vector2(-along.Y, along.X) * (width * 0.5f);
				parts.Add(new PathBuilder(new Vector2[] { points[i] - side, points[i + 1] - side, points[i + 1] + side, points[i] + side }));
			}
			return parts.ToArray();
		}
	}
	/// <summary>
	/// The outline of a body, with its centroid, the radius about it and its polar moment of inertia (unit density).
	/// </summary>
	public sealed class Path
	{
		public Vector2 Centroid;
		public float BoundingRadius;
		public float Inertia;
		public Path(PathBuilder[] parts)
		{
			float area = 0f;
			float moment = 0f;
			Vector2 weighted = Vector2.Zero;
			Vector2 sum = Vector2.Zero;
			int count = 0;
			for (int p = 0; p < parts.Length; p++)
			{
				Vector2[] v = parts[p].Vertices;
				float partArea = 0f;
				float partMoment = 0f;
				Vector2 partWeighted = Vector2.Zero;
				for (int i = 0; i < v.Length; i++)
				{
					Vector2 a = v[i];
					Vector2 b = v[(i + 1) % v.Length];
					float cross = VectorMath.Cross(ref a, ref b);
					partArea += cross * 0.5f;
					partWeighted += (a + b) * (cross / 6f);
					partMoment += cross * (Vector2.Dot(a, a) + Vector2.Dot(a, b) + Vector2.Dot(b, b)) / 12f;
					sum += a;
					count++;
				}
				if (partArea < 0f)
				{
					partArea = -partArea;
					partMoment = -partMoment;
					partWeighted = -partWeighted;
				}
				area += partArea;
				moment += partMoment;
				weighted += partWeighted;
			}
			if (area > 0f)
			{
				Centroid = weighted / area;
				Inertia = moment - area * Centroid.LengthSquared();
			}
			else if (count > 0)
			{
				Centroid = sum / count;
			}
			for (int p = 0; p < parts.Length; p++)
			{
				Vector2[] v = parts[p].Vertices;
				for (int i = 0; i < v.Length; i++)
				{
					BoundingRadius = Math.Max(BoundingRadius, Vector2.Distance(v[i], Centroid));
				}
			}
		}
	}
}
