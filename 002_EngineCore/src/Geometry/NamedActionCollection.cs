/*
 * Holds three independent pieces of geometry and event code. QuadrantSplitter sets up a generic
 * PrefixTree with QuadrantSelector, which decides whether a box fits strictly inside one quarter
 * of a node's box and builds the four quarter-sized child boxes. NamedAction wraps a multicast
 * DataAction handler that threads can add to or remove from at the same time.
 * NamedActionCollection indexes those actions both by id and by group, dropping a group when its
 * last action leaves, and GetCombinations builds every way of picking at most one action from each
 * chosen group. Segment stores a start point and an offset, and finds the point on it nearest to a
 * given point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public class QuadrantSplitter<TEntry, TValue> : PrefixTree<AABox2, AABox2, TEntry, TValue>
    {
        /// <summary>
        /// Passes a QuadrantSelector built from minSize to the base tree as its node factory, along
        /// with the root bounds and the two resolvers.
        /// </summary>
        public QuadrantSplitter(AABox2 bounds, float minSize, PrefixTree<AABox2, AABox2, TEntry, TValue>.ContainerResolver containerResolver, PrefixTree<AABox2, AABox2, TEntry, TValue>.KeyResolver keyResolver)
        : base(new QuadrantSplitter<TEntry, TValue>.QuadrantSelector(minSize), bounds, containerResolver, keyResolver)
        {
        }

        #region Nested type: QuadrantSelector

        public sealed class QuadrantSelector : PrefixTree<AABox2, AABox2, TEntry, TValue>.INodeFactory
        {
            /// <summary>
            /// Size limit compared against a node's Extents; TryDescend never places a box in a
            /// quarter of a node whose Extents are at most this on both axes.
            /// </summary>
            private float size;

            public QuadrantSelector
            (float size)
            {
                this.size = size;
            }

            /// <summary>
            /// Fixed at four, matching the four indices CreateChild accepts.
            /// </summary>
            public int GetBranchCount
            ()
            {
                return 4;
            }

            /// <summary>
            /// Reports where a box belongs relative to a node: 1 to 4 when it lies strictly inside
            /// one quarter of the node's key, 0 when it only fits the node as a whole, and -1 with
            /// false when the node's key does not contain it.
            /// </summary>
            public bool TryDescend
            (PrefixTree<AABox2, AABox2, TEntry, TValue>.Node node,
                AABox2 box,
                out int quadrant)
            {
                // Quarter tests run only while the node is larger than the size limit on at least
                // one axis; at or below it, any contained box gets quadrant 0.
                if (node.Key.Extents.X > this.size || node.Key.Extents.Y > this.size)
                {
                    // All comparisons are strict, so a box touching a center line or the node's
                    // outer edge fails the quarter test and falls through to the containment
                    // check. Example: with node Left 0 and Center.X 5, a box with Right 5 does not
                    // count as left-hand.
                    if (box.Right < node.Key.Center.X)
                    {
                        if (box.Left > node.Key.Left)
                        {
                            // Boxes that straddle Center.Y match neither Y branch and also fall
                            // through.
                            if (box.Bottom > node.Key.Center.Y)
                            {
                                if (box.Top < node.Key.Top)
                                {
                                    quadrant = 1;
                                    return true;
                                }
                            }
                            else if (box.Top < node.Key.Center.Y)
                            {
                                if (box.Bottom > node.Key.Bottom)
                                {
                                    quadrant = 2;
                                    return true;
                                }
                            }
                        }
                    }
                    else if (box.Left > node.Key.Center.X)
                    {
                        if (box.Right < node.Key.Right)
                        {
                            if (box.Bottom > node.Key.Center.Y)
                            {
                                if (box.Top < node.Key.Top)
                                {
                                    quadrant = 3;
                                    return true;
                                }
                            }
                            else if (box.Top < node.Key.Center.Y)
                            {
                                if (box.Bottom > node.Key.Bottom)
                                {
                                    quadrant = 4;
                                    return true;
                                }
                            }
                        }
                    }
                }
                // Reached when no quarter matched or the node is at the size limit; the result
                // then depends only on whether the node's key contains the box.
                AABox2 key = node.Key;
                if (key.Contains(box))
                {
                    quadrant = 0;
                    return true;
                }
                quadrant = -1;
                return false;
            }

            /// <summary>
            /// Builds one quarter of the parent's box: the center moves by half the parent's
            /// Extents in the signed direction, and the child's Extents are half the parent's.
            /// Example: parent center (0,0), Extents (8,4) and signs (-1,1) give center (-4,2) and
            /// Extents (4,2).
            /// </summary>
            private static AABox2 GetChildBox
            (PrefixTree<AABox2, AABox2, TEntry, TValue>.Node node,
                float xSign,
                float ySign)
            {
                AABox2 child = default(AABox2);
                {
                    Vector2 offset
                        = node.Key.Extents;

                    offset.X = offset.X * (0.5f * xSign);
                    offset.Y = offset.Y * (0.5f * ySign);
                    child.Center = node.Key.Center + offset;
                    // The sign was folded into the offset to move the center; the child's Extents
                    // must not be negative, so the sign is stripped again.
                    offset.X = Math.Abs(offset.X);
                    offset.Y = Math.Abs(offset.Y);
                    child.Extents = offset;
                }
                return child;
            }

            /// <summary>
            /// Maps child index 0 to 3 to the sign pairs (-X,+Y), (-X,-Y), (+X,+Y), (+X,-Y), the
            /// same left-then-right, upper-then-lower order in which TryDescend numbers quadrants 1
            /// to 4.
            /// </summary>
            public PrefixTree<AABox2, AABox2, TEntry, TValue>.Node CreateChild
            (PrefixTree<AABox2, AABox2, TEntry, TValue>.Node parent,
                int index)
            {
                int quadrant = index;
                switch (quadrant)
                {
                    case 0:
                        return new PrefixTree<AABox2, AABox2, TEntry, TValue>.Node
                        (parent,
                            index,
                            QuadrantSplitter<TEntry, TValue>.QuadrantSelector.GetChildBox
                            (parent,
                                -1f,
                                1f));
                    case 1:
                        return new PrefixTree<AABox2, AABox2, TEntry, TValue>.Node
                        (parent,
                            index,
                            QuadrantSplitter<TEntry, TValue>.QuadrantSelector.GetChildBox
                            (parent,
                                -1f,
                                -1f));
                    case 2:
                        return new PrefixTree<AABox2, AABox2, TEntry, TValue>.Node
                        (parent,
                            index,
                            QuadrantSplitter<TEntry, TValue>.QuadrantSelector.GetChildBox
                            (parent,
                                1f,
                                1f));
                    case 3:
                        return new PrefixTree<AABox2, AABox2, TEntry, TValue>.Node
                        (parent,
                            index,
                            QuadrantSplitter<TEntry, TValue>.QuadrantSelector.GetChildBox
                            (parent,
                                1f,
                                -1f));
                    // Any index outside 0 to 3 is rejected with a bare Exception.
                    default:
                        throw new Exception();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs an id and a group with a handler chain that is raised with arguments and an extra data
    /// object; the id and group are fixed at construction.
    /// </summary>
    public class NamedAction<TId, TGroup, TArgs>
    {
        private readonly TId __Id;

        private readonly TGroup __Group;

        /// <summary>
        /// Current combined handler, or null when none is attached; AddHandler and RemoveHandler
        /// replace it as a whole instead of mutating it.
        /// </summary>
        private DataAction<TArgs> __Handler;

        public NamedAction(TGroup group, TId id)
        {
            __Group = group;
            __Id = id;
        }

        public NamedAction(TGroup group, TId id, DataAction<TArgs> handler)
        {
            __Group = group;
            __Id = id;
            AddHandler(handler);
        }

        public TId Id
        {
            get
            {
                return __Id;
            }
        }

        public TGroup Group
        {
            get
            {
                return __Group;
            }
        }

        /// <summary>
        /// Lock-free append: combines the new handler with a snapshot and publishes the result only
        /// if the field still holds that snapshot; otherwise it retries with the value another
        /// thread wrote, so concurrent adds are not lost.
        /// </summary>
        public void AddHandler
        (DataAction<TArgs> handler)
        {
            DataAction<TArgs> current = __Handler;
            DataAction<TArgs> expected;
            do
            {
                expected = current;
                DataAction<TArgs> combined = (DataAction<TArgs>)Delegate.Combine(expected, handler);
                current = Interlocked.CompareExchange(ref __Handler, combined, expected);
            }
            while (current != expected);
        }

        /// <summary>
        /// Uses the same compare-and-swap retry as AddHandler, so a concurrent add or remove is
        /// never overwritten.
        /// </summary>
        public void RemoveHandler
        (DataAction<TArgs> handler)
        {
            DataAction<TArgs> current = __Handler;
            while (true)
            {
                DataAction<TArgs> expected = current;
                // Delegate.Remove drops the last matching occurrence and returns the chain
                // unchanged when the handler is not attached; removing the only handler leaves
                // null.
                DataAction<TArgs> remaining = (DataAction<TArgs>)Delegate.Remove(expected, handler);
                current = Interlocked.CompareExchange(ref __Handler, remaining, expected);
                if (current == expected)
                {
                    break;
                }
            }
        }

        public void Raise
        (TArgs args,
            object data)
        {
            // Reads the field once, so a concurrent removal that sets it to null cannot slip in
            // between the null check and the call. Handlers run in the order they were added, and
            // an exception from one stops the rest.
            DataAction<TArgs> handler = __Handler;
            if (handler != null)
            {
                handler(args, data);
            }
        }
    }

    /// <summary>
    /// Keeps each registered action in two places, an id table and a per-group table, which
    /// Register and Unregister keep in step.
    /// </summary>
    public class NamedActionCollection<TId, TGroup, TArgs>
    {
        /// <summary>
        /// Holds only non-empty groups: a group is created with its first action and removed with
        /// its last.
        /// </summary>
        private Dictionary<TGroup, NamedActionCollection<TId, TGroup, TArgs>.ActionGroup>
            __groups
            = new Dictionary<TGroup, NamedActionCollection<TId, TGroup, TArgs>.ActionGroup>();

        private Dictionary<TId, NamedAction<TId, TGroup, TArgs>> __actions
            = new Dictionary<TId, NamedAction<TId, TGroup, TArgs>>();

        /// <summary>
        /// Returns the live id table, not a copy.
        /// </summary>
        public IEnumerable<KeyValuePair<TId, NamedAction<TId, TGroup, TArgs>>> Actions
        {
            get
            {
                return __actions;
            }
        }

        /// <summary>
        /// Lazy projection, so each enumeration reflects the groups present at that moment, with
        /// each group given as its id-to-action pairs.
        /// </summary>
        public IEnumerable<KeyValuePair<TGroup, IEnumerable<KeyValuePair<TId, NamedAction<TId, TGroup, TArgs>>>>> Groups
        {
            get
            {
                return __groups.Select(g => new KeyValuePair<TGroup, IEnumerable<KeyValuePair<TId, NamedAction<TId, TGroup, TArgs>>>>(g.Key, g.Value));
            }
        }

        public int Count
        {
            get
            {
                return __actions.Count;
            }
        }

        #region Register

        /// <summary>
        /// Rejects a duplicate id with ArgumentException before touching either table, so a failed
        /// call leaves both unchanged.
        /// </summary>
        public void Register(NamedAction<TId, TGroup, TArgs> action)
        {
            if (__actions.ContainsKey(action.Id))
            {
                throw new ArgumentException("Action Id already exists in this named action collection.");
            }

            __actions.Add(action.Id, action);
            NamedActionCollection<TId, TGroup, TArgs>.ActionGroup group;
            // A group's table is created the first time an action of that group is registered.
            if (!__groups.TryGetValue(action.Group, out group))
            {
                group = new NamedActionCollection<TId, TGroup, TArgs>.ActionGroup();
                __groups.Add(action.Group, group);
            }

            group.Register(action);
        }

        #endregion

        /// <summary>
        /// Returns null instead of throwing when the id is unknown.
        /// </summary>
        public NamedAction<TId, TGroup, TArgs> Find
        (TId id)
        {
            NamedAction<TId, TGroup, TArgs> action;
            if (__actions.TryGetValue(id, out action))
            {
                return action;
            }

            return null;
        }

        /// <summary>
        /// Removal is by id, and the action's group must be present in the group table because it
        /// is looked up with the indexer.
        /// </summary>
        public void Unregister
        (NamedAction<TId, TGroup, TArgs> action)
        {
            __actions.Remove(action.Id);
            NamedActionCollection<TId, TGroup, TArgs>.ActionGroup group = __groups[action.Group];
            group.Unregister(action);
            // Dropping emptied groups keeps every group that GetCombinations sees non-empty.
            if (group.Count == 0)
            {
                __groups.Remove(action.Group);
            }
        }

        /// <summary>
        /// Unlike Find, an unknown id throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public void RaiseAction
        (TId id,
            TArgs args,
            object data)
        {
            __actions[id].Raise(args, data);
        }

        /// <summary>
        /// Returns one row for each way of choosing at most one action from each selected group,
        /// with null meaning that group contributes nothing. A null filter selects all groups in
        /// dictionary order; otherwise filter order is kept and unknown groups are skipped.
        /// Example: groups A {a1,a2} and B {b1} give rows (null,null), (null,b1), (a1,null),
        /// (a1,b1), (a2,null), (a2,b1).
        /// </summary>
        public NamedAction<TId, TGroup, TArgs>[][] GetCombinations
        (TGroup[] groupFilter)
        {
            if (__groups == null)
            {
                return null;
            }

            // The row count is the product of (group size + 1) over the selected groups; with none
            // selected it stays 1, giving one empty row. It grows fast: ten groups of three give
            // 4^10 = 1,048,576 rows.
            int combinationCount = 1;
            NamedActionCollection<TId, TGroup, TArgs>.ActionGroup[] selected;
            int index = 0;
            if (groupFilter == null)
            {
                selected = new NamedActionCollection<TId, TGroup, TArgs>.ActionGroup[__groups.Count];
                foreach (var entry in __groups)
                {
                    selected[index++] = entry.Value;
                    MultiplyCombinations(ref combinationCount, entry.Value.Count);
                    //NOTE: this could cause extremely dangerous loop lengths... o_o
                }
            }
            else
            {
                // The first pass only sizes the array; a group named twice in the filter is
                // counted and selected twice.
                int found = 0;
                for (index = 0; index < groupFilter.Length; index++)
                {
                    if (__groups.ContainsKey(groupFilter[index]))
                    {
                        found++;
                    }
                }

                selected = new NamedActionCollection<TId, TGroup, TArgs>.ActionGroup[found];
                found = 0;
                for (index = 0; index < groupFilter.Length; index++)
                {
                    TGroup key = groupFilter[index];
                    if (__groups.ContainsKey(key))
                    {
                        NamedActionCollection<TId, TGroup, TArgs>.ActionGroup group = __groups[key];
                        selected[found++] = group;
                        MultiplyCombinations(ref combinationCount, group.Count);
                    }
                }
            }

            NamedAction<TId, TGroup, TArgs>[][] combinations
                = new NamedAction<TId, TGroup, TArgs>[combinationCount][];
            index = 0;
            while (index < combinationCount)
            {
                combinations[index++] = new NamedAction<TId, TGroup, TArgs>[selected.Length];
            }

            // Fills one column at a time, like the digits of a mixed-radix counter in which each
            // column has base size + 1 and the last column changes fastest.
            int column = 0;
            while (column < selected.Length)
            {
                Dictionary<TId, NamedAction<TId, TGroup, TArgs>>.Enumerator enumerator
                    = selected[column].GetEnumerator();
                // Period is how many consecutive rows hold the same value in this column: the
                // product of (size + 1) over all later columns. In the A/B example, column A has
                // period 2 and column B period 1.
                int period = 1;
                if (column + 1 < selected.Length)
                {
                    for (int later = column + 1; later < selected.Length; later++)
                    {
                        period *= selected[later].Count + 1;
                    }
                }

                int remaining = period;
                index = 0;
                NamedAction<TId, TGroup, TArgs> current = null;
                // Each row takes the current value. After period rows the column moves to the next
                // action, or wraps back to null once the group is used up, so each column cycles
                // null, first action, second action and so on.
                while (index < combinationCount)
                {
                    combinations[index][column] = current;
                    if ((remaining = remaining - 1) > 0)
                    {
                        index++;
                        continue;
                    }

                    remaining = period;
                    if (enumerator.MoveNext())
                    {
                        current = enumerator.Current.Value;
                    }
                    else
                    {
                        // A fresh enumerator is needed to start again from the group's first
                        // action on the next cycle.
                        enumerator = selected[column].GetEnumerator();
                        current = null;
                    }

                    index++;
                }

                column++;
            }

            return combinations;
        }

        /// <summary>
        /// The +1 counts the choice of taking no action from the group.
        /// </summary>
        private static void MultiplyCombinations(ref int combinationCount, int groupSize)
        {
            combinationCount *= 1 + groupSize;
        }

        #region Nested type: ActionGroup

        /// <summary>
        /// A group's own id-to-action table; GetCombinations enumerates it directly, so the order
        /// of actions within a column follows this table's enumeration order.
        /// </summary>
        private sealed class ActionGroup : Dictionary<TId, NamedAction<TId, TGroup, TArgs>>
        {
            public ActionGroup()
            {
            }

            public void Register
            (NamedAction<TId, TGroup, TArgs> action)
            {
                Add(action.Id, action);
            }

            public void Unregister
            (NamedAction<TId, TGroup, TArgs> action)
            {
                Remove(action.Id);
            }
        }

        #endregion
    }

    /// <summary>
    /// Stored as a start point plus an offset to the end, so End is computed rather than stored.
    /// </summary>
    public struct Segment
    {
        public Vector2 Start;
        public Vector2 Delta;

        public static Segment FromStartAndDelta
        (Vector2 start,
            Vector2 delta)
        {
            Segment segment;

            segment.Start = start;
            segment.Delta = delta;
            return segment;
        }

        public static Segment FromPoints
        (Vector2 start,
            Vector2 end)
        {
            Segment segment;

            segment.Start = start;
            segment.Delta = end - start;
            return segment;
        }

        /// <summary>
        /// Setting End keeps Start fixed and recomputes Delta.
        /// </summary>
        public Vector2 End
        {
            get
            {
                return Start + Delta;
            }
            set
            {
                Delta = value - Start;
            }
        }

        /// <summary>
        /// Projects the point onto the segment's line and clamps the result to the ends: t =
        /// Dot(point - Start, Delta) / |Delta|², with t below 0 giving Start and t above 1 giving
        /// End. With Dot as the dot product, Start (0,0), Delta (4,0) and point (1,3) give t = 4/16
        /// = 0.25 and the point (1,0); point (6,1) gives t = 1.5 and End.
        /// </summary>
        public Vector2 ClosestPoint
        (Vector2 point)
        {
            float lengthSquared = Delta.LengthSquared();
            // A zero-length segment would divide by zero below, so it is treated as the single
            // point Start.
            if (lengthSquared == 0f)
            {
                return Start;
            }

            Vector2 offset = point - Start;
            float dot = VectorMath.Dot(offset, Delta);
            float t = dot / lengthSquared;
            if (t < 0f)
            {
                return Start;
            }

            if (t > 1f)
            {
                return End;
            }

            return Start + Delta * t;
        }

        /// <summary>
        /// Euclidean distance to the clamped closest point, so past either end it is the distance
        /// to that endpoint.
        /// </summary>
        public float DistanceTo
        (Vector2 point)
        {
            return Vector2.Distance(point, ClosestPoint(point));
        }
    }
}
