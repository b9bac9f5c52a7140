/*
 * Stores a polygon's vertices twice: a working array that Accept transforms and callers read, and
 * a kept copy that ResetVertices writes back over it. Edge i runs from vertex i to the next
 * vertex, and the last edge closes back to vertex 0. Intersects tests edge normals from both
 * polygons, separating-axis style.
 */
using Microsoft.Xna.Framework.Graphics;
using Geometry;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Geometry
{
    public sealed class Polygon
    {
        Vector2[] originalVertices;

        Vector2[] vertices;

        /// <summary>
        /// Both arrays are filled from the collection here, so later changes to the collection do
        /// not reach the polygon.
        /// </summary>
        public Polygon(ICollection<Vector2> a)
        {
            int count = a.Count;
            this.originalVertices = new Vector2[count];
            this.vertices = new Vector2[count];
            a.CopyTo(this.vertices, 0);
            a.CopyTo(this.originalVertices, 0);
        }

        /// <summary>
        /// Returns the working array itself, so writes through it change the polygon until the next
        /// ResetVertices.
        /// </summary>
        public Vector2[] Vertices()
        {
            return this.vertices;
        }

        public void ResetVertices()
        {
            this.originalVertices.CopyTo(this.vertices, 0);
        }

        public void Accept(AffineMatrix a)
        {
            a.Transform(this.vertices);
        }

        /// <summary>
        /// An array with zero or one vertex reports zero; two or more report the array length.
        /// </summary>
        public int VertexCount()
        {
            if (this.vertices.Length <= 1)
            {
                return 0;
            }
            return this.vertices.Length;
        }

        /// <summary>
        /// Any index from Length−1 upward yields the closing edge from the last vertex back to
        /// vertex 0: with 4 vertices, index 3 gives vertices 3→0.
        /// </summary>
        public Segment GetEdge(int a)
        {
            if (a < this.vertices.Length - 1)
            {
                return Segment.FromPoints(this.vertices[a], this.vertices[a + 1]);
            }
            return Segment.FromPoints(this.vertices[this.vertices.Length - 1], this.vertices[0]);
        }

        public Vector2 GetEdgeDirection(int a)
        {
            if (a < this.vertices.Length - 1)
            {
                return this.vertices[a + 1] - this.vertices[a];
            }
            return this.vertices[0] - this.vertices[this.vertices.Length - 1];
        }

        /// <summary>
        /// The modulo wraps the last index to vertex 0, so with 4 vertices, index 3 averages
        /// vertices 3 and 0.
        /// </summary>
        public Vector2 GetEdgeCenter(int a)
        {
            return (this.vertices[a] + this.vertices[(a + 1) % this.vertices.Length]) * 0.5f;
        }

        public Vector2 GetEdgeNormal(int a)
        {
            return VectorMath.SubtractSwappedReversed(this.vertices[a], this.vertices[(a + 1) % this.vertices.Length]);
        }

        // The vertex farthest along a, found by walking every vertex.
        int FindExtremeVertex(Vector2 a)
        {
            int result = 0;
            float best = float.NegativeInfinity;
            for (int i = 0; i < this.vertices.Length; i++)
            {
                float num3;
                Vector2.Dot(ref a, ref this.vertices[i], out num3);
                if (num3 > best)
                {
                    best = num3;
                    result = i;
                }
            }
            return result;
        }

        /// <summary>
        /// The polygons count as overlapping only if no edge of either one separates them, so both
        /// directions are checked.
        /// </summary>
        public bool Intersects(Polygon a)
        {
            return OverlapsAlongEdges(a) && a.OverlapsAlongEdges(this);
        }

        /// <summary>
        /// j trails i by one, so the first pass uses the closing edge last→0 and measures from
        /// vertex 0, and later passes use edge i−1→i, measured from its end vertex. If the other
        /// polygon's vertex farthest along the edge normal still projects positively onto the
        /// reversed normal, every vertex of a lies on the side opposite the normal, and false is
        /// returned at once.
        /// </summary>
        bool OverlapsAlongEdges(Polygon a)
        {
            int j = this.vertices.Length - 1;
            for (int i = 0; i < this.vertices.Length; i++)
            {
                Vector2 vector = this.GetEdgeNormal(j);
                int index = a.FindExtremeVertex(vector);
                Vector2 vector2 = a.Vertices()[index] - this.vertices[i];
                Vector2 rhs = VectorMath.Negate(vector);
                float num2;
                Vector2.Dot(ref rhs, ref vector2, out num2);
                if (num2 > 0f)
                {
                    return false;
                }
                j = i;
            }
            return true;
        }
    }
}
