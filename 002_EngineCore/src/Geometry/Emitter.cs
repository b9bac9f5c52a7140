/*
 * Abstract base for emitters: subclasses supply the activity, intersection, element and producer
 * methods, while this class exposes two Tick endpoints and keeps three multicast callback lists.
 * Each list is changed without locks by a compare-exchange retry loop. Each Raise method reads its
 * field once into a local, so it calls a consistent snapshot even while other threads add or
 * remove handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public abstract class Emitter
    {
        protected Tick Input;
        protected Tick Output;
        /// <summary>
        /// Each field holds a combined multicast delegate, or null when no handler is attached.
        /// </summary>
        private ConsumerAction stateChanged;
        private ProducerAction itemAdded;
        private ProducerAction itemRemoved;

        public abstract bool IsActive();
        public abstract bool Intersects(ref Microsoft.Xna.Framework.BoundingSphere p0);
        public abstract void Add(SpatialElement p0, float p1);
        public abstract void Remove(SpatialElement p0);
        public abstract bool TryAccept(IProducer p0);
        public abstract void Add(IProducer p0);
        public abstract void Remove(IProducer p0);

        public abstract IEnumerable<ushort> Indices();

        /// <summary>
        /// Both return the protected ticks as they stand; this class never assigns them.
        /// </summary>
        public Tick InputEndpoint() { return this.Input; }
        public Tick OutputEndpoint() { return this.Output; }

        public void AddStateChanged(ConsumerAction cb)
        {
            ConsumerAction current = stateChanged;
            ConsumerAction expected;
            do
            {
                // If another thread swapped the field after it was read, CompareExchange returns
                // that newer value instead of expected, so the loop combines again from it; with
                // no handlers yet, Combine(null, cb) yields cb alone.
                expected = current;
                ConsumerAction combined = (ConsumerAction)Delegate.Combine(expected, cb);
                current = Interlocked.CompareExchange(ref stateChanged, combined, expected);
            }
            while (!ReferenceEquals(current, expected));
        }
        public void RemoveStateChanged(ConsumerAction cb)
        {
            ConsumerAction current = stateChanged;
            ConsumerAction expected;
            do
            {
                expected = current;
                // Delegate.Remove drops the last matching entry and returns null once the list is
                // empty; a handler that is not present leaves the list unchanged and the exchange
                // still succeeds.
                ConsumerAction remaining = (ConsumerAction)Delegate.Remove(expected, cb);
                current = Interlocked.CompareExchange(ref stateChanged, remaining, expected);
            }
            while (!ReferenceEquals(current, expected));
        }
        /// <summary>
        /// Copying to a local first means a concurrent removal cannot null the field between the
        /// check and the call.
        /// </summary>
        public void RaiseStateChanged() { var handlers = stateChanged; if (handlers != null) handlers(this); }

        public void AddItemAdded(ProducerAction cb)
        {
            ProducerAction current = itemAdded;
            ProducerAction expected;
            do
            {
                expected = current;
                ProducerAction combined = (ProducerAction)Delegate.Combine(expected, cb);
                current = Interlocked.CompareExchange(ref itemAdded, combined, expected);
            }
            while (!ReferenceEquals(current, expected));
        }
        public void RemoveItemAdded(ProducerAction cb)
        {
            ProducerAction current = itemAdded;
            ProducerAction expected;
            do
            {
                expected = current;
                ProducerAction remaining = (ProducerAction)Delegate.Remove(expected, cb);
                current = Interlocked.CompareExchange(ref itemAdded, remaining, expected);
            }
            while (!ReferenceEquals(current, expected));
        }
        /// <summary>
        /// Unlike RaiseStateChanged, the item callbacks can be raised only from subclasses, and
        /// they receive the producer rather than the emitter.
        /// </summary>
        protected void RaiseItemAdded(IProducer cb) { var handlers = itemAdded; if (handlers != null) handlers(cb); }
        public void AddItemRemoved(ProducerAction cb)
        {
            ProducerAction current = itemRemoved;
            ProducerAction expected;
            do
            {
                expected = current;
                ProducerAction combined = (ProducerAction)Delegate.Combine(expected, cb);
                current = Interlocked.CompareExchange(ref itemRemoved, combined, expected);
            }
            while (!ReferenceEquals(current, expected));
        }
        public void RemoveItemRemoved(ProducerAction cb)
        {
            ProducerAction current = itemRemoved;
            ProducerAction expected;
            do
            {
                expected = current;
                ProducerAction remaining = (ProducerAction)Delegate.Remove(expected, cb);
                current = Interlocked.CompareExchange(ref itemRemoved, remaining, expected);
            }
            while (!ReferenceEquals(current, expected));
        }
        protected void RaiseItemRemoved(IProducer cb) { var handlers = itemRemoved; if (handlers != null) handlers(cb); }
    }
}
