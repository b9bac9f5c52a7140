/*
 * Defers arbitrary callbacks to a DeferredActionQueue: the first Enqueue into an empty list
 * registers Drain, and Drain snapshots and clears the list, unregisters itself, then runs each
 * callback in enqueue order while still holding the list lock. Dispose expects the list to be
 * empty.
 */
using System;
using System.Collections.Generic;
using Geometry;

namespace App.Input
{
    public sealed class ActionQueue : IDisposable
    {
        DeferredActionQueue queue;

        /// <summary>
        /// Cached on first Drain so later drains reuse one delegate instead of allocating a new
        /// one.
        /// </summary>
        private static Action<Action> invokeAction;
        List<Action> actions = new List<Action>();

        public ActionQueue(DeferredActionQueue e)
        {
            Guard.NotNull(e);
            queue = e;
        }

        public void Dispose()
        {
            Guard.NotNull(actions);
            lock (actions)
            {
                Guard.Assert(actions.Count == 0);
                actions = null;
            }
            queue.RemoveHandler(Drain);
            queue = null;
        }

        public void Enqueue(Action e)
        {
            lock (actions)
            {
                actions.Add( e );
                // Only the transition from empty to one item registers Drain, so the handler is
                // added once per batch.
                if (actions.Count == 1)
                {
                    queue.AddHandler(Drain);
                }
            }
        }

        private void Drain()
        {
            lock (actions)
            {

                Guard.Assert(actions.Count > 0);

                Action[] pending = actions.ToArray();

                actions.Clear();

                // Unregistering before invoking lets a callback that enqueues again register Drain
                // afresh for the next round.
                queue.RemoveHandler(Drain);

                Array.ForEach(pending, (invokeAction ?? (invokeAction = Invoke)));
            }
        }

        private static void Invoke(Action e)
        {
            e.Invoke();
        }
    }
}
