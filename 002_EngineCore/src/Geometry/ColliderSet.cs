using System;
using System.Collections.Generic;

namespace Geometry
{
    public class Pair<T>
    {
        public readonly T First;
        public readonly T Second;

        public Pair(T first, T second)
        {
            First = first;
            Second = second;
        }
    }

    //The linked pairs of a body
    public sealed class ColliderSet<T>
    {
        private readonly List<Pair<T>> pairs = new List<Pair<T>>();

        public void Add(Pair<T> pair)
        {
            pairs.Add(pair);
        }

        //Removes the pair of the two, in either order
        public void Remove(T first, T second)
        {
            EqualityComparer<T> equal = EqualityComparer<T>.Default;
            for (int i = 0; i < pairs.Count; i++)
            {
                Pair<T> pair = pairs[i];
                if ((equal.Equals(pair.First, first) && equal.Equals(pair.Second, second)) ||
                    (equal.Equals(pair.First, second) && equal.Equals(pair.Second, first)))
                {
                    pairs.RemoveAt(i);
                    return;
                }
            }
        }

        public IEnumerable<Pair<T>> Pairs()
        {
            return pairs;
        }
    }
}
