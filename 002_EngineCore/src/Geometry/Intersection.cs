/*
 * Provides 2D overlap tests for segments, circles and axis-aligned boxes. Segment crossings are
 * solved parametrically, which gives a position along each segment. The rectangle tests first
 * accept segments lying strictly inside and then try each of the four sides. The box–circle test
 * rejects early before falling back to distance and edge checks.
 */
using Microsoft.Xna.Framework;
using System;

namespace Geometry
{
	public static class Intersection
	{
		static float _time = 0;

		#region Intersections

		public static bool Intersects(Segment a, BoundingCircle b)
		{
			Vector2 m = a.ClosestPoint(b.Center);
			float d = VectorMath.DistanceSquared(m, b.Center);
			return (d <= b.RadiusSquared());
		}

		public static bool Intersects(AABox2 a, BoundingCircle b)
		{
			// This rejects the circle when its centre lies outside the box grown by the radius on
			// every side; here Top is the larger Y and Bottom the smaller.
			if (a.Left - b.Radius > b.Center.X
				|| a.Right + b.Radius < b.Center.X
				|| a.Top + b.Radius < b.Center.Y
				|| a.Bottom - b.Radius > b.Center.Y)
			{
				return false;
			}

			Vector2 distance = a.Center - b.Center;

			float distanceAbsX = Math.Abs(distance.X),
				  distanceAbsY = Math.Abs(distance.Y);

			// The test accepts when the circle's centre is inside the box, then when the box's
			// centre is inside the circle; otherwise only an edge can touch the circle.
			if (distanceAbsX < a.Extents.X
				&& distanceAbsY < a.Extents.Y)
			{
				return true;
			}
			if (distance.LengthSquared() < b.RadiusSquared())
			{
				return true;
			}

			if (Intersects(a.LeftEdgeReversed, b)
				|| Intersects(a.RightEdge, b)
				|| Intersects(a.TopEdge, b)
				|| Intersects(a.BottomEdgeReversed, b))
			{
				return true;
			}

			return false;
		}

		public static bool SegmentsIntersect(ref Vector2 a, ref Vector2 b, ref Vector2 c, ref Vector2 d)
		{
			// r is the position along a→b and s the position along c→d where the lines cross, and
			// both must lie in [0,1]. Example: a=(0,0), b=(2,0), c=(1,-1), d=(1,1) gives
			// denominator 4 and both numerators 2, so r=s=0.5. Parallel and collinear segments
			// give a zero denominator and count as not crossing, even when they overlap.
			float denominator = ((d.Y - c.Y) * (b.X - a.X)
										   - (d.X - c.X) * (b.Y - a.Y));
			float numerator1 = ((d.X - c.X) * (a.Y - c.Y)
										  - (d.Y - c.Y) * (a.X - c.X));
			float numerator2 = ((b.X - a.X) * (a.Y - c.Y)
										  - (b.Y - a.Y) * (a.X - c.X));

			if (denominator == 0)
			{
				// segments are parallel

				return false;
			}

			float r = numerator1 / denominator,
					s = numerator2 / denominator;

			if (r >= 0 && r <= 1 && s >= 0 && s <= 1)
			{
				return true; // intersection lies within both segments
			}

			// not within boundary
			return false;
		}

		public static bool SegmentIntersectsRect(ref Vector2 a, ref Vector2 b, ref FloatRect c)
		{
			// A is the corner at (X, Y+Height), B at (X+Width, Y), C at (X, Y) and D at (X+Width,
			// Y+Height); the side tests below run C–A, A–D, C–B and B–D.
			Vector2 A = new Vector2(c.X, c.Y + c.Height),
					  B = new Vector2(c.X + c.Width, c.Y),
					  C = new Vector2(c.X, c.Y),
					  D = new Vector2(c.X + c.Width, c.Y + c.Height);

			// A segment with both endpoints strictly inside crosses no side, so it needs its own
			// test.
			if (a.X > A.X && a.X < B.X
				&& a.Y < A.Y && a.Y > B.Y
				&& b.X > A.X && b.X < B.X
				&& b.Y < A.Y && b.Y > B.Y)
			{
				return true;
			}

			if (SegmentsIntersect(ref a, ref b, ref C, ref A)) return true;
			if (SegmentsIntersect(ref a, ref b, ref A, ref D)) return true;
			if (SegmentsIntersect(ref a, ref b, ref C, ref B)) return true;
			if (SegmentsIntersect(ref a, ref b, ref B, ref D)) return true;
			return false;
		}

		public static bool SegmentsIntersect(ref Vector2 a, ref Vector2 b, ref Vector2 c, ref Vector2 d, ref float t, ref float s)
		{
			float denominator = (d.Y - c.Y) * (b.X - a.X) - (d.X - c.X) * (b.Y - a.Y);
			float numerator1 = (d.X - c.X) * (a.Y - c.Y) - (d.Y - c.Y) * (a.X - c.X);
			float numerator2 = (b.X - a.X) * (a.Y - c.Y) - (b.Y - a.Y) * (a.X - c.X);

			if (denominator == 0)
			{
				// segments are parallel
				return false;
			}

			t = numerator1 / denominator;
			s = numerator2 / denominator;

			return (t >= 0 && t <= 1 && s >= 0 && s <= 1);
		}

		public static Quality ClassifySegment(ref Vector2 a, ref Vector2 b, ref AABox2 rect, ref float t, ref float s)
		{
			Vector2 bottomLeft = rect.BottomLeft,
					   topRight = rect.TopRight,
					   topLeft = rect.TopLeft,
					   bottomRight = rect.BottomRight;

			// Medium means both endpoints lie strictly inside. High means a side is crossed, with
			// t and s taken from the first side found in the order left, bottom, top, right. Low
			// means neither.
			if (a.X > bottomLeft.X && a.X < topRight.X
			 && a.Y < topLeft.Y && a.Y > bottomRight.Y

			 && b.X > bottomLeft.X && b.X < topRight.X
			 && b.Y < topLeft.Y && b.Y > bottomRight.Y)
			{
				return Quality.Medium;
			}

			if (SegmentsIntersect(ref a, ref b, ref topLeft, ref bottomLeft, ref t, ref s))
			{
				return Quality.High;
			}

			if (SegmentsIntersect(ref a, ref b, ref bottomLeft, ref bottomRight, ref t, ref s))
			{
				return Quality.High;
			}

			if (SegmentsIntersect(ref a, ref b, ref topLeft, ref topRight, ref t, ref s))
			{
				return Quality.High;
			}

			if (SegmentsIntersect(ref a, ref b, ref topRight, ref bottomRight, ref t, ref s))
			{
				return Quality.High;
			}

			return Quality.Low;
		}

		public static Quality ClassifySegment(ref Vector2 a, ref Vector2 b, ref AABox2 rect, ref Vector2 collisionPoint, ref Vector2 otherPoint)
		{
			float t = 0;
			float s = 0;

			Quality result = ClassifySegment(ref a, ref b, ref rect, ref t, ref s);

			if (result == Quality.Low)
			{
				return Quality.Low;
			}

			if (result == Quality.High)
			{
				// t runs along a→b, so a=(0,0), b=(4,0) and t=0.25 give (1,0); on Medium,
				// collisionPoint keeps its incoming value.
				collisionPoint = a + (b - a) * t;
				_time += .01f;
				if (_time > 1) _time = 0;
			}
			return result;
		}

		#endregion
	}
}
