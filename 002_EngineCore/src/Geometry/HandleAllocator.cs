/*
 * Hands out small integer handles from a fixed-size pool and keeps the live ones packed at the
 * front of a dense array. FreeHandles is a stack whose free part runs from FreeTop to its end:
 * Allocate pops by incrementing FreeTop, and Release pushes by decrementing it. DenseIndexOf maps
 * each handle to its slot in ActiveHandles, so Release can fill the gap with the last live handle.
 * The generic tables add an items array indexed by handle.
 */
using System;
using System.Linq;

namespace Geometry
{
    //none generic
    public class HandleAllocator
    {
        /// <summary>
        /// Marks an unused slot and is returned when the pool is full; it is never a real handle,
        /// because handles stop one below the capacity.
        /// </summary>
        public const ushort NoHandle = ushort.MaxValue;

        protected ushort FreeTop;
        protected ushort ActiveCount;
        protected ushort[] FreeHandles;
        public ushort[] ActiveHandles;
        protected ushort[] DenseIndexOf;

        public HandleAllocator(ushort maximum_Number)
        {
            FreeHandles = new ushort[maximum_Number];
            ActiveHandles = new ushort[maximum_Number];
            DenseIndexOf = new ushort[maximum_Number];

            FreeTop = maximum_Number;

            // Counting down fills FreeHandles[i] = i and leaves FreeTop at 0, so the whole stack
            // is free; with capacity 3, the first Allocate calls return 0, 1 and 2.
            while (FreeTop > 0)
            {
                FreeTop--;
                FreeHandles[FreeTop] = FreeTop;
                ActiveHandles[FreeTop] = NoHandle;
                DenseIndexOf[FreeTop] = NoHandle;
            }
        }

        public ushort Count
        {
            get { return ActiveCount; }
        }

        public ushort Allocate()
        {
            // Full once FreeTop reaches the end of the stack; a capacity of 0 is full from the
            // start.
            if (FreeTop == FreeHandles.Length) return NoHandle;
            ushort handle = FreeHandles[FreeTop++];

            //access -> given, access_to
            DenseIndexOf[handle] = ActiveCount;

            //access_to -> access, given 
            ActiveHandles[ActiveCount] = handle;

            //g -> g + 1
            ActiveCount++;

            return handle;
        }

        /// <summary>
        /// The handle must currently be allocated; it goes back on top of the stack, so the next
        /// Allocate returns it first.
        /// </summary>
        public void Release(ushort index)
        {
            //g -> g - 1
            FreeTop--;
            FreeHandles[FreeTop] = index;
            ActiveCount--;

            // With no live handles left, only slot 0 held the released handle, so there is nothing
            // to move.
            if (ActiveCount == 0)
            {
                ActiveHandles[0] = ushort.MaxValue;
                DenseIndexOf[index] = ushort.MaxValue;
                return;
            }

            //access = current
            ushort current = DenseIndexOf[index];
            // Swap-remove with ActiveCount already decremented: with live handles [0,1,2],
            // Release(0) moves handle 2 into slot 0, which leaves [2,1], and sets DenseIndexOf[2]
            // to 0.
            DenseIndexOf[index] = ushort.MaxValue;

            //last = given[g]
            ushort last = ActiveHandles[ActiveCount];

            //access[last] = access[current]
            DenseIndexOf[last] = current;


            //given[access] = given[g];
            ActiveHandles[current] = last;
            ActiveHandles[ActiveCount] = ushort.MaxValue;
        }
    }
    //generic
    public class HandleTable<T> : HandleAllocator
    {
        public T[] items;

        /// <summary>
        /// Items are indexed by handle, not by dense slot.
        /// </summary>
        protected HandleTable(ushort maximum_Number) : base(maximum_Number)
        {
            items = new T[maximum_Number];
        }

        public ushort Add(T item)
        {
            ushort handle = Allocate();
            // When the pool is full, nothing is stored and NoHandle goes back to the caller.
            if (handle == NoHandle) return handle;

            items[handle] = item;
            return handle;
        }

        public T Get(ushort index)
        {
            return items[index];
        }
    }
    //generic class
    public sealed class ReferenceHandleTable<T> : HandleTable<T>
        where T : class
    {
        public ReferenceHandleTable(ushort maximum_Number) : base(maximum_Number) { }

        /// <summary>
        /// This hides the base Release rather than overriding it, so the slot is set to null only
        /// when the call goes through this type.
        /// </summary>
        public void Release(ushort index)
        {
            base.Release(index);

            items[index] = null;
        }
    }

    //generic struct
    public sealed class ValueHandleTable<T> : HandleTable<T>
        where T : struct
    {
        public ValueHandleTable(ushort maximum_Number) : base(maximum_Number) { }

        /// <summary>
        /// Passing by ref avoids a copy at the call, but the slot still stores its own copy of the
        /// struct.
        /// </summary>
        public ushort Add(ref T item)
        {
            ushort handle = Allocate();
            if (handle == NoHandle) return handle;
            items[handle] = item;
            return handle;
        }
    }

    //generic IShortIndexed
    public sealed class ManagedHandleTable<T> : HandleTable<T>
        where T : IShortIndexed
    {
        public ManagedHandleTable(ushort maximum_Number) : base(maximum_Number) { }

        public ushort Attach(T item)
        {
            ushort handle = Allocate();
            if (handle == NoHandle) return handle;

            items[handle] = item;
            item.SetIndex(handle);

            return handle;
        }

        /// <summary>
        /// Uses the index that the item carries, so the item must be attached to this table.
        /// </summary>
        public void Detach(T item)
        {
            ushort index = item.Index;

            items[index] = default(T);
            Release(index);

            item.SetIndex(ushort.MaxValue);
        }

        internal void Detach(ushort index)
        {
            // The item's index is reset before the slot is cleared, because the item can no longer
            // be reached through the table afterwards.
            items[index].SetIndex(ushort.MaxValue);
            items[index] = default(T);
            Release(index);
        }
    }
}
