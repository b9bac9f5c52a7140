using System;
using System.Collections.Generic;
using System.Linq;


namespace Geometry
{
	/// <summary>
	/// The action container.
	/// </summary>
	/// <typeparam name="TOwner">The owner type.</typeparam>
	/// <typeparam name="T1">The action id type.</typeparam>
	/// <typeparam name="T2">The action group id type.</typeparam>
	/// <typeparam name="T3">The type of the target passed to the actions.</typeparam>
	public class ActionScheduler<TOwner, T1, T2, T3>
	{
		public ActionScheduler(TOwner owner, SchedulerBucket<TOwner, T1, T2, T3> bucket, T3 target, object context)
		{
			Guard.NotNull(target);
			Guard.NotNull(bucket);
			this.owner = owner;
			this.bucket = bucket;
			this.target = target;
			this.context = context;
		}


		/// <summary>
		/// Gets the owner.
		/// </summary>
		/// <value>The owner.</value>
		public TOwner Owner
		{
			get
			{
				return owner;
			}
		}


		/// <summary>
		/// Gets the time of the next due action.
		/// </summary>
		/// <value>The time of the next due action.</value>
		public Tick CurrentTime
		{
			get
			{
				return nextTime;
			}
		}


		/// <summary>
		/// Gets the number of queued actions.
		/// </summary>
		/// <value>The number of actions.</value>
		public int PendingCount
		{
			get
			{
				return (pendingActions == null ? 0 : pendingActions.Count);
			}
		}


		/// <summary>
		/// Gets or sets the callback invoked each time the actions are processed.
		/// </summary>
		/// <value>The start callback.</value>
		public ScheduledAction<ActionScheduler<TOwner, T1, T2, T3>> StartHandler
		{
			get
			{
				return startHandler;
			}
			set
			{
				startHandler = value;
			}
		}


		/// <summary>
		/// Gets or sets the callback invoked when no actions are left.
		/// </summary>
		/// <value>The empty callback.</value>
		public ScheduledAction<ActionScheduler<TOwner, T1, T2, T3>> EmptyHandler
		{
			get
			{
				return emptyHandler;
			}
			set
			{
				emptyHandler = value;
			}
		}


		/// <summary>
		/// Gets or sets the callback invoked before each action is raised.
		/// </summary>
		/// <value>The run callback.</value>
		public ActionCallback<ActionScheduler<TOwner, T1, T2, T3>, NamedAction<T1, T2, T3>, T3> RunHandler
		{
			get
			{
				return runHandler;
			}
			set
			{
				runHandler = value;
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether this action container is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				if (value)
				{
					if (isEnabled) return;

					isEnabled = true;
					Activate();
					return;
				}

				if (!isEnabled) return;

				isEnabled = false;
				Deactivate();
			}
		}

		private void Activate()
		{
			if (isActive) return;
			if (pendingActions.Count == 0) return;

			isActive = true;
			bucket.Add(this);
		}

		private void Deactivate()
		{
			if (!isActive) return;

			isActive = false;
			bucket.Remove(owner);
		}


		/// <summary>
		/// Disables this container and clears all actions.
		/// </summary>
		public void Reset()
		{
			IsEnabled = false;
			pendingActions.Clear();
		}


		public void Schedule(NamedAction<T1, T2, T3> action, Tick time, TickInterval interval)
		{
			// Set this as the start time if the container is empty or this action is scheduled to occur before the current start time.
			if (pendingActions.Count == 0 || Tick.Less(time, nextTime)) nextTime = time;

			// Check that this action isn't scheduled to occur before another action
			// that is already scheduled (which would mean the action queue was out of order).
			if (pendingActions.Count > 0 && Tick.Less(time, lastTime))
				if (Tick.NotEqual(time, Tick.Zero)) throw new Exception("Action scheduled to occur before the last scheduled action.");

			lastTime = time;
			pendingActions.Enqueue(new PendingAction(action, time, interval));
			pendingActions = new Queue<PendingAction>(pendingActions.OrderBy(pending => pending.Time));

			if (isEnabled) Activate();
		}



		/// <summary>
		/// Clears all queued actions.
		/// </summary>
		public void ClearPending()
		{
			pendingActions.Clear();
		}


		public bool ProcessUntil(Tick time)
		{
			if (!IsEnabled)
			{
				Deactivate();
				return false;
			}

			if (startHandler != null) startHandler(this);

			if (pendingActions.Count == 0)
			{
				Deactivate();
				return false;
			}

			// Is the next action in the future?
			if (Tick.Less(time, nextTime)) return true;

			var next = pendingActions.Peek();
			while (next != null && Tick.LessOrEqual(next.Time, time))
			{
				var current = pendingActions.Dequeue();

				if (runHandler != null) runHandler(this, current.Time, current.Action, target, context);
				current.Action.Raise(target, context);

				if (TickInterval.ToDouble(current.Interval) > 0)
				{
					if (Tick.IsEqual(current.Time, Tick.Zero)) current.Time = time;

					current.Time = Tick.Add(current.Time, current.Interval);
					pendingActions.Enqueue(current);
					pendingActions = new Queue<PendingAction>(pendingActions.OrderBy(pending => pending.Time));
				}

				next = (pendingActions.Count <= 0 ? null : pendingActions.Peek());
			}

			if (next != null)
			{
				nextTime = next.Time;
				return true;
			}

			if (pendingActions.Count > 0) return true;

			if (emptyHandler != null) emptyHandler(this);

			Deactivate();
			return false;
		}


		// Fields
		private TOwner owner;
		private Tick nextTime;
		private Tick lastTime;
		private SchedulerBucket<TOwner, T1, T2, T3> bucket;
		private T3 target;
		private object context;
		private ScheduledAction<ActionScheduler<TOwner, T1, T2, T3>> startHandler;
		private ScheduledAction<ActionScheduler<TOwner, T1, T2, T3>> emptyHandler;
		private ActionCallback<ActionScheduler<TOwner, T1, T2, T3>, NamedAction<T1, T2, T3>, T3> runHandler;
		private bool isEnabled;
		private bool isActive;
		private Queue<PendingAction> pendingActions = new Queue<PendingAction>();

		private sealed class PendingAction
		{
			public NamedAction<T1, T2, T3> Action;
			public Tick Time;
			public TickInterval Interval;
			public PendingAction(NamedAction<T1, T2, T3> action, Tick time, TickInterval interval)
			{
				Action = action;
				Time = time;
				Interval = interval;
			}
		}
	}
}
