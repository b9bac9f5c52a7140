using System.Collections.Generic;


namespace Geometry
{
	/// <summary>
	/// The action handler.
	/// </summary>
	/// <typeparam name="TOwner">The owner type.</typeparam>
	/// <typeparam name="T1">The action id type.</typeparam>
	/// <typeparam name="T2">The action group id type.</typeparam>
	/// <typeparam name="T3">The type of the target passed to the actions.</typeparam>
	public class BucketTable<TOwner, T1, T2, T3>
	{
		private Dictionary<uint, SchedulerBucket<TOwner, T1, T2, T3>> buckets = new Dictionary<uint, SchedulerBucket<TOwner, T1, T2, T3>>();

		public void Add(uint period, SchedulerBucket<TOwner, T1, T2, T3> bucket)
		{
			// Throws ArgumentException if the period already has a bucket.
			buckets.Add(period, bucket);
		}

		public void Remove(uint period)
		{
			buckets.Remove(period);
		}

		public SchedulerBucket<TOwner, T1, T2, T3> Find(uint period)
		{
			// Returns null when no bucket is registered for the period.
			return (buckets.ContainsKey(period) ? buckets[period] : null);
		}


		/// <summary>
		/// Runs every bucket whose period divides the current tick count.
		/// </summary>
		/// <param name="time">The current time.</param>
		public void RunDue(Tick time)
		{
			// A zero period makes the modulo throw; period 5 runs at ticks 0, 5, 10.
			foreach (var entry in buckets)
				if (time.GetTicks() % entry.Key == 0) entry.Value.RunDue(time);
		}
	}
}
