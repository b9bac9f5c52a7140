using System;

namespace Geometry
{
    //Object pool whose buffer is worked on in place (by ref or through pointers)
    public sealed class EndpointPool<T> : ObjectPool<T>
    {
        public EndpointPool(UInt16 capacity) : base(capacity)
        {
        }

        public T[] Items
        {
            get { return items; }
        }

        public T[] Data
        {
            get { return items; }
        }

        public UInt16 Allocate()
        {
            return Take();
        }
    }
}
