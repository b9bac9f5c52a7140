/*
 * Binds a TId to a ChangedHandler delegate so that NamedEventCollection can find it by Id and fire
 * it through Raise. The private add and remove paths change the delegate field with lock-free
 * compare-and-swap loops, so concurrent changes do not overwrite each other.
 */
using System;

namespace Geometry
{
    public sealed class EventSubscription<TId>
    {
        readonly TId id;

        private ChangedHandler handler;

        public EventSubscription(TId a, ChangedHandler b)
        {
            this.id = a;
            this.handler = b;
        }

        public TId Id()
        {
            return this.id;
        }

        private void AddHandler(ChangedHandler a)
        {
            ChangedHandler current = this.handler;
            ChangedHandler expected;
            // CompareExchange returns the value it found, which equals expected only when the swap
            // happened, so the loop retries until no other thread replaced the handler between the
            // read and the write.
            do
            {
                expected = current;
                ChangedHandler combined = (expected + a);
                current = System.Threading.Interlocked.CompareExchange<ChangedHandler>(ref this.handler, combined, expected);
            }
            while (!object.ReferenceEquals(current, expected));
        }

        private void RemoveHandler(ChangedHandler b)
        {
            ChangedHandler current = this.handler;
            for (; ; )
            {
                ChangedHandler expected = current;
                // Delegate subtraction removes the last occurrence of b from the invocation list,
                // and removing the only handler leaves null.
                ChangedHandler remaining = (expected - b);
                current = System.Threading.Interlocked.CompareExchange<ChangedHandler>(ref this.handler, remaining, expected);
                if (object.ReferenceEquals(current, expected))
                {
                    break;
                }
            }
        }

        public void Raise(object a, EventArgs b)
        {
            // A handler must be present: if the field is null, this call throws
            // NullReferenceException.
            this.handler(a, b);
        }
    }
}
