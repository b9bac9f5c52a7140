/*
 * Represents a 3D ray as a start point and a unit direction, built from two points or from a 2D
 * segment, with plane intersection and closest-point queries. The constructors and Set take a
 * second point rather than a direction and normalize the difference between them. The distance
 * queries rely on that unit length.
 */
using Microsoft.Xna.Framework;
using System;

namespace Geometry
{
	public struct Ray3D
	{
		#region Fields

		public Vector3 Position,
						Direction;

		#endregion

		#region Constructors

		[CLSCompliant(false)]
		public Ray3D(Vector3 origin, Vector3 direction)
		{
			Guard.AssertValid(origin);
			Guard.AssertValid(direction);

			Position = origin;
			// The second argument is a point on the ray: origin (1,0,0) and (1,0,5) give Direction
			// (0,0,1).
			Direction = direction - origin;
			Direction.Normalize();
		}

		[CLSCompliant(false)]
		public Ray3D(ref Vector3 origin, ref Vector3 direction)
		{
			Guard.AssertValid(origin);
			Guard.AssertValid(direction);

			Position = origin;
			Direction = direction - origin;
			Direction.Normalize();
		}

		#endregion

		#region Public methods and operations

		public override bool Equals(object obj)
		{
			if (!(obj is Ray3D))
			{
				return false;
			}

			Ray3D o = (Ray3D)obj;
			if (Position == o.Position)
			{
				return (Direction == o.Direction);
			}

			return false;
		}

		public override int GetHashCode()
		{
			// Y is weighted by π and Z by e before summing, so rays whose components are swapped
			// usually hash differently.
			return ((Position.X + (Math.PI * Position.Y) + (Math.E * Position.Z)
					 + Direction.X + (Math.PI * Direction.Y) + (Math.E * Direction.Z))).GetHashCode();
		}

		//-------------------------------------------------------------------------------

		public static bool operator ==(Ray3D a, Ray3D b)
		{
			if (a.Position == b.Position)
			{
				return (a.Direction == b.Direction);
			}

			return false;
		}

		public static bool operator !=(Ray3D a, Ray3D b)
		{
			return (a.Position != b.Position || a.Direction != b.Direction);
		}

		//-------------------------------------------------------------------------------

		/// <summary>
		/// Set a new origin and a point the ray passes through.
		/// </summary>
		/// <param name="origin">New origin.</param>
		/// <param name="direction">Point the ray passes through.</param>
		public void Set(Vector3 origin, Vector3 direction)
		{
			Guard.AssertValid(origin);
			Guard.AssertValid(direction);

			Position = origin;
			Direction = direction - origin;
			Direction.Normalize();
		}

		//-------------------------------------------------------------------------------

		public static Ray3D FromRay2D(Segment raySegment)
		{
			// The ray is built with an object initializer, so no Guard checks run. A zero-length
			// segment leaves Direction zero, which IsDegenerate reports.
			Vector2 raySegmentStart = raySegment.Start;
			Vector2 raySegmentDirection = raySegment.Delta;
			if (raySegmentDirection != Vector2.Zero)
				raySegmentDirection.Normalize();

			Ray3D ray = new Ray3D()
			{
				Position = new Vector3(raySegmentStart, 0.0f),
				Direction = new Vector3(raySegmentDirection, 0.0f)
			}; return ray;
		}

		public static Ray3D FromRay2D(Segment raySegment, float z)
		{
			Vector2 raySegmentStart = raySegment.Start;
			Vector2 raySegmentDirection = raySegment.Delta;
			if (raySegmentDirection != Vector2.Zero)
				raySegmentDirection.Normalize();

			Ray3D ray = new Ray3D()
			{
				Position = new Vector3(raySegmentStart, z),
				Direction = new Vector3(raySegmentDirection, 0.0f)
			}; return ray;
		}

		//-------------------------------------------------------------------------------

		public bool IsDegenerate() => Direction.LengthSquared() == 0;

		//-------------------------------------------------------------------------------

		public bool IntersectPlane(ref Plane2 plane, out Vector3 point)
		{
			// intersection point between ray and plane (if exists)
			Vector3 rayTarget = plane.ToScaledNormal();
			// These are the same steps as the Plane overload below, with ToScaledNormal taking the
			// place of Normal * -D.
			Vector3 pos = rayTarget - Position;
			float pos_dot_Normal;
			Vector3.Dot(ref plane.Normal, ref pos, out pos_dot_Normal);

			if (pos_dot_Normal == 0.0f)
			{
				point = Position;
				return true;
			}

			float dir_dot_Normal;
			Vector3.Dot(ref plane.Normal, ref Direction, out dir_dot_Normal);

			if (dir_dot_Normal == 0.0)
			{
				point = new Vector3(float.NaN, float.NaN, float.NaN);
				return false;
			}
			else
			{
				float t = pos_dot_Normal / dir_dot_Normal;
				point = Position + (Direction * t);
				return true;
			}
		}

		//-------------------------------------------------------------------------------

		public bool IntersectPlane(ref Plane plane, out Vector3 point)
		{
			// With the plane equation Normal·X + D = 0 and a unit normal, Normal * -D is a point
			// on the plane. A zero dot product of pos with the normal means the start already lies
			// on the plane, and the start is returned as the hit.
			Vector3 planeTarget = plane.Normal * -plane.D;
			Vector3 pos = planeTarget - Position;

			float posDotN;
			Vector3.Dot(ref plane.Normal, ref pos, out posDotN);

			if (posDotN == 0.0f)
			{
				point = Position;
				return true;
			}

			float dirDotN;
			Vector3.Dot(ref plane.Normal, ref Direction, out dirDotN);

			// Here Direction is parallel to the plane and the start is off it, so there is no hit
			// and point is set to NaN.
			if (dirDotN == 0.0)
			{
				point = new Vector3(float.NaN, float.NaN, float.NaN);
				return false;
			}
			else
			{
				// t solves Normal·(Position + t·Direction) = Normal·planeTarget. It can be
				// negative, so hits behind the start are returned too.
				float t = posDotN / dirDotN;
				point = Position + (Direction * t);
				return true;
			}
		}

		//-------------------------------------------------------------------------------

		// Returns the squared distance between the line and the point and sets the
		// "b" parameter to contain the scalar projection of point over the direction
		// vector.
		public float DistanceSquaredTo(ref Vector3 point, ref float b)
		{
			// The ray is treated as an infinite line, so b is negative for points behind Position.
			// Example: Position at the origin, Direction (1,0,0) and point (3,4,0) give b=3,
			// C=(3,0,0) and a result of 16.
			Vector3 p = point - Position;
			Vector3.Dot(ref Direction, ref p, out b);

			Vector3 C = Position + b * Direction;
			Vector3 P = point - C;
			float a_;
			Vector3.Dot(ref P, ref P, out a_);
			return a_;
		}

		public void ClosestPoint(ref Vector3 point, out Vector3 c)
		{
			// This is the same projection as DistanceSquaredTo, so c may lie behind Position.
			Vector3 p = point - Position;
			float b;
			Vector3.Dot(ref Direction, ref p, out b);

			c = Position + b * Direction;
		}
		#endregion
	}
}
