using System.Threading.Tasks;

namespace Geometry
{
    /// <summary>
    /// The data handed to a job when it runs.
    /// </summary>
    public class CallbackArgs
    {
    }

    /// <summary>
    /// Runs jobs one after another, in the order they were queued, off the caller's thread.
    /// </summary>
    public sealed class JobScheduler
    {
        /// <summary>
        /// The handle of no job: a job queued after it waits for nothing but the jobs queued before.
        /// </summary>
        public static readonly Task EmptyHandle = Task.CompletedTask;

        private readonly object sync = new object();
        private Task last = Task.CompletedTask;

        /// <summary>
        /// Queues the handler to run after the given job and every job queued before; returns the new job's handle.
        /// </summary>
        public Task Enqueue(Task after, JobCompletedHandler handler, uint sequenceNumber, CallbackArgs args)
        {
            lock (sync)
            {
                last = Task.WhenAll(last, after).ContinueWith(delegate { handler(sequenceNumber, args); });
                return last;
            }
        }
    }
}
