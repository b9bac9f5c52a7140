namespace Geometry
{
    using System;

    /// <summary>
    /// The pairs of a broad phase. Each pair is an element: MinX and MinY are its two keys, MinZ and MaxX the
    /// previous and next pair in the list of all pairs (numIndices is its head), MaxY and MaxZ its entries in
    /// the two keys' lists. Each key's list (head in lookup) is a chain of sets: First is the pair, Second the
    /// next entry, Third the previous one.
    /// </summary>
    public sealed partial class SlotAllocator<T>
    {
        public void SubscribeAllocated(Action<ushort, ushort> handler)
        {
            this.Allocated += handler;
        }

        public void SubscribeReleased(Action<ushort, ushort> handler)
        {
            this.Released += handler;
        }

        public void Add(ushort a, ushort b)
        {
            ushort index = this.elements.Take();
            this.elements.Data[index].MinX = a;
            this.elements.Data[index].MinY = b;
            this.elements.Data[index].Flags = 1;
            this.elements.Data[index].MinZ = emptyIndex;
            this.elements.Data[index].MaxX = this.numIndices;
            if (this.numIndices != emptyIndex)
                this.elements.Data[this.numIndices].MinZ = index;
            this.numIndices = index;
            this.elements.Data[index].MaxY = this.Link(a, index);
            this.elements.Data[index].MaxZ = this.Link(b, index);
            ++this.availableCount;

            if (this.Allocated != null)
                this.Allocated(a, b);
        }

        public bool Contains(ushort a, ushort b)
        {
            return this.Find(a, b) != emptyIndex;
        }

        /// <summary>
        /// The index of the pair of a and b (in either order), or 65535.
        /// </summary>
        public ushort Find(ushort a, ushort b)
        {
            for (ushort set = this.lookup[(int)a]; set != emptyIndex; set = this.sets.Data[set].Second)
            {
                ushort index = this.sets.Data[set].First;
                PackedBounds entry = this.elements.Data[index];
                if ((entry.MinX == a && entry.MinY == b) || (entry.MinX == b && entry.MinY == a))
                    return index;
            }
            return emptyIndex;
        }

        /// <summary>
        /// The index of one of the key's pairs, or 65535.
        /// </summary>
        public ushort FirstPair(ushort key)
        {
            ushort set = this.lookup[(int)key];
            return set == emptyIndex ? emptyIndex : this.sets.Data[set].First;
        }

        public void RemoveIndex(ushort index)
        {
            PackedBounds entry = this.elements.Data[index];
            if (entry.MinZ != emptyIndex)
                this.elements.Data[entry.MinZ].MaxX = entry.MaxX;
            else
                this.numIndices = entry.MaxX;
            if (entry.MaxX != emptyIndex)
                this.elements.Data[entry.MaxX].MinZ = entry.MinZ;
            this.Unlink(entry.MinX, entry.MaxY);
            this.Unlink(entry.MinY, entry.MaxZ);
            this.elements.Data[index] = default(PackedBounds);
            this.elements.Release(index);
            --this.availableCount;

            if (this.Released != null)
                this.Released(entry.MinX, entry.MinY);
        }

        /// <summary>
        /// Calls the action with the keys of every pair; the action may remove the pair it is given.
        /// </summary>
        public void ForEach(Action<ushort, ushort> action)
        {
            ushort index = this.numIndices;
            while (index != emptyIndex)
            {
                PackedBounds entry = this.elements.Data[index];
                index = entry.MaxX;
                action(entry.MinX, entry.MinY);
            }
        }

        private ushort Link(ushort key, ushort index)
        {
            ushort set = this.sets.Take();
            ushort head = this.lookup[(int)key];
            this.sets.Data[set].First = index;
            this.sets.Data[set].Second = head;
            this.sets.Data[set].Third = emptyIndex;
            if (head != emptyIndex)
                this.sets.Data[head].Third = set;
            this.lookup[(int)key] = set;
            return set;
        }

        private void Unlink(ushort key, ushort set)
        {
            IndexTriple node = this.sets.Data[set];
            if (node.Third != emptyIndex)
                this.sets.Data[node.Third].Second = node.Second;
            else
                this.lookup[(int)key] = node.Second;
            if (node.Second != emptyIndex)
                this.sets.Data[node.Second].Third = node.Third;
            this.sets.Data[set].Reset();
            this.sets.Release(set);
        }
    }
}
