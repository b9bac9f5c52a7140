using System.Collections;
using System.Collections.Generic;

namespace Geometry
{
	/// <summary>
	/// Key-value pairs kept in ascending key order; equal keys keep the order they came in.
	/// </summary>
	public sealed class PriorityQueue<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		private readonly List<KeyValuePair<TKey, TValue>> Items = new List<KeyValuePair<TKey, TValue>>();

		private readonly IComparer<TKey> Comparer;

		public PriorityQueue() : this(Comparer<TKey>.Default)
		{
		}

		public PriorityQueue(IComparer<TKey> comparer)
		{
			this.Comparer = comparer;
		}

		public void Insert(TKey key, TValue value)
		{
			int low = 0;
			int high = this.Items.Count;
			while (low < high)
			{
				int middle = (low + high) / 2;
				if (this.Comparer.Compare(this.Items[middle].Key, key) > 0)
				{
					high = middle;
				}
				else
				{
					low = middle + 1;
				}
			}
			this.Items.Insert(low, new KeyValuePair<TKey, TValue>(key, value));
		}

		public void Add(TKey key, TValue value)
		{
			this.Insert(key, value);
		}

		/// <summary>
		/// Removes the first entry whose key compares equal to the key.
		/// </summary>
		public bool Remove(TKey key)
		{
			for (int i = 0; i < this.Items.Count; i++)
			{
				if (this.Comparer.Compare(this.Items[i].Key, key) == 0)
				{
					this.Items.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The values in key order.
		/// </summary>
		public IList<TValue> GetValues()
		{
			List<TValue> values = new List<TValue>(this.Items.Count);
			for (int i = 0; i < this.Items.Count; i++)
			{
				values.Add(this.Items[i].Value);
			}
			return values;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}
	}
}
