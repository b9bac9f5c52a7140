/*
 * Computes the convex hull of a growing set of 2D points. Close sorts the points by X and then Y,
 * drops near-duplicates, and feeds them in order through the phase state machine. The first two
 * points seed a segment, collinear points stretch it, and the first point off its line makes a
 * triangle; after that, InsertIntoHull splices each later point in. Hull reruns Close only after
 * AddPoint has marked the result stale, and the vertices are kept so that the hull turns Left as
 * Classify defines it.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Geometry
{
    public sealed class HullBuilder
    {
        private enum PointSide
        {
            Left = 0,
            Right,
            Behind,
            Beyond,
            Between
        };

        private enum HullPhase
        {
            Idle,
            Seeding,
            Wrapping,
            Closing
        };


        /// <summary>
        /// Close sorts this list in place and strips near-duplicates from it, so after a Close,
        /// InputPoints returns that processed order.
        /// </summary>
        List<Vector2> inputPoints;

        List<Vector2> hull = new List<Vector2>();
        /// <summary>
        /// Set by Close and cleared by AddPoint; Hull relies on it to skip rebuilding.
        /// </summary>
        bool isClosed;

        HullBuilder.HullPhase phase;

        public HullBuilder()
        {
            this.hull = new List<Vector2>();
            this.inputPoints = new List<Vector2>();
        }
        public HullBuilder(IEnumerable<Vector2> a)
        {
            this.hull = new List<Vector2>();
            this.inputPoints = new List<Vector2>(a);
        }

        public bool IsClosed()
        {
            return isClosed;
        }

        public ReadOnlyCollection<Vector2> Hull()
        {
            if (!isClosed)
            {
                Close();
            }
            return hull.AsReadOnly();
        }

        public ReadOnlyCollection<Vector2> InputPoints()
        {
            return inputPoints.AsReadOnly();
        }

        public void AddPoint(Vector2 a)
        {
            isClosed = false;
            inputPoints.Add(a);
        }

        /// <summary>
        /// Rebuilds the hull from scratch on each call. No points give an empty hull and one point
        /// gives a one-vertex hull. An all-collinear set ends in Wrapping with just its two end
        /// points.
        /// </summary>
        public void Close()
        {
            isClosed = true;
            SortPoints();
            RemoveDuplicates();
            hull = new List<Vector2>();
            if (inputPoints.Count == 0)
            {
                return;
            }
            hull.Add(inputPoints[0]);
            phase = HullBuilder.HullPhase.Seeding;
            for (int i = 1; i < inputPoints.Count; i++)
            {
                switch (phase)
                {
                    case (HullBuilder.HullPhase.Seeding):
                        {
                            phase = HullBuilder.HullPhase.Wrapping;
                            hull.Add(inputPoints[i]);
                            break;
                        }
                    case (HullBuilder.HullPhase.Wrapping):
                        {
                            AdvanceWrapping(inputPoints[i]);
                            break;
                        }
                    case (HullBuilder.HullPhase.Closing):
                        {
                            InsertIntoHull(inputPoints[i]);
                            break;
                        }
                }
            }
        }

        void SortPoints()
        {
            inputPoints.Sort(new PointComparer());
        }

        void RemoveDuplicates()
        {
            // Sorting puts coincident points next to each other. When two neighbours are closer
            // than 1e-10 (squared distance under 1e-20), the earlier one is dropped. i is not
            // advanced, so the new neighbour is tested as well: three equal points shrink to the
            // last one.
            for (int i = 0; i < inputPoints.Count - 1; )
            {
                Vector2 vector = inputPoints[i] - inputPoints[i + 1];
                double num = vector.LengthSquared();
                if (num < 1E-20)
                {
                    inputPoints.RemoveAt(i);
                    continue;
                }
                i++;
            }
        }

        /// <summary>
        /// Places a relative to the directed edge b→e. The cross product of e−b and a−b gives Left
        /// if positive and Right if negative, unless its square is at most 1e-10·|e−b|²·|a−b|²,
        /// meaning the points are nearly collinear. In that case the dot product places a Behind b,
        /// Beyond e or Between them. With b=(0,0) and e=(2,0): a=(1,1) has cross 2, so Left;
        /// a=(3,0) has dot 6 &gt; 4, so Beyond; a=(1,0) has dot 2, so Between.
        /// </summary>
        static HullBuilder.PointSide Classify(Vector2 a, Vector2 b, Vector2 e)
        {
            Vector2 vector = e - b;
            Vector2 vector2 = a - b;
            double num = vector.X * vector2.Y - vector.Y * vector2.X;
            double num2 = (double)(vector.X * vector.X + vector.Y * vector.Y);
            double num3 = (double)(vector2.X * vector2.X + vector2.Y * vector2.Y);
            double num4 = 1E-10;
            double num5 = 1E-10;
            if (num * num > num4 * num2 * num3)
            {
                if (num > 0.0)
                {
                    return HullBuilder.PointSide.Left;
                }
                if (num < 0.0)
                {
                    return HullBuilder.PointSide.Right;
                }
            }
            double num6 = (double)VectorMath.Dot(vector, vector2);
            if (num6 < num5 * num2)
            {
                return HullBuilder.PointSide.Behind;
            }
            if (num6 > (1.0 + num5) * num2)
            {
                return HullBuilder.PointSide.Beyond;
            }
            return HullBuilder.PointSide.Between;
        }

        /// <summary>
        /// Here hull holds only the two ends of the collinear run. A Left point goes in front of
        /// them. For a Right point the ends swap first so that the triangle still turns Left: hull
        /// [(0,0),(1,2)] with a=(2,0) becomes [(2,0),(1,2),(0,0)]. A Behind or Beyond point moves
        /// an end outward, and a Between point is already covered.
        /// </summary>
        void AdvanceWrapping(Vector2 a)
        {
            switch (Classify(a, hull[0], hull[1]))
            {
                case HullBuilder.PointSide.Left:
                    {
                        phase = HullBuilder.HullPhase.Closing;
                        hull.Insert(0, a);
                        return;
                    }
                case HullBuilder.PointSide.Right:
                    {
                        phase = HullBuilder.HullPhase.Closing;
                        Vector2 item = hull[1];
                        hull[1] = hull[0];
                        hull[0] = item;
                        hull.Insert(0, a);
                        return;
                    }
                case HullBuilder.PointSide.Behind:
                    {
                        hull[0] = a;
                        return;
                    }
                case HullBuilder.PointSide.Beyond:
                    {
                        hull[1] = a;
                        return;
                    }
                case HullBuilder.PointSide.Between:
                    {
                        return;
                    }
                default:
                    {
                        return;
                    }
            }
        }

        /// <summary>
        /// Replaces the chain of edges that have a on their Right with a itself. The forward loop
        /// from edge 0→1 stops at i, the first vertex whose outgoing edge does not have a on its
        /// Right. The backward loop from edge last→0 stops at num in the same way. The new hull is
        /// a, then hull[i] through hull[num]. Example: hull [(2,0),(1,2),(0,0)] with a=(3,1): edge
        /// 0→1 has a on its Right and edge 1→2 has it on its Left, so i=1; edge 2→0 has it on its
        /// Left, so num=0; the result is [(3,1),(1,2),(0,0),(2,0)].
        /// </summary>
        void InsertIntoHull(Vector2 a)
        {
            int i = 0;
            int j = 1;
            for (; i < hull.Count; i++, j = (j + 1) % hull.Count)
            {
                HullBuilder.PointSide side = Classify(a, hull[i], hull[j]);
                if (side == HullBuilder.PointSide.Right)
                {
                    continue;
                }
                if (side == HullBuilder.PointSide.Left || side == HullBuilder.PointSide.Behind)
                {
                    break;
                }
                // Beyond or Between: a lies on this edge's line, on the segment or past its end,
                // and is discarded without changing the hull.
                return;
            }
            int num = 0;
            j = hull.Count - 1;
            while (j >= 0)
            {
                HullBuilder.PointSide side = Classify(a, hull[j], hull[num]);
                if (side != HullBuilder.PointSide.Right)
                {
                    if (side == HullBuilder.PointSide.Left || side == HullBuilder.PointSide.Beyond)
                    {
                        break;
                    }
                    // Behind or Between on a backward edge likewise leaves the hull unchanged.
                    return;
                }
                num = j;
                j--;
            }
            List<Vector2> list = new List<Vector2>();
            list.Add(a);
            // If every forward edge had a on its Right, i reached hull.Count and wraps to 0 here.
            i %= hull.Count;
            while(true)
            {
                list.Add(hull[i]);
                if (i == num)
                    break;
                i = (i + 1) % hull.Count;
            }

            hull = list;
        }

        /// <summary>
        /// Sorts by X, then by Y, both ascending. Exact ties compare hash codes, which are equal
        /// for identical vectors, so such points compare as 0 and end up next to each other.
        /// </summary>
        class PointComparer : IComparer<Vector2>
        {
            public int Compare(Vector2 a, Vector2 b)
            {
                if (a.X > b.X)
                {
                    return 1;
                }
                if (a.X == b.X)
                {
                    if (a.Y <= b.Y)
                    {
                        if (a.Y == b.Y)
                        {
                            int a2 = a.GetHashCode();
                            return a2.CompareTo(b.GetHashCode());
                        }
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                    return -1;
            }
        }
    }
}
