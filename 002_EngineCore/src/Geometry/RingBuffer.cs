/*
 * Keeps the most recent items in a fixed-capacity circular array, overwriting the oldest once
 * full. head is the next slot to write, and count stops growing at capacity.
 */
namespace Geometry
{
    using System;
    using System.Runtime.CompilerServices;

    public sealed class RingBuffer<T>
    {
        private T[] items;
        private int head;
        private int count;

        public RingBuffer(uint capacity)
        {
            this.items = new T[capacity];
        }

        [SpecialName]
        public int Count()
        {
            return this.count;
        }

        /// <summary>
        /// Offset 0 is the newest item. With capacity 4 and head 1, offset 0 reads slot 0, and
        /// offset 1 gives -1 % 4 = -1, corrected to slot 3.
        /// </summary>
        public T GetFromNewest(int offset)
        {
            int index = ((this.head - offset) - 1) % this.items.Length;
            if (index < 0)
            {
                index += this.items.Length;
            }
            return this.items[index];
        }

        public T GetFromOldest(int offset)
        {
            // Offset 0 is the oldest item; offsets are not checked against count.
            int index = ((this.head - this.count) + offset) % this.items.Length;
            if (index < 0)
            {
                index += this.items.Length;
            }
            return this.items[index];
        }

        public void Add(T item)
        {
            if (this.count < this.items.Length)
            {
                this.count++;
            }
            this.items[this.head] = item;
            this.head++;
            this.head %= this.items.Length;
        }

        /// <summary>
        /// Throws when length exceeds the stored count; a length equal to count is allowed.
        /// </summary>
        public void ValidateTrimLength(int length)
        {
            if (length > this.count)
            {
                throw new Exception("Invalid trim length " + length.ToString() + " > " + this.count.ToString());
            }
        }
    }
}
