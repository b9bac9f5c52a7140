/*
 * Adds a public completion flag to an XmlDataSlot holding a reference-type value.
 */
using Geometry;

namespace App.Input
{
    public sealed class AsyncResult<TValue> : XmlDataSlot<TValue> where TValue : class
    {
        public bool IsCompleted;
    }
}
