/*
 * Fans one dispatch out to a list of NamedEventCollection instances in the order they were added.
 * A collection added twice is dispatched twice. Remove drops one occurrence and throws if none is
 * found.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public class NamedEventContainer<TId>
    {
        List<NamedEventCollection<TId>> collections = new List<NamedEventCollection<TId>>();

        public void DispatchAll(TId a, object b, EventArgs e)
        {
            for (int i = 0; i < this.collections.Count; i++)
            {
                this.collections[i].Dispatch(a, b, e);
            }
        }

        public void Add(NamedEventCollection<TId> a)
        {
            this.collections.Add(a);
        }

        public void Remove(NamedEventCollection<TId> a)
        {
            if (!this.collections.Remove(a))
            {
                throw new ArgumentException("The specified NamedEventCollection does not exist in this container.");
            }
        }
    }
}
