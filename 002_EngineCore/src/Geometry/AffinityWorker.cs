using System.Threading;

namespace Geometry
{
    /// <summary>
    /// Runs a function concurrently, on multiple CPUs,
    /// where each instance of the function is declared serial. So all instances
    /// will run concurrently, but serially within themselves.
    /// </summary>
    public sealed class AffinityWorker : TimedWorker
    {
        private ConfigureAction configure;
        private Thread[] threads;
        private AutoResetEvent[] signals;

        public AffinityWorker(int cpuCount,
            WorkerRegistry registry, // owning registry
            string name, 
            ConfigureAction configure, 
            object state, // passed to each thread's context
            int frequency,
            int processorMask)
            : base(registry, name, frequency)
        {
            this.configure = configure;
            threads = new Thread[cpuCount];
            signals = new AutoResetEvent[cpuCount];

            // i scans mask bits and j counts threads, so thread j gets the j-th set bit. For
            // example, mask 0b1010 with cpuCount 2 gives processors 1 and 3. The mask needs at
            // least cpuCount set bits.
            for (int i = 0, j = 0; j < threads.Length; ++j)
            {
                // find the next processor whose bit is set in the mask.
                int processorId;
                while ((processorMask & (1 << i)) == 0) ++i;
                // Post-increment moves the next search past this bit, so no two threads get the
                // same processor.
                processorId = i++;

                // Starts unsignaled, so a thread blocks in WaitForThread until SignalAll. Each Set
                // releases one wait and then resets.
                signals[j] = new AutoResetEvent(false);
                // Declared inside the loop so each lambda captures its own value; a single shared
                // variable would leave every thread with the last one.
                IndexedValue pbc = new IndexedValue(this, state, j, processorId);
                ThreadStart ts = () => { ProcessCycle(pbc); };
                threads[j] = new Thread(ts);
                threads[j].Start();
            }
        }

        protected override void Execute(object state)
        {
            IndexedValue pbc = (IndexedValue)state;
            // pin the thread to the processor assigned to it
            int[] processorMask = new int[] { pbc.GetProcessorIndex() }; 
            // Runs on the worker thread itself, because affinity applies only to the calling
            // thread.
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(processorMask);

            configure(pbc);
        }

        /// <summary>
        /// Gets the number of threads this serial is running on.
        /// </summary>
        public int ThreadCount() { return threads.Length; }

        /// <summary>
        /// Waits on the signal of a particular thread.
        /// </summary>
        /// <param name="threadId">Which thread's signal to use.</param>
        public void WaitForThread(int threadId)
        {
            AwaitSignal(signals[threadId]);
        }

        /// <summary>
        /// Notifies all threads to begin whatever instanced work they should be doing.
        /// </summary>
        public void SignalAll()
        {
            for (int i = 0; i < threads.Length; ++i)
            {
                // The return value of Set is not used.
                bool discarded = signals[i].Set();
            }
        }

        public void WaitUntilIdle()
        {
            // Checks again after every wait and returns at once if nothing is pending.
            while (GetPendingCount() != 0)
            {
                WaitForCompletion();
            }
        }

        public override void Stop()
        {
            // Threads blocked on their signal would stay blocked; they are woken only after the
            // stop has been requested.
            base.Stop();
            
            // wake all the threads
            SignalAll();
        }
    }
}
