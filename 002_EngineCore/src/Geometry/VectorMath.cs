/*
 * Vector2 helpers for rounding, dot and cross products, perpendiculars, distances, normalizing,
 * wrapping into a range, and finding where a projectile meets a moving target. Round(vector)
 * builds on Round(vector, places), Distance on DistanceSquared, and SolveIntersection on Dot.
 * DefaultsHolder sets a shared AABox2 with Extents of half a unit per axis when its type is
 * initialized.
 */
using Microsoft.Xna.Framework;
using Geometry;

namespace Geometry {public static class VectorMath{
//PUBLIC STATIC METHODS
	public static bool IsFinite(ref Microsoft.Xna.Framework.Vector2 vector)
	{
			return float.IsFinite(vector.X) && float.IsFinite(vector.Y);
		}
	
	///<param name="places">Specifies how many decimal places in the result.</param>
	public static Microsoft.Xna.Framework.Vector2 Round(Microsoft.Xna.Framework.Vector2 vector, int places)
	{
			// Math.Round works in double with banker's rounding by default, so 0.125 at 2 places
			// gives 0.12; places outside 0 to 15 throws.
			vector.X = (float)System.Math.Round(vector.X, places);
			vector.Y = (float)System.Math.Round(vector.Y, places);
			return vector;
		}
	
	public static Microsoft.Xna.Framework.Vector2 Round(Microsoft.Xna.Framework.Vector2 vector)
	{
			// Fixed precision of 10 decimal places.
			return Round(vector, 10);
		}

	///<summary>Returns the cross-product.</summary>
	public static float Cross(ref Microsoft.Xna.Framework.Vector2 first, ref Microsoft.Xna.Framework.Vector2 second)
	{
			// Z of the 3D cross product, positive when turning from first to second goes from +X
			// toward +Y: (1,0) x (0,1) = 1.
			return first.X * second.Y - first.Y * second.X;
		}
	
	public static bool IsZero(ref Microsoft.Xna.Framework.Vector2 vector)
	{
			// Exact comparison, so a tiny value such as 1e-7 does not count as zero.
			return vector.X == 0.0f && vector.Y == 0.0f;
		}
	
	public static Microsoft.Xna.Framework.Vector2 SubtractSwapped(Microsoft.Xna.Framework.Vector2 first, Microsoft.Xna.Framework.Vector2 second)
	{
			// Components land swapped, with X holding the Y difference and Y the X difference:
			// first (5,2), second (1,1) gives (1,4).
			var fromSecondToFirst = new Microsoft.Xna.Framework.Vector2(first.Y - second.Y, first.X - second.X);
			return fromSecondToFirst;
		}
	
	public static Microsoft.Xna.Framework.Vector2 SubtractSwappedReversed(Microsoft.Xna.Framework.Vector2 first, Microsoft.Xna.Framework.Vector2 second)
	{
			// Equals Perpendicular(second - first): first (0,0), second (3,1) gives (-1,3).
			var fromFirstToSecond = new Microsoft.Xna.Framework.Vector2(first.Y - second.Y, second.X - first.X);
			return fromFirstToSecond;
		}
	
	public static float Dot(Microsoft.Xna.Framework.Vector2 first, Microsoft.Xna.Framework.Vector2 second)
	{
			return first.X * second.X + first.Y * second.Y;
		}
	
	public static float NegatedDot(Microsoft.Xna.Framework.Vector2 first, Microsoft.Xna.Framework.Vector2 second)
	{
			// Same value as -Dot(first, second).
			return -first.X * second.X + -first.Y * second.Y;
		}
	
	public static float PerpDot(Microsoft.Xna.Framework.Vector2 first, Microsoft.Xna.Framework.Vector2 second)
	{
			// Same value as Cross(first, second), written as Dot(Perpendicular(first), second).
			return -first.Y * second.X + first.X * second.Y;
		}
	
	public static Microsoft.Xna.Framework.Vector2 Abs(Microsoft.Xna.Framework.Vector2 vector)
	{
			return new Microsoft.Xna.Framework.Vector2(System.Math.Abs(vector.X), System.Math.Abs(vector.Y));
		}
	
	public static Microsoft.Xna.Framework.Vector2 Negate(Microsoft.Xna.Framework.Vector2 vector)
	{
			return new Microsoft.Xna.Framework.Vector2(-vector.X, -vector.Y);
		}
	
	public static Microsoft.Xna.Framework.Vector2 Perpendicular(Microsoft.Xna.Framework.Vector2 vector)
	{
			// Quarter turn from +X toward +Y with the length unchanged: (1,0) becomes (0,1).
			var normalL = new Microsoft.Xna.Framework.Vector2(-vector.Y, vector.X);
			return normalL;
		}
	
	public static float DistanceSquared(Microsoft.Xna.Framework.Vector2 first, Microsoft.Xna.Framework.Vector2 second)
	{
			var delta = first - second;
			return delta.LengthSquared();
		}
	
	public static float Distance(Microsoft.Xna.Framework.Vector2 first, Microsoft.Xna.Framework.Vector2 second)
	{
			// Root is taken in double and cast back; DistanceSquared is enough when only comparing
			// distances.
			var dist = System.Math.Sqrt(DistanceSquared(first, second));
			return (float)dist;
		}
	
	public static Microsoft.Xna.Framework.Vector2 Normalized(Microsoft.Xna.Framework.Vector2 vector)
	{
			var N = new Microsoft.Xna.Framework.Vector2(vector.X, vector.Y);
			N.Normalize();
			return N;
		}
	
	public static void FromAngle(float angle, out Microsoft.Xna.Framework.Vector2 result)
	{
			// Angle is in radians, measured from +X toward +Y; the result has unit length, e.g. 0
			// gives (1,0).
			result = new Microsoft.Xna.Framework.Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));
		}
	
	public static void Wrap(ref Microsoft.Xna.Framework.Vector2 vector, float min, float max)
	{
			var x = vector.X;
			var y = vector.Y;
			// Each axis is shifted by one span at most, so with min 0 and max 10, x = -3 becomes 7
			// but x = -13 only reaches -3; values equal to min or max stay put.
			var diff = max - min;
			if (x < min)
			{
				x += diff;
			}
			else if (x > max)
			{
				x -= diff;
			}
			if (y < min)
			{
				y += diff;
			}
			else if (y > max)
			{
				y -= diff;
			}
			vector.X = x;
			vector.Y = y;
		}
	
	public static Microsoft.Xna.Framework.Vector2 SolveIntersection(ref Microsoft.Xna.Framework.Vector2 origin, float speed, ref Microsoft.Xna.Framework.Vector2 target, ref Microsoft.Xna.Framework.Vector2 velocity)
	{
			// Solves |target + t*velocity - origin| = speed*t, the time a shot from origin meets a
			// target moving at constant velocity, as aa*t^2 + bb*t + cc = 0.
			float aa = speed * speed - velocity.LengthSquared();
			float bb = (-2) * Dot(velocity, target - origin);
			float cc = -(target - origin).LengthSquared();
			// Only the plus root is used; a negative discriminant makes Math.Sqrt return NaN, and
			// aa is zero when speed equals the target's speed.
			float t = (-bb + (float)System.Math.Sqrt(bb * bb - 4 * aa * cc)) / (2 * aa);
			// Meeting point is the target's position after time t.
			var r = target + t * velocity;
			return r;
		}
	

}}

namespace Geometry {public sealed class DefaultsHolder{
//PRIVATE STATIC FIELDS
	static AABox2 values;

	DefaultsHolder()
	{
			// Runs once, from the static instance initializer, so Values carries these Extents
			// once the type is initialized.
			values.Extents = new Vector2(0.5f, 0.5f);
		}
	
	/// <summary>
	/// Creating this instance is what runs the constructor that fills values.
	/// </summary>
	static readonly DefaultsHolder instance = new DefaultsHolder();
//PUBLIC STATIC PROPERTIES
	public static AABox2 Values
	{
		get { return values; }
	}

}}
