/*
 * A fixed-capacity pool of 16-bit ids, kept as a stack of free ids. ObjectPool stores one item per
 * id, and ClearingPool adds a release that nulls the slot. Session holds one Hooks at a time: it
 * runs the enter callback of the first Hooks when built, and on Replace it runs the exit callback
 * of the outgoing Hooks before the enter callback of the new one. Session never calls the leave
 * callback.
 */
using System;

namespace Geometry
{
    internal sealed class Session<T>
    {
        private Hooks<T> hooks;

        public Session(Hooks<T> initial)
        {
            hooks = initial;

            hooks.Enter()();
        }

        public Hooks<T> Hooks()
        {
            return hooks;
        }
        
        public void Replace(Hooks<T> next)
        {
            // Exit runs before the swap and enter runs after it, so the two Hooks are never active
            // together.
            hooks.Exit()();
            hooks = next;
            hooks.Enter()();
        }
    }

    internal sealed class Hooks<T>
    {
        //Data
        private T item;

        //Interface
        private Callback enter;
        private Callback leave;
        private Callback exit;

        public Hooks(T item, Callback enter, Callback leave, Callback exit)
        {
            this.item = item;

            this.enter = enter;
            this.leave = leave;
            this.exit = exit;
        }

        public T Item()
        { return item; }

        public Callback Enter()
        { return enter; }

        public Callback Leave()
        { return leave; }

        public Callback Exit()
        { return exit; }
    }


    //Free store
    public class IdPool
    {
        /// <summary>
        /// Largest UInt16 value; ids run from 0 to capacity-1, at most 65534, so this never matches
        /// a real id.
        /// </summary>
        public const UInt16 NoId = 65535;

        /// <summary>
        /// Counts the ids handed out; entries at index freeCount and above are still available, and
        /// construction leaves it at 0.
        /// </summary>
        protected UInt16 freeCount;
        
        protected UInt16[] freeIds; //Index, Remember this is free position

        public IdPool(UInt16 capacity)
        {
            freeIds = new UInt16[capacity];
            freeCount = capacity;

            // Counts down while filling, so capacity 3 gives [0,1,2] and ends with freeCount 0.
            while (freeCount > 0)
            {
                freeCount--;
                freeIds[freeCount] = freeCount;
            }
        }

        public UInt16 Take()
        {
            // Hands out the id at the counter and then advances it; with capacity 3, two Takes
            // return 0 and then 1. Taking from a full pool indexes past the array and throws
            // IndexOutOfRangeException.
            return freeIds[freeCount++];
        }

        public void Release(UInt16 id)
        {
            // Steps back and writes the id there, so the last released id is the next one taken:
            // after Take 0, Take 1, Release(0), the next Take returns 0.
            freeCount--;

            freeIds[freeCount] = id;
        }


        public UInt16 FreeCount()
        { return freeCount; }

        public UInt16 Capacity()
        { return (UInt16)freeIds.Length; }
    }

    [CLSCompliant(false)]
    public class ObjectPool<T> : IdPool
    {
        public T[] items; //Buffer

        public ObjectPool(UInt16 capacity) : base(capacity)
        {
            items = new T[capacity];
        }

        public UInt16 Add(T item)
        {
            UInt16 id = Take();
            items[id] = item;
            return id;
        }

        [CLSCompliant(false)]
        public T Get(UInt16 id)
        {
            // Returns whatever the slot holds, without checking that the id is currently taken.
            return items[id];
        }
    }

    public sealed class ClearingPool<T> : ObjectPool<T> where T : class
    {
        public ClearingPool(UInt16 capacity) : base(capacity)
        {
        }

        /// <summary>
        /// Hides rather than overrides the base Release, so calls through an IdPool or ObjectPool
        /// reference skip the nulling.
        /// </summary>
        public new void Release(UInt16 id)
        {
            freeCount--;
            freeIds[freeCount] = id;
            items[id] = null;
        }

        /// <summary>
        /// Returns the id without nulling the slot, so the old item stays referenced until Add
        /// overwrites it.
        /// </summary>
        public void Free(UInt16 id) //Fast release
        {
            freeCount--;
            freeIds[freeCount] = id;
        }
    }
}
