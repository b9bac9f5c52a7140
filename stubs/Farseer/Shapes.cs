// Stands in for Farseer Physics' polygon shape (namespace FarseerPhysics.Collision.Shapes): a convex polygon's
// area, centroid and second moment (for a body's mass), its placement in the world, and a segment test against it.
using System;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    public sealed class PolygonShape
    {
        internal readonly Vector2[] Local;
        internal readonly Vector2[] Normals;
        internal readonly float Area;
        internal readonly Vector2 Centroid;
        /// <summary>Second moment of area about the body's origin (times density gives the inertia).</summary>
        internal readonly float Moment;
        internal readonly Vector2[] World;
        internal readonly Vector2[] WorldNormals;
        internal Vector2 Min, Max;

        internal PolygonShape(Vertices vertices)
        {
            int n = vertices.Count;
            float signedArea = 0f;
            for (int i = 0; i < n; i++)
            {
                signedArea += Cross(vertices[i], vertices[(i + 1) % n]);
            }
            // kept counter-clockwise, so that each edge's outward normal is (e.Y, -e.X)
            Local = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                Local[i] = signedArea >= 0f ? vertices[i] : vertices[n - 1 - i];
            }
            Normals = new Vector2[n];
            World = new Vector2[n];
            WorldNormals = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                Vector2 a = Local[i], b = Local[(i + 1) % n], e = b - a;
                Normals[i] = Vector2.Normalize(new Vector2(e.Y, -e.X));
                // triangle (origin, a, b): area, centroid and polar second moment about the origin
                float triangle = Cross(a, b) * 0.5f;
                Area += triangle;
                Centroid += triangle * (a + b) / 3f;
                Moment += triangle * (Vector2.Dot(a, a) + Vector2.Dot(a, b) + Vector2.Dot(b, b)) / 6f;
            }
            if (Area > 0f)
            {
                Centroid /= Area;
            }
        }

        internal static float Cross(Vector2 u, Vector2 v)
        {
            return u.X * v.Y - u.Y * v.X;
        }

        internal void Update(Transform transform)
        {
            Min = new Vector2(float.MaxValue);
            Max = new Vector2(float.MinValue);
            for (int i = 0; i < Local.Length; i++)
            {
                World[i] = transform.Apply(Local[i]);
                WorldNormals[i] = transform.Rotate(Normals[i]);
                Min = Vector2.Min(Min, World[i]);
                Max = Vector2.Max(Max, World[i]);
            }
        }

        /// <summary>Where the segment p1..p2 enters the polygon, as a fraction of its length no more than maxFraction.
        /// A segment that starts inside reports nothing.</summary>
        internal bool RayCast(Vector2 p1, Vector2 p2, float maxFraction, out float fraction, out Vector2 normal)
        {
            Vector2 d = p2 - p1;
            float lower = 0f, upper = maxFraction;
            int entered = -1;
            fraction = 0f;
            normal = Vector2.Zero;
            for (int i = 0; i < World.Length; i++)
            {
                // inside edge i where dot(n, p1 - v) + t * dot(n, d) <= 0
                float num = Vector2.Dot(WorldNormals[i], World[i] - p1);
                float den = Vector2.Dot(WorldNormals[i], d);
                if (den == 0f)
                {
                    if (num < 0f)
                    {
                        return false;
                    }
                }
                else if (den < 0f && num < lower * den)
                {
                    lower = num / den;
                    entered = i;
                }
                else if (den > 0f && num < upper * den)
                {
                    upper = num / den;
                }
                if (upper < lower)
                {
                    return false;
                }
            }
            if (entered < 0)
            {
                return false;
            }
            fraction = lower;
            normal = WorldNormals[entered];
            return true;
        }
    }
}
