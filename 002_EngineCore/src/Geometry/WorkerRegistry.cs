using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// Holds a set of workers and stops, updates and polls them together.
    /// </summary>
    public sealed class WorkerRegistry
    {
        /// <summary>
        /// A plain List with no locking, so adds must not overlap the loops below.
        /// </summary>
        private List<TimedWorker> workers = new List<TimedWorker>();

        public ThreadWorker AddWorker(string name, ParametersAction action, object state, int frequency, ActorState actorState)
        {
            ThreadWorker s = new ThreadWorker(this, name, action, state, frequency, actorState);
            workers.Add(s);
            return s;
        }

        public AffinityWorker AddAffinityWorker(int cpuCount, string name, ConfigureAction configure, object state, int frequency, int processorMask)
        {
            AffinityWorker s = new AffinityWorker(cpuCount, this, name, configure, state, frequency, processorMask);
            workers.Add(s);
            return s;
        }

        /// <summary>
        /// Stops every worker.
        /// </summary>
        public void StartAll()
        {
            // Workers are handled one by one, in the order they were added.
            for (int i = 0; i < workers.Count; ++i)
            {
                workers[i].Stop();
            }
        }

        public void UpdateAll()
        {
            for (int i = 0; i < workers.Count; ++i)
            {
                // Each wait finishes before the next worker is waited on.
                workers[i].WaitForIdle();
            }
        }

        /// <summary>
        /// Returns true only if every worker reports true from GetIsRunning.
        /// </summary>
        public bool AllComplete()
        {
            for (int i = 0; i < workers.Count; ++i)
            {
                // Returns at the first false. An empty registry returns true.
                if (!workers[i].GetIsRunning()) return false;
            }
            return true;
        }
    }
}
