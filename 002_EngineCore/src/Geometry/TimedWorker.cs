/*
 * Runs work on dedicated threads with a periodic wake-up. TimedWorker keeps pending and waiting
 * counters, auto-reset work and wait events, manual-reset stop and completed events, and a timer
 * whose period is the stored priority in milliseconds. ProcessCycle arms the timer, runs Execute
 * once, disposes the timer and sets the completed event; ThreadWorker runs that cycle on its own
 * thread pinned to one processor.
 */
using Daldevio.Engine.Resources;
using System.Threading;
using Geometry;

namespace Geometry
{
    sealed class EmptyMarker
    {

        public EmptyMarker()
        {
        }

    }

    public abstract class TimedWorker
    {
        private int done;
        /// <summary>
        /// Raised by Enqueue and for the span of Execute inside ProcessCycle, lowered by
        /// AwaitSignal.
        /// </summary>
        private int num;
        private string name;
        private WorkerRegistry threadPool;
        /// <summary>
        /// Used as the timer period in milliseconds; 0 means no timer.
        /// </summary>
        private int priority;
        private Timer timer;

        protected TimedWorker(WorkerRegistry threadPool, string name, int priority)
        {
            this.threadPool = threadPool;
            this.name = name;
            this.priority = priority;
        }

        protected abstract void Execute(object state);

        /// <summary>
        /// done1 is set by Enqueue, Stop and every timer tick; done2 by AwaitSignal and Stop. Each
        /// Set releases one waiter.
        /// </summary>
        AutoResetEvent done1 = new AutoResetEvent(false);
        AutoResetEvent done2 = new AutoResetEvent(false);

        ManualResetEvent stop = new ManualResetEvent(false);
        /// <summary>
        /// Nothing here resets it, so after the first finished cycle WaitForIdle returns at once.
        /// </summary>
        ManualResetEvent completed = new ManualResetEvent(false);
        object lockObject = new object();

        public int GetActiveCount()
        {
            return done;
        }

        public int GetPendingCount()
        {
            return num;
        }

        /// <summary>
        /// Gets the event used to signal that work is available.
        /// </summary>
        public AutoResetEvent GetWorkSignal()
        {
            return done1;
        }

        public AutoResetEvent GetCompletedSignal()
        {
            return done2;
        }

        protected void ProcessCycle(object state)
        {
            lock (lockObject)
            {
                // Zeroing first makes UpdatePriority see a change and restore the saved value,
                // which creates or re-times the timer; e.g. 50 gives a tick every 50 ms that sets
                // the work signal while Execute runs, and a saved 0 starts none.
                int oldPriority = priority;
                priority = 0;
                UpdatePriority(oldPriority);
            }

            int n = Interlocked.Increment(ref num);
            Execute(state);

            lock (lockObject)
            {
                // Disposed under the lock SetInterval also takes; priority keeps its value, so a
                // later SetInterval with that same value starts no timer.
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
            int c = Interlocked.Decrement(ref num);

            // Signal we are done
            bool r = completed.Set();
        }

        public int GetInterval()
        {
            return priority;
        }

        public void SetInterval(int value)
        {
            lock (lockObject)
                UpdatePriority(value);
        }

        /// <summary>
        /// Stores the argument as the interval; 0 disposes any timer, and any other value creates
        /// or changes it to fire after that many milliseconds and then every that many.
        /// </summary>
        private void UpdatePriority(int oldValue)
        {
            if (priority == oldValue)
                return;

            priority = oldValue;
            if (oldValue == 0)
            {
                if (timer != null)
                    timer.Dispose();
                timer = null;
                return;
            }

            if (timer == null)
            {
                TimerCallback cb = new TimerCallback(OnTimerTick);
                timer = new Timer(cb, done1, oldValue, oldValue);
            }
            else
                timer.Change(oldValue, oldValue);
        }

        public void OnTimerTick(object state)
        {
            AutoResetEvent evt = (AutoResetEvent)state;
            bool r = evt.Set();
        }

        static void WaitDone(EventWaitHandle e)
        {
            bool r = e.WaitOne();
        }

        public void Enqueue()
        {
            Interlocked.Increment(ref num);
            done1.Set();
        }

        public void AwaitSignal()
        {
            AwaitSignal(done1);
        }

        protected void AwaitSignal(AutoResetEvent doneEvent)
        {
            // The caller leaves the pending count and joins the waiting count, and done2 wakes a
            // WaitForCompletion caller before this one blocks.
            int n = Interlocked.Decrement(ref num);
            int m = Interlocked.Increment(ref done);
            done2.Set();

            WaitDone(doneEvent);

            int d = Interlocked.Decrement(ref done);
        }

        public void WaitForCompletion()
        {
            WaitDone(done2);
        }

        public virtual void Stop()
        {
            done1.Set();
            done2.Set();
            bool b = stop.Set();
        }

        public void WaitForIdle()
        {
            WaitDone(completed);
        }

        public bool GetIsRunning()
        {
            return !stop.WaitOne(0);
        }

        /// <summary>
        /// Exposes the internal lock; Unlock must run on the same thread, and while it is held
        /// ProcessCycle and SetInterval block.
        /// </summary>
        public void Lock()
        {
            Monitor.Enter(lockObject);
        }

        public void Unlock()
        {
            Monitor.Exit(lockObject);
        }
    }

    public class TaggedValue<T>
    {
        object dataKey;
        T data;
        int priority;

        public TaggedValue(T data, object dataKey, int priority)
        {
            this.data = data;
            this.dataKey = dataKey;
            this.priority = priority;
        }

        public T GetValue()
        {
            return data;
        }

        public object GetTag()
        {
            return dataKey;
        }

        public int GetProcessorIndex()
        {
            return priority;
        }
    }

    public sealed class WorkItemArgs : TaggedValue<ThreadWorker>
    {
        /// <summary>
        /// ActorState is converted to int and kept as the processor index Execute pins the thread
        /// to.
        /// </summary>
        public WorkItemArgs(ThreadWorker data, object dataKey, ActorState device)
            : base(data, dataKey, (int)device)
        {
        }
    }

    /// <summary>
    /// Worker that runs its work on its own thread, pinned to a processor.
    /// </summary>
    public sealed class ThreadWorker : TimedWorker
    {
        private ParametersAction doWork;
        private Thread th;

        public ThreadWorker(WorkerRegistry threadPool, string name, ParametersAction doWork, object dataKey, int priority, ActorState device)
            : base(threadPool, name, priority)
        {
            WorkItemArgs worker = new WorkItemArgs(this, dataKey, device);

            // doWork and th are set before Start because the new thread reads both in Execute;
            // that thread runs one ProcessCycle and ends.
            this.doWork = doWork;

            ThreadStart ts = delegate { ProcessCycle(worker); };
            th = new Thread(ts);
            th.Start();
        }

        protected override void Execute(object state)
        {
            WorkItemArgs worker = (WorkItemArgs)state;
            int[] affinity = new int[] { worker.GetProcessorIndex() };
            th.SetProcessorAffinity(affinity);
            doWork(worker);
        }

        public Thread GetThread()
        {
            return th;
        }
    }

    public sealed class IndexedValue : TaggedValue<AffinityWorker>
    {
        private int index;

        public IndexedValue(AffinityWorker data, object dataKey, int index, int priority)
            : base(data, dataKey, priority)
        {
            this.index = index;
        }

        public int GetIndex()
        {
            return index;
        }
    }
}
