/*
 * Value-type circle, built directly or around a point set's centroid, that can square its radius,
 * give an AABox2 and pass through an AffineMatrix.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public struct BoundingCircle
    {
        public Microsoft.Xna.Framework.Vector2 Center;
        public float Radius;

        public BoundingCircle(Vector2 center, float radius)
        {
            Guard.NonNegative(radius);
            this.Center = center;
            this.Radius = radius;
        }

        // bounding circle centered on the centroid of the given points.
        public BoundingCircle(Vector2[] points)
        {
            // The length check keeps points[0] below from throwing on an empty array.
            Guard.NotNull(points, "Point array must be non-null.");
            Guard.IsTrue(points.Length > 0, "Point array must have at least one element.");
            // find the center point
            this.Center = points[0];
            // Center becomes the mean: e.g. (0,0), (4,0) and (2,3) sum to (6,3), and times 1/3
            // that gives (2,1).
            for (int i = 1; i < points.Length; ++i) { this.Center.X += points[i].X; this.Center.Y += points[i].Y; }
            float inv = 1.0f / points.Length;
            this.Center.X *= inv;
            this.Center.Y *= inv;
            // find the longest distance
            float lds = 0.0f;
            // Tracks the largest squared distance and takes one square root at the end; the
            // example gives 5, 5 and 4, so the radius is √5 ≈ 2.236.
            for (int i = 0; i < points.Length; ++i)
            {
                Microsoft.Xna.Framework.Vector2 v = points[i] - this.Center;
                float lsv = v.LengthSquared();
                if (lsv > lds) lds = lsv;
            }
            // find the radius
            this.Radius = (float)Math.Sqrt(lds);
        }

        public double RadiusSquared()
        {
            // Multiplied in float, then widened to double.
            return this.Radius * this.Radius;
        }

        public AABox2 GetBounds()
        {
            return AABox2.FromCenterAndExtents(this.Center, this.Radius);
        }

        public BoundingCircle ApplyTransform(AffineMatrix m)
        {
            Microsoft.Xna.Framework.Vector2 c;
            m.TransformPoint(ref this.Center, out c);
            Microsoft.Xna.Framework.Vector2 r = new Microsoft.Xna.Framework.Vector2(this.Radius, 0.0f);
            Microsoft.Xna.Framework.Vector2 T;
            // The new radius is the length of (Radius, 0) after TransformVector, so only the
            // transformed x direction sets it.
            m.TransformVector(ref r, out T);
            return new BoundingCircle(c, T.Length());
        }
    }
}
