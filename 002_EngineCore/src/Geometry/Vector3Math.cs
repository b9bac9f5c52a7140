/*
 * Static helpers on the XNA Vector3: axis constants, zero and absolute-value tests, cross
 * products, random points on a sphere, negation, distances, a normalized copy, rotation about Z
 * and in-place scaling. Several come as a ref overload and a by-value or out twin with identical
 * arithmetic, so a change to one formula must be repeated in its twin.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public static class Vector3Math
    {

        public static readonly Vector3 UnitX = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 UnitZ = new Vector3(0f, 0f, 1f);
        public static readonly Vector3 AllOnes = new Vector3(1f, 1f, 1f);


        public static bool IsZero(ref Vector3 value)
        {
            return (value.X == 0f) && (value.Y == 0f) && (value.Z == 0f);
        }

        public static Vector3 Abs(ref Vector3 value)
        {
            return new Vector3(Math.Abs(value.X), Math.Abs(value.Y), Math.Abs(value.Z));
        }

        public static Vector3 Cross(ref Vector3 vector1, ref Vector3 vector2)
        {
            // Right-handed cross product: Cross(UnitX, UnitY) gives (0*0 - 0*1, 0*0 - 1*0, 1*1 -
            // 0*0) = (0, 0, 1), UnitZ; swapping the arguments negates the result.
            return new Vector3((vector1.Y  * vector2.Z) - (vector1.Z  * vector2.Y), (vector1.Z  * vector2.X) - (vector1.X  * vector2.Z), (vector1.X  * vector2.Y) - (vector1.Y  * vector2.X));
        }

        public static void Cross (Vector3 vector1, Vector3 vector2, out Vector3 result)
        {
            result = new Vector3((vector1.Y  * vector2.Z) - (vector1.Z  * vector2.Y), (vector1.Z  * vector2.X) - (vector1.X  * vector2.Z), (vector1.X  * vector2.Y) - (vector1.Y  * vector2.X));
        }

        public static void RandomOnSphere(Random r, out Vector3 result)
        {
            // Theta is uniform in [0, 2π) and sin(phi) equals a uniform u in [-1, 1), so z = u is
            // uniform, which by the sphere's equal-area property spreads points evenly over the
            // surface; cos(phi) = sqrt(1 - u²) is the circle radius at that height. For u = 0.5, z
            // is 0.5 and the circle radius about 0.866.
            float theta = (float)(r.NextDouble() * 2.0d * Math.PI);
            float phi = (float)Math.Asin((r.NextDouble() * 2.0d) - 1.0d);
            float radius = (float)Math.Cos(phi);
            float x = radius * (float)Math.Cos(theta);
            float y = radius * (float)Math.Sin(theta);
            float z = (float)Math.Sin(phi);
            result = new Vector3(x, y, z);
        }

        public static Vector3 RandomOnSphere(Random r)
        {
            float theta = (float)(r.NextDouble() * 2.0d * Math.PI);
            float phi = (float)Math.Asin((r.NextDouble() * 2.0d) - 1.0d);
            float radius = (float)Math.Cos(phi);
            float x = radius * (float)Math.Cos(theta);
            float y = radius * (float)Math.Sin(theta);
            float z = (float)Math.Sin(phi);
            return new Vector3(x, y, z);
        }

        public static void RandomOnSphereOfRadius(Random r, float radius, out Vector3 result)
        {
            // Same sampling, with radius scaling both the circle radius and z; a negative radius
            // mirrors the point through the origin.
            float theta = (float)(r.NextDouble() * 2.0d * Math.PI);
            float phi = (float)Math.Asin((r.NextDouble() * 2.0d) - 1.0d);
            float unitX = radius * (float)Math.Cos(phi);
            float x = unitX * (float)Math.Cos(theta);
            float y = unitX * (float)Math.Sin(theta);
            float z = radius * (float)Math.Sin(phi);
            result = new Vector3(x, y, z);
        }

        public static Vector3 RandomOnSphereOfRadius(Random r, float radius)
        {
            float theta = (float)(r.NextDouble() * 2.0d * Math.PI);
            float phi = (float)Math.Asin((r.NextDouble() * 2.0d) - 1.0d);
            float unitX = radius * (float)Math.Cos(phi);
            float x = unitX * (float)Math.Cos(theta);
            float y = unitX * (float)Math.Sin(theta);
            float z = radius * (float)Math.Sin(phi);
            return new Vector3(x, y, z);
        }

        public static Vector3 Negate(ref Vector3 value)
        {
            return new Vector3(-value.X, -value.Y, -value.Z);
        }
        [CLSCompliantAttribute(false)]
        public static Vector3 Negate(Vector3 value)
        {
            return new Vector3(-value.X, -value.Y, -value.Z);
        }

        public static float DistanceSquared(ref Vector3 value1, ref Vector3 value2)
        {
            return (value1 - value2).LengthSquared();   
        }

        public static float Distance(ref Vector3 value1, ref Vector3 value2)
        {
            // Square root of DistanceSquared; comparing squared distances directly skips the root
            // when only ordering matters.
            return (float)Math.Sqrt(DistanceSquared(ref value1, ref value2));   
        }

        public static Vector3 Normalized(ref Vector3 vector)
        {
            // Vector3 is a struct, so normalizing the copy leaves the caller's vector unchanged.
            Vector3 result = vector;
            result.Normalize();
            return result;
        }

        public static void RotateZ(ref Vector3 vector, float radians)
        {
            // The radians argument is passed through AngleConverter.ToRadians before the sine and
            // cosine are taken.
            float rangles = AngleConverter.ToRadians(radians);
            float cos = (float)Math.Cos(rangles);
            float sin = (float)Math.Sin(rangles);
            // The temporary keeps the new X from feeding the Y formula. x' = x cos + y sin, y' = y
            // cos - x sin turns clockwise in the XY plane: (1, 0, 0) with a converted angle of π/2
            // becomes (0, -1, 0); Z is kept.
            Vector3 result = new Vector3(vector.X * cos + vector.Y * sin, vector.Y * cos - vector.X * sin, vector.Z);
            vector = result;
        }

        public static void Scale(ref Vector3 vector, float amnt)
        {
            vector.X = vector.X * amnt;
            vector.Y = vector.Y * amnt;
            vector.Z = vector.Z * amnt;
        }
    }
}
