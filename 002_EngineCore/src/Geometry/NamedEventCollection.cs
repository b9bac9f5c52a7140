/*
 * Maps each TId to at most one EventSubscription and fires that subscription on Dispatch.
 * Subscribe rejects a second subscription whose Id is already present. Unsubscribe needs the very
 * object that was registered. Dispatch does nothing for an Id with no subscription.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public sealed class NamedEventCollection<TId>
    {
        Dictionary<TId, EventSubscription<TId>> subscriptions = new Dictionary<TId, EventSubscription<TId>>();

        public void Subscribe(EventSubscription<TId> a)
        {
            // Checked before the indexer assignment below, which would otherwise silently replace
            // the existing entry.
            if (this.subscriptions.ContainsKey(a.Id()))
            {
                throw new ArgumentException("The specified event ID is already in use. Configure a named event with multiple handlers if support for multiple responses to an event is required.");
            }
            this.subscriptions[a.Id()] = a;
        }

        public void Unsubscribe(EventSubscription<TId> a)
        {
            EventSubscription<TId> existing;
            if (!this.subscriptions.TryGetValue(a.Id(), out existing))
            {
                throw new ArgumentException("The specified event id was not found within this collection.");
            }
            // Compared by reference, so a different subscription that only shares the Id cannot
            // remove the registered one.
            if (!object.ReferenceEquals(existing, a))
            {
                throw new ArgumentException("The specified event does not match the event with the same Id found in this collection.");
            }
            this.subscriptions.Remove(a.Id());
        }

        public void Dispatch(TId a, object b, EventArgs e)
        {
            EventSubscription<TId> subscription;
            if (this.subscriptions.TryGetValue(a, out subscription))
            {
                subscription.Raise(b, e);
            }
        }
    }
}
