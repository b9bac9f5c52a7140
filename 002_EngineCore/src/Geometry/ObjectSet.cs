/*
 * Keeps a set of distinct items as the keys of a Dictionary whose values are always true and never
 * read. Membership and equality therefore follow the default equality comparer of T, and
 * enumeration follows the dictionary's key order. Instance methods change this set in place. The
 * static Union, Difference, Intersect and SymmetricDifference build new sets and leave their
 * inputs unchanged. IntersectWith and SymmetricExceptWith reuse these static methods by swapping
 * in the new dictionary. The subset tests compare counts before probing each item of the set being
 * tested.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Geometry
{
    public sealed class ObjectSet<T> : IEnumerable<T>, IEquatable<ObjectSet<T>>
    {
        Dictionary<T, bool> set;

        public ObjectSet()
        {
            set = new Dictionary<T, bool>();
        }

        public ObjectSet(ObjectSet<T> other)
        {
            // Copies the entries, so later changes to either set do not affect the other.
            set = new Dictionary<T, bool>(other.set);
        }

        public ObjectSet(IEnumerable<T> items)
        {
            set = new Dictionary<T, bool>();
            T item;
            foreach (T e in items)
            {
                item = e;
                // Indexer assignment is used instead of Add so that duplicates collapse: the items
                // 1, 1, 2 give a set of two. A null item throws ArgumentNullException, as it would
                // for any dictionary key.
                set[item] = true;
            }
        }

        public int Count
        {
            get { return set.Count; }
        }

        public void Clear()
        {
            set.Clear();
        }

        public bool Contains(T item)
        {
            return set.ContainsKey(item);
        }

        public void Add(T item)
        {
            // Adding an item that is already present leaves the set unchanged.
            set[item] = true;
        }

        public void AddRange(IEnumerable<T> items)
        {
            T item;
            using (IEnumerator<T> e = items.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    item = e.Current;
                    set[item] = true;
                }
            }
        }

        public static ObjectSet<T> Union(ObjectSet<T> first, ObjectSet<T> second)
        {
            ObjectSet<T> result = new ObjectSet<T>(first);
            result.AddRange(second);
            return result;
        }

        public bool Remove(T item)
        {
            // Returns false when the item was absent.
            return set.Remove(item);
        }
        
        public void RemoveRange(IEnumerable<T> items)
        {
            T item;
            using (IEnumerator<T> e = items.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    item = e.Current;
                    // Items that are not in the set are ignored.
                    if (set.ContainsKey(item))
                    {
                        set.Remove(item);
                    }
                }
            }
        }

        public T[] ToArray()
        {
            var keys = set.Keys;
            // Returns a snapshot of the items that later changes to the set do not affect.
            var array = keys.ToArray<T>();
            return array;
        }

        public void Extend(IEnumerable<T> items)
        {
            AddRange(items);
        }

        public IEnumerator<T> EnumerateItems()
        {
            // Enumerates the live keys, so changing the set while enumerating makes the next
            // MoveNext throw InvalidOperationException.
            return set.Keys.GetEnumerator();
        }

        public static ObjectSet<T> Difference(ObjectSet<T> first, ObjectSet<T> second)
        {
            ObjectSet<T> sub = new ObjectSet<T>();
            using (IEnumerator<T> en = first.EnumerateItems())
            {
                while (en.MoveNext())
                {
                    T e1 = en.Current;
                    // Keeps the items of first that second lacks: {1,2,3} minus {2,4} gives {1,3}.
                    if (!second.Contains(e1))
                    {
                        sub.Add(e1);
                    }
                }
            }
            return sub;
        }

        public void IntersectWith(ObjectSet<T> other)
        {
            ObjectSet<T> inter = Intersect(this, other);
            // Replaces the whole dictionary, so any enumerator opened on this set before the call
            // keeps walking the old contents.
            set = inter.set;
        }

        public static ObjectSet<T> Intersect(ObjectSet<T> first, ObjectSet<T> second)
        {
            ObjectSet<T> inter = new ObjectSet<T>();
            ObjectSet<T> s1, s2;
            // Walks the smaller set and probes the larger, so the cost follows the smaller count.
            // For example, {1,2,3} against {2,3,4,5} checks three items and yields {2,3}.
            if (first.set.Count > second.set.Count)
            {
                s1 = second;
                s2 = first;
            }
            else
            {
                s1 = first;
                s2 = second;
            }
            using (IEnumerator<T> en = s1.EnumerateItems())
            {
                while (en.MoveNext())
                {
                    T e = en.Current;
                    if (!s2.Contains(e))
                    {
                        continue;
                    }
                    inter.Add(e);
                }
            }
            return inter;
        }

        public void SymmetricExceptWith(ObjectSet<T> other)
        {
            ObjectSet<T> symm = SymmetricDifference(this, other);
            set = symm.set;
        }

        public static ObjectSet<T> SymmetricDifference(ObjectSet<T> first, ObjectSet<T> second)
        {
            ObjectSet<T> symm = new ObjectSet<T>();
            using (IEnumerator<T> en1 = first.EnumerateItems())
            {
                while (en1.MoveNext())
                {
                    T e1 = en1.Current;
                    // Two passes keep the items found in only one set: {1,2,3} and {2,3,4} give
                    // {1,4}.
                    if (second.Contains(e1))
                    {
                        continue;
                    }
                    symm.Add(e1);
                }
            }
            using (IEnumerator<T> en2 = second.EnumerateItems())
            {
                while (en2.MoveNext())
                {
                    T e2 = en2.Current;
                    if (first.Contains(e2))
                    {
                        continue;
                    }
                    symm.Add(e2);
                }
            }
            return symm;
        }

        public static bool IsProperSubset(ObjectSet<T> first, ObjectSet<T> second)
        {
            // A proper subset needs strictly fewer items, so equal counts return false even for
            // identical sets. With fewer items and every item contained, first is strictly
            // smaller.
            if (first.Count >= second.Count)
            {
                return false;
            }
            using (IEnumerator<T> en = first.EnumerateItems())
            {
                while (en.MoveNext())
                {
                    if (!second.Contains(en.Current))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool IsSubset(ObjectSet<T> first, ObjectSet<T> second)
        {
            // A larger set cannot fit inside a smaller one, and an empty first returns true.
            if (first.Count > second.Count)
            {
                return false;
            }
            using (IEnumerator<T> en = first.EnumerateItems())
            {
                while (en.MoveNext())
                {
                    if (!second.Contains(en.Current))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool IsProperSuperset(ObjectSet<T> b1, ObjectSet<T> c1)
        {
            // b1 is a proper superset of c1 exactly when c1 is a proper subset of b1.
            return IsProperSubset(c1, b1);
        }

        public static bool IsSuperset(ObjectSet<T> b1, ObjectSet<T> c1)
        {
            return IsSubset(c1, b1);
        }

        public bool Equals(ObjectSet<T> other)
        {
            // Since no set holds duplicates, equal counts plus every item of other being found
            // here means both sets hold the same items.
            if (Count != other.Count)
            {
                return false;
            }
            using (IEnumerator<T> en = other.EnumerateItems())
            {
                while (en.MoveNext())
                {
                    if (!this.Contains(en.Current))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // Both GetEnumerator forms yield the keys, so foreach and LINQ see the items.
            return set.Keys.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return set.Keys.GetEnumerator();
        }
    }
}
