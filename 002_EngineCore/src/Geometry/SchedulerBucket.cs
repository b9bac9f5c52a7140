using System.Collections.Generic;


namespace Geometry
{
	/// <summary>
	/// The action dispatcher.
	/// </summary>
	/// <typeparam name="TOwner">The owner type.</typeparam>
	/// <typeparam name="T1">The action id type.</typeparam>
	/// <typeparam name="T2">The action group id type.</typeparam>
	/// <typeparam name="T3">The type of the target passed to the actions.</typeparam>
	public class SchedulerBucket<TOwner, T1, T2, T3>
	{
		private PriorityQueue<TOwner, ActionScheduler<TOwner, T1, T2, T3>> schedulers = new PriorityQueue<TOwner, ActionScheduler<TOwner, T1, T2, T3>>();

		internal void Add(ActionScheduler<TOwner, T1, T2, T3> scheduler)
		{
			lock (schedulers) schedulers.Add(scheduler.Owner, scheduler);
		}

		internal void Remove(TOwner owner)
		{
			lock (schedulers) schedulers.Remove(owner);
		}


		/// <summary>
		/// Runs the actions of every scheduler whose next action is due.
		/// </summary>
		/// <param name="time">The current time.</param>
		public void RunDue(Tick time)
		{
			// Do this first to avoid resizing the original list.
			ActionScheduler<TOwner, T1, T2, T3>[] due = null;
			int dueCount = 0;
			IList<ActionScheduler<TOwner, T1, T2, T3>> all;
			// Due schedulers are collected under the lock and run after release, so actions never
			// hold it.
			lock (schedulers)
			{
				all = schedulers.GetValues();
				for (int index = 0; index < all.Count; index++)
				{
					var scheduler = all[index];
					// Equal times count as due.
					if (Tick.Greater(scheduler.CurrentTime, time)) continue;

					// Allocated only at the first due scheduler, sized so it cannot overflow; with
					// none due it stays null and the loop below never runs.
					if (dueCount == 0) due = new ActionScheduler<TOwner, T1, T2, T3>[all.Count];
					due[dueCount++] = scheduler;
				}
			}

			for (int index = 0; index < dueCount; index++) due[index].ProcessUntil(time);
		}
	}
}
