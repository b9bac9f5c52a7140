/*
 * Collects actions in a locked set and runs them in batches on a thread-pool thread. The add that
 * makes the set non-empty queues one RunPending, which snapshots and clears the set under the lock
 * and then invokes the actions outside it. A guard and a dispatcher built on this object are
 * handed out and disposed with it.
 */
using System;
using Geometry;

namespace App.Input
{
	public sealed class DeferredActionQueue : IDisposable
	{
		bool _disposed;
		ActionQueue _guard;
		BatchDispatcher<Action> _dispatcher;
		ObjectSet<Action> _pending = new ObjectSet<Action>();

		public DeferredActionQueue()
		{
			this._guard = new ActionQueue(this);
			this._dispatcher = new BatchDispatcher<Action>(this, new Action<Action>(InvokeAction));
		}

		public void AddHandler(Action action)
		{
			lock (_pending)
			{
				_pending.Add(action);
				if (_pending.Count == 1)
					System.Threading.ThreadPool.QueueUserWorkItem(delegate { RunPending(); });
			}
		}

		public void RemoveHandler(Action action)
		{
			lock (_pending)
			{
				_pending.Remove(action);
			}
		}

		void RunPending()
		{
			Action[] actions;
			lock (_pending)
			{
				// Clearing together with the snapshot means an add made while the actions run
				// finds the set empty and queues a fresh drain.
				actions = _pending.ToArray();
				_pending.Clear();
			}
			if (actions == null || actions.Length == 0)
				return;
			for (int i = 0; i < actions.Length; i++)
			{
				actions[i]();
			}
		}

		public ActionQueue GetGuard()
		{
			return _guard;
		}

		public BatchDispatcher<Action> GetDispatcher()
		{
			return _dispatcher;
		}

		void InvokeAction(Action action)
		{
			action();
		}

		public void Dispose()
		{
			// Repeated calls return early; after disposal both getters return null.
			if (_disposed)
				return;
			_dispatcher.Dispose();
			_dispatcher = null;
			_guard.Dispose();
			_guard = null;
			_disposed = true;
		}
	}
}
