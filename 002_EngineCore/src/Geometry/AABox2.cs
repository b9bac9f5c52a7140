/*
 * Stores an axis-aligned 2D box as a center point plus half-sizes, with Y growing upward so that
 * Top is Center.Y + Extents.Y. Every edge, corner and size value is derived from those two vectors
 * when read. The edge setters rebuild both vectors while holding the opposite edge fixed. Extend
 * builds on those setters to grow the box around points, and the split and edge methods cut the
 * box into sub-boxes or boundary segments.
 */
using System;

using Microsoft.Xna.Framework;

namespace Geometry
{
    public struct AABox2
    {
        /// <summary>
        /// Extents are half the width and height, so a box with Extents (2,1) is 4 wide and 2 tall.
        /// </summary>
        public Vector2 Center, Extents;

        public AABox2(float x, float y) { this.Center = new Vector2(x, y); this.Extents = Vector2.Zero; }
        public AABox2(float cx, float cy, float ex) { this.Center = new Vector2(cx, cy); this.Extents = new Vector2(ex, ex); }
        public AABox2(float cx, float cy, float ex, float ey) { this.Center = new Vector2(cx, cy); this.Extents = new Vector2(ex, ey); }
        public AABox2(Vector2 c) { this.Center = c; this.Extents = Vector2.Zero; }
        public AABox2(BoundingCircle b) { this.Center = b.Center; this.Extents = new Vector2(b.Radius, b.Radius); }
        public override string ToString()
        {
            return "AABox2 { Center=" + this.Center.X + "," + this.Center.Y + " Extents=" + this.Extents.X + "," + this.Extents.Y + "}";
        }


        public float Width
        {
            // Changes the size symmetrically about Center, so Left and Right both move.
            set { Extents.X = value / 2; }
            get { return Extents.X * 2; }
        }
        public float Height
        {
            set { Extents.Y = value / 2; }
            get { return Extents.Y * 2; }
        }
        public float Left
        {
            // Keeps Right fixed and recenters. For example, with Center.X 0 and Extents.X 2, Right
            // is 2; setting Left to -4 gives an extent of 3 and Center.X -1.
            set { float right = this.Right; float ext = (right - value) / 2; Center.X = right - ext; Extents.X = ext; }
            get { return Center.X - Extents.X; }
        }
        public float Right
        {
            // Keeps Left fixed. Left is read before Center changes, because afterwards it would be
            // computed from the new values.
            set { float l = this.Left; float ext = (value - l) / 2; Center.X = value - ext; Extents.X = ext; }
            get { return Center.X + Extents.X; }
        }
        public float Bottom
        {
            // Keeps Top fixed and recenters in Y, in the same way as Left.
            set { float top = this.Top; float ext = (top - value) / 2; Center.Y = top - ext; Extents.Y = ext; }
            get { return Center.Y - Extents.Y; }
        }
        public float Top
        {
            // Keeps Bottom fixed and recenters in Y, in the same way as Right.
            set { float b = this.Bottom; float ext = (value - b) / 2; Center.Y = value - ext; Extents.Y = ext; }
            get { return Center.Y + Extents.Y; }
        }


        public static AABox2 FromCenterAndExtents(Vector2 vPoint, float dSize)
        {
            return new AABox2() { Center = vPoint, Extents = new Vector2(dSize, dSize) };
        }

        public static AABox2 FromCenterAndExtents(Vector2 vPoint, Vector2 vSize)
        {
            return new AABox2() { Center = vPoint, Extents = vSize };
        }

        /// <summary>
        /// The two corners may be given in any order, because the extents are made positive. For
        /// example, (4,1) and (0,5) give a delta of (-4,4), extents (2,2) and center (2,3).
        /// </summary>
        public static AABox2 FromMinMax(Vector2 p0, Vector2 p1)
        {
            Vector2 vDelta = p1 - p0;
            Vector2 vExtents = vDelta * 0.5f;
            return new AABox2()
            {
                Extents = new Vector2(Math.Abs(vExtents.X), Math.Abs(vExtents.Y)),
                Center = new Vector2((p0.X + p1.X) * 0.5f, (p0.Y + p1.Y) * 0.5f),
            };

        }


        public bool Contains(AABox2 b)
        {
            // Inclusive on all four sides, so a box equal to this one is contained.
            return (this.Left <= b.Left && this.Right >= b.Right && this.Top >= b.Top && this.Bottom <= b.Bottom);
        }
        public bool Contains(Vector2 vPoint)
        {
            return (this.Left <= vPoint.X && this.Right >= vPoint.X && this.Top >= vPoint.Y && this.Bottom <= vPoint.Y);
        }

        // inclusive test, so that this returns true when p is exactly on boundary of box
        public bool Contains(BoundingCircle s)
        {
            // True only if the whole circle fits inside. Each side is pulled in by the radius
            // before the center is tested.
            return (Left + s.Radius <= s.Center.X && Right - s.Radius >= s.Center.X &&
                    Top - s.Radius >= s.Center.Y && Bottom + s.Radius <= s.Center.Y);
        }
        public bool Contains(float x, float y, float extent)
        {
            return (Left + extent <= x && Right - extent >= x &&
                    Top - extent >= y && Bottom + extent <= y);
        }    


        public bool Intersects(ref AABox2 b)
        {
            // The comparisons are strict, so boxes that only share an edge or corner do not
            // intersect.
            return (this.Left < b.Right) && (this.Right > b.Left) &&
                    (this.Top > b.Bottom) && (this.Bottom < b.Top);
        }
        public bool Intersects(ref AABox2 b, double dRadius)
        {
            // Tests against b grown by dRadius on every side. The float bounds are widened to
            // double for the comparison.
            return (this.Left < b.Right + dRadius) && (this.Right > b.Left - dRadius) &&
                    (this.Top > b.Bottom - dRadius) && (this.Bottom < b.Top + dRadius);
        }


        public void Clear()
        {
            // Center is left unchanged, so later Extend calls grow the box outward from the old
            // center.
            Extents.X = Extents.Y = 0;
        }
        public bool IsEmpty()
        {
            // A box with zero extents counts as empty wherever its center is, even when it marks a
            // point.
            return Extents.X == 0 && Extents.Y == 0;
        }

        public void Extend(float x, float y)
        {
            // The edge setters move only one side each, so the box grows just far enough to reach
            // x.
            if (x < this.Left) {
                this.Left = x;
            } else if (x > this.Right) {
                this.Right = x;
            }
            if (y < this.Bottom) {
                this.Bottom = y;
            } else if (y > this.Top) {
                this.Top = y;
            }
        }


        /// <summary>
        /// The result order is bottom-left, bottom-right, top-left, top-right. FromMinMax
        /// normalizes the corners, so p does not have to lie inside the box.
        /// </summary>
        public AABox2[] SplitIntoQuadrants(Vector2 p)
        {
            float l = Left, r = Right, t = Top, b = Bottom;
            AABox2[] result = new AABox2[] {
                FromMinMax(new Vector2(l, p.Y), new Vector2(p.X, b)),
                FromMinMax(new Vector2(p.X, p.Y), new Vector2(r, b)),
                FromMinMax(new Vector2(l, t), p),
                FromMinMax(new Vector2(p.X, t), new Vector2(r, p.Y))
            };
            return result;
        }


        public AABox2[] SplitAtY(float sy)
        {
            float l = Left, r = Right, t = Top, b = Bottom;
            // Element 0 spans from Bottom up to sy, and element 1 spans from sy up to Top.
            AABox2[] result = new AABox2[2] {
                FromMinMax(new Vector2(l, sy), new Vector2(r, b)),
                FromMinMax(new Vector2(l, t), new Vector2(r, sy)) };
            return result;
        }

        public AABox2[] SplitAtX(float sx)
        {
            float l = Left, r = Right, t = Top, b = Bottom;
            // Element 0 spans from Left to sx, and element 1 spans from sx to Right.
            AABox2[] result = new AABox2[2] {
                FromMinMax(new Vector2(l, t), new Vector2(sx, b)),
                FromMinMax(new Vector2(sx, t), new Vector2(r, b)) };
            return result;
        }


        public Vector2 TopLeft
        {
            get { return new Vector2(Left, Top); }
        }
        public Vector2 BottomLeft
        {
            get { return new Vector2(Left, Bottom); }
        }
        public Vector2 TopRight
        {
            get { return new Vector2(Right, Top); }
        }
        public Vector2 BottomRight
        {
            get { return new Vector2(Right, Bottom); }
        }


        public Segment TopEdge
        {
            // TopEdge, RightEdge, BottomEdgeReversed and LeftEdgeReversed chain end to start:
            // TopLeft, TopRight, BottomRight, BottomLeft, then back to TopLeft. With Y up, that
            // loop runs clockwise.
            get { return Segment.FromStartAndDelta(TopLeft, new Vector2(Extents.X * 2, 0)); }
        }
        public Segment RightEdge
        {
            get { return Segment.FromStartAndDelta(TopRight, new Vector2(0, -Extents.Y * 2)); }
        }
        public Segment BottomEdgeReversed
        {
            get { return Segment.FromStartAndDelta(BottomRight, new Vector2(-Extents.X * 2, 0)); }
        }
        public Segment LeftEdgeReversed
        {
            get { return Segment.FromStartAndDelta(BottomLeft, new Vector2(0, Extents.Y * 2)); }
        }
        public Segment TopEdgeReversed
        {
            // The "Reversed" forms of Top and Right, and the plain forms of Bottom and Left, run
            // the other way and make the counterclockwise loop.
            get { return Segment.FromStartAndDelta(TopRight, new Vector2(-Extents.X * 2, 0)); }
        }
        public Segment RightEdgeReversed
        {
            get { return Segment.FromStartAndDelta(BottomRight, new Vector2(0, Extents.Y * 2)); }
        }
        public Segment BottomEdge
        {
            get { return Segment.FromStartAndDelta(BottomLeft, new Vector2(Extents.X * 2, 0)); }
        }
        public Segment LeftEdge
        {
            get { return Segment.FromStartAndDelta(TopLeft, new Vector2(0, -Extents.Y * 2)); }
        }


        public static bool operator ==(AABox2 a, AABox2 b)
        {
            // Compares the float values exactly, with no tolerance, so boxes built through
            // different arithmetic may compare unequal.
            return (a.Center == b.Center && a.Extents == b.Extents);
        }
        public static bool operator !=(AABox2 a, AABox2 b)
        {
            return (a.Center != b.Center || a.Extents != b.Extents);
        }
    }
}
