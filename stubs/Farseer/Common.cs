// Stands in for Farseer Physics' common types (namespaces FarseerPhysics and FarseerPhysics.Common):
// the solver's tolerances, Vertices (a polygon's points), FixedArray2 (a contact's two points) and Transform
// (where a body stands). Written from the game's calls; see World.cs for what the stand-in does.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics
{
    /// <summary>Tolerances of the stand-in's contact solver (world units are the game's, a ship is ~10 wide).</summary>
    public static class SolverSettings
    {
        /// <summary>Polygons closer than this count as touching.</summary>
        public const float ContactMargin = 0.005f;
        /// <summary>Penetration left in place, so that a resting contact stays touching from step to step.</summary>
        public const float LinearSlop = 0.02f;
        /// <summary>Share of the remaining penetration pushed out each step.</summary>
        public const float Correction = 0.5f;
        public const float Friction = 0.5f;
        public const int Iterations = 10;
    }
}

namespace FarseerPhysics.Common
{
    /// <summary>The points of a convex polygon, in either winding.</summary>
    public class Vertices : List<Vector2>
    {
    }

    /// <summary>Two values held inline (a contact's points).</summary>
    public struct FixedArray2<T>
    {
        private T value0;
        private T value1;

        public T this[int index]
        {
            get { return index == 0 ? value0 : value1; }
            set
            {
                if (index == 0)
                {
                    value0 = value;
                }
                else
                {
                    value1 = value;
                }
            }
        }
    }

    /// <summary>A body's placement: its origin and its rotation in radians (counter-clockwise).</summary>
    public struct Transform
    {
        public Vector2 Position;
        public float Angle;

        public Transform(Vector2 position, float angle)
        {
            Position = position;
            Angle = angle;
        }

        public Vector2 Rotate(Vector2 v)
        {
            float c = (float)Math.Cos(Angle), s = (float)Math.Sin(Angle);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }

        public Vector2 Apply(Vector2 local)
        {
            return Position + Rotate(local);
        }
    }
}
