using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Geometry;
using Xunit;

namespace Tests.EngineCore
{
    // E18: worker threads.
    public class WorkerTests
    {
        [Fact]
        public void ThreadWorkerRunsOnceForEachEnqueueUntilStopped()
        {
            var registry = new WorkerRegistry();
            int runs = 0;
            bool stopping = false;
            ThreadWorker worker = registry.AddWorker("counter", args =>
            {
                while (true)
                {
                    args.GetValue().AwaitSignal();
                    if (Volatile.Read(ref stopping)) break;
                    runs++;
                }
            }, null, 0, ActorState.Walking);
            worker.WaitForCompletion();
            worker.Enqueue();
            worker.WaitForCompletion();
            worker.Enqueue();
            worker.WaitForCompletion();
            Assert.Equal(2, runs);
            Assert.True(registry.AllComplete());
            Volatile.Write(ref stopping, true);
            registry.StartAll();
            registry.UpdateAll();
            Assert.False(registry.AllComplete());
            Assert.True(worker.GetThread().Join(5000));
            Assert.Equal(2, runs);
        }

        [Fact]
        public void WorkerWithAnIntervalWakesByItself()
        {
            var registry = new WorkerRegistry();
            int runs = 0;
            bool stopping = false;
            registry.AddWorker("timed", args =>
            {
                while (true)
                {
                    args.GetValue().AwaitSignal();
                    if (Volatile.Read(ref stopping)) break;
                    Interlocked.Increment(ref runs);
                }
            }, null, 5, ActorState.Idle);
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref runs) >= 3, 10000));
            Volatile.Write(ref stopping, true);
            registry.StartAll();
            registry.UpdateAll();
        }

        [Fact]
        public void AffinityWorkerRunsOneThreadPerProcessorOfItsMaskUntilStopped()
        {
            var registry = new WorkerRegistry();
            var seen = new ConcurrentQueue<string>();
            AffinityWorker worker = registry.AddAffinityWorker(2, "pinned", pbc =>
            {
                AffinityWorker self = pbc.GetValue();
                while (true)
                {
                    self.WaitForThread(pbc.GetIndex());
                    if (!self.GetIsRunning()) break;
                    seen.Enqueue(pbc.GetIndex() + "@" + pbc.GetProcessorIndex());
                }
            }, null, 0, 0b1010);
            worker.SignalAll();
            Assert.True(SpinWait.SpinUntil(() => seen.Count == 2, 10000));
            registry.StartAll();
            registry.UpdateAll();
            Assert.Equal(new[] { "0@1", "1@3" }, seen.OrderBy(s => s));
            Assert.Equal(2, worker.ThreadCount());
        }
    }

    // ActorScene and Actor keep scene-wide statics (SpatialIndex<Actor>, pending completion callbacks):
    // the tests that use them share this collection, so they never run at the same time.
    [Collection("ActorScene")]
    public class SceneWorkerTests
    {
        [Fact]
        public void SceneRunsItsBehaviorThreadOnlyWhileStarted()
        {
            var scene = new ActorScene();
            var ticked = new AutoResetEvent(false);
            scene.AddWaitHandle(ticked);
            scene.IsStarted = true;
            Assert.True(scene.IsRunning);
            Assert.True(scene.HasPendingWork);
            Tick before = scene.CurrentTick;
            scene.FlushBehavior();
            Assert.True(ticked.WaitOne(10000));
            Assert.True(Tick.Greater(scene.CurrentTick, before));
            scene.IsStarted = false;
            Assert.False(scene.IsRunning);
            Assert.False(scene.HasPendingWork);
        }
    }
}
