/*
 * Searches from a start state toward a state that passes the goal test, expanding candidate nodes
 * taken from a heap ordered by total cost through caller-supplied delegates for keys, successors
 * and costs. SearchFrom resets all search state and seeds the heap, then ExpandFrontier takes up
 * to a given number of nodes per call, so the search can be resumed by calling ExpandFrontier
 * again. Set tracks the cheapest node known per key, Map records every node created, and each node
 * links to its parent. After a goal is reached, GetPath rebuilds the state sequence by following
 * those parent links.
 */
using System.Collections.Generic;

namespace Geometry
{
	public sealed class PathFinder<TKey, TState>
	{
		public delegate TKey KeySelector(TState Entry);

		public delegate IEnumerable<TState> SuccessorFunction(TState Entry);

		public delegate bool GoalTest(TState Entry);

		public delegate Range CostFunction(Range Costs, TState CurrentState, TState NewState);

		/// <summary>
		/// Ordered by NodeCostComparer on each node's total cost; it is rebuilt in SearchFrom
		/// rather than cleared.
		/// </summary>
		private PriorityQueue<PathFinder<TKey, TState>.Node, TKey> Heap = new PriorityQueue<PathFinder<TKey, TState>.Node, TKey>(new PathFinder<TKey, TState>.NodeCostComparer());

		/// <summary>
		/// Compares nodes by reference, since Node does not override Equals, so every node created
		/// is a separate entry.
		/// </summary>
		private Dictionary<PathFinder<TKey, TState>.Node, TKey> Map = new Dictionary<PathFinder<TKey, TState>.Node, TKey>(new PathFinder<TKey, TState>.NodeEqualityComparer());

		/// <summary>
		/// Holds, for each key, the node with the lowest total cost found so far; the caller's
		/// comparer decides which keys count as the same state.
		/// </summary>
		private Dictionary<TKey, PathFinder<TKey, TState>.Node> Set;

		private List<TState> Route;

		private PathFinder<TKey, TState>.KeySelector GetKey;

		private PathFinder<TKey, TState>.SuccessorFunction GetNeighbours;

		private PathFinder<TKey, TState>.CostFunction CostEvaluator;

		private PathFinder<TKey, TState>.GoalTest Goal;

		private bool ReachedGoal;

		private PathFinder<TKey, TState>.Node ReachedGoalEntry;

		public PathFinder(PathFinder<TKey, TState>.KeySelector keySelector, PathFinder<TKey, TState>.SuccessorFunction successorFunction, PathFinder<TKey, TState>.CostFunction costFunction, PathFinder<TKey, TState>.GoalTest goalTest, IEqualityComparer<TKey> keyComparer)
		{
			this.Set = new Dictionary<TKey, PathFinder<TKey, TState>.Node>(keyComparer);
			this.GetKey = keySelector;
			this.GetNeighbours = successorFunction;
			this.CostEvaluator = costFunction;
			this.Goal = goalTest;
			this.ReachedGoal = false;
		}

		public List<TState> Path()
		{
			return this.Route;
		}

		public Dictionary<PathFinder<TKey, TState>.Node, TKey> NodeKeys()
		{
			return this.Map;
		}

		public bool GoalReached()
		{
			return this.ReachedGoal;
		}

		public bool SearchFrom(TState EntryPoint, int Depths, float StartingCosts)
		{
			this.ReachedGoal = false;
			this.ReachedGoalEntry = null;
			// Resetting here lets one instance run several searches without leftovers from an
			// earlier one.
			this.Heap = new PriorityQueue<PathFinder<TKey, TState>.Node, TKey>(new PathFinder<TKey, TState>.NodeCostComparer());
			this.Map.Clear();
			this.Set.Clear();
			Range costs = default(Range);
			costs.SetCosts(StartingCosts);
			PathFinder<TKey, TState>.Node entry = new PathFinder<TKey, TState>.Node(EntryPoint, costs);
			TKey key = this.GetKey(EntryPoint);
			this.Heap.Insert(entry, key);
			this.Map.Add(entry, key);
			this.Set.Add(key, entry);
			return this.ExpandFrontier(Depths);
		}

		public bool ExpandFrontier(int Depths)
		{
			this.Route = null;
			// Depths caps how many nodes are taken from the heap in this call; once it runs out,
			// false is returned even though the search may still go on.
			while (Depths-- > 0)
			{
				IEnumerator<KeyValuePair<PathFinder<TKey, TState>.Node, TKey>> enumerator = this.Heap.GetEnumerator();
				if (!enumerator.MoveNext())
				{
					return false;
				}
				PathFinder<TKey, TState>.Node value = enumerator.Current.Key;
				// Recorded before the goal test, so it holds the most recently taken node even
				// when no goal is found.
				this.ReachedGoalEntry = value;
				if (!this.Heap.Remove(enumerator.Current.Key))
				{
					return false;
				}
				// The goal is tested when a node is taken, not when it is generated, so a goal
				// state may wait in the heap behind cheaper nodes.
				if (this.Goal(value.State()))
				{
					this.ReachedGoal = true;
					this.ReachedGoalEntry = value;
					return this.ReachedGoal;
				}
				IEnumerable<TState> enumerable = this.GetNeighbours(value.State());
				value.Expanded(true);
				foreach (TState current in enumerable)
				{
					TKey key = this.GetKey(current);
					Range costs = this.CostEvaluator(value.Cost(), value.State(), current);
					PathFinder<TKey, TState>.Node known;
					// A known key blocks the successor unless the new total is strictly lower:
					// with a known total of 5, a new total of 5 or 7 is skipped and 4 is accepted.
					if (this.Set.TryGetValue(key, out known) && known.Cost().Total <= costs.Total)
						continue;
					PathFinder<TKey, TState>.Node entry = new PathFinder<TKey, TState>.Node(current, value, costs);
					// Map receives every accepted successor, including those never put on the
					// heap.
					this.Map.Add(entry, key);
					// Only nodes whose cost reports Enabled as false replace the Set entry and
					// join the heap; a replaced node stays in the heap.
					if (!costs.Enabled)
					{
						this.Set[key] = entry;
						this.Heap.Insert(entry, key);
					}
				}
				enumerator.Dispose();
			}
			return false;
		}

		private void GetPath(PathFinder<TKey, TState>.Node End)
		{
			this.Route = new List<TState>();
			// Inserting at the front reverses the parent walk, so goal C with parent B and
			// grandparent A gives [A, B, C].
			while (End != null)
			{
				this.Route.Insert(0, End.State());
				End = End.Parent();
			}
		}

		/// <summary>
		/// Returns null unless the most recent ExpandFrontier call reached a goal; Path returns the
		/// same list once this has built it.
		/// </summary>
		public List<TState> GetPath()
		{
			if (!this.ReachedGoal)
			{
				return null;
			}
			// Replaces the goal entry with the first heap entry while its cost reports Enabled.
			while (this.ReachedGoalEntry.Cost().Enabled)
			{
				IEnumerator<KeyValuePair<PathFinder<TKey, TState>.Node, TKey>> enumerator = this.Heap.GetEnumerator();
				if (!enumerator.MoveNext())
				{
					return null;
				}
				this.ReachedGoalEntry = enumerator.Current.Key;
			}
			this.GetPath(this.ReachedGoalEntry);
			return this.Route;
		}

		public sealed class Node
		{
			private Range cost;

			private PathFinder<TKey, TState>.Node parent;

			private TState state;

			private bool expanded;

			public Node(TState state, PathFinder<TKey, TState>.Node parent, Range cost)
			{
				this.cost = cost;
				this.state = state;
				this.parent = parent;
			}

			public Node(TState state, Range cost)
			{
				this.state = state;
				this.cost = cost;
				this.parent = null;
			}

			public Range Cost()
			{
				return this.cost;
			}

			public void Cost(Range Value)
			{
				this.cost = Value;
			}

			public PathFinder<TKey, TState>.Node Parent()
			{
				return this.parent;
			}

			public void Parent(PathFinder<TKey, TState>.Node Value)
			{
				this.parent = Value;
			}

			public TState State()
			{
				return this.state;
			}

			public void State(TState Value)
			{
				this.state = Value;
			}

			public bool Expanded()
			{
				return this.expanded;
			}

			public void Expanded(bool Value)
			{
				this.expanded = Value;
			}
		}

		private sealed class NodeCostComparer : IComparer<PathFinder<TKey, TState>.Node>
		{
			/// <summary>
			/// Distinct nodes with equal totals compare as -1, so only a node compared with itself
			/// yields 0.
			/// </summary>
			public int Compare(PathFinder<TKey, TState>.Node x, PathFinder<TKey, TState>.Node y)
			{
				Range costs = x.Cost();
				if (costs.Total > y.Cost().Total)
				{
					return 1;
				}
				if (x.Equals(y))
				{
					return 0;
				}
				return -1;
			}
		}

		private sealed class NodeEqualityComparer : IEqualityComparer<PathFinder<TKey, TState>.Node>
		{
			public bool Equals(PathFinder<TKey, TState>.Node x, PathFinder<TKey, TState>.Node y)
			{
				return x.Equals(y);
			}

			public int GetHashCode(PathFinder<TKey, TState>.Node x)
			{
				return x.GetHashCode();
			}
		}
	}
}
