using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using App.Input;
using Geometry;
using Xunit;

namespace AppTests
{
    [Collection("EngineContext")]
    public class UtilityTests
    {
        [Fact]
        public void MarkersAreAddedAndRemovedWhenTheEngineTimerRuns()
        {
            EngineContext.Initialize(null, new JobScheduler(), null);
            var registry = new MarkerRegistry();
            var marker = new KeyboardState();

            registry.AddMarker(marker);
            Assert.True(SpinWait.SpinUntil(() => !registry.IsEmpty(), 5000));
            registry.RemoveMarker(marker);
            Assert.True(SpinWait.SpinUntil(registry.IsEmpty, 5000));
        }

        [Fact]
        public void QueueRunsItsHandlersLaterAndTheDispatcherDeliversEachBatch()
        {
            var queue = new DeferredActionQueue();
            var released = new ManualResetEventSlim();
            var done = new ManualResetEventSlim();
            bool ranAfterAdd = false;
            queue.AddHandler(() => { ranAfterAdd = released.Wait(2000); done.Set(); });
            released.Set();
            Assert.True(done.Wait(5000));
            Assert.True(ranAfterAdd);

            var delivered = new List<int>();
            var dispatcher = new BatchDispatcher<int>(queue, item => { lock (delivered) delivered.Add(item); });
            dispatcher.Push(1);
            dispatcher.Push(2);
            dispatcher.Push(3);
            Assert.True(SpinWait.SpinUntil(() => { lock (delivered) return delivered.Count == 3; }, 5000));
        }

        [Fact]
        public void AnActionQueuedByAnotherWhileTheGuardRunsThemRunsToo()
        {
            var queue = new DeferredActionQueue();
            ActionQueue guard = queue.GetGuard();
            var ran = new List<string>();
            guard.Enqueue(() => { lock (ran) ran.Add("first"); guard.Enqueue(() => { lock (ran) ran.Add("second"); }); });
            Assert.True(SpinWait.SpinUntil(() => { lock (ran) return ran.Count == 2; }, 5000));
        }

        [Fact]
        public void ClockMeasuresTheFrameAndBlinksItsPhase()
        {
            GameClock.Update(new GameTime());
            Thread.Sleep(50);
            GameClock.Update(new GameTime());
            Assert.InRange(GameClock.FrameSeconds, 0.04f, 1f);

            var phases = new HashSet<bool>();
            Assert.True(SpinWait.SpinUntil(() => { Thread.Sleep(10); GameClock.Update(new GameTime()); phases.Add(GameClock.IsOddPhase); return phases.Count == 2; }, 2000));
        }

        sealed class Recorder : IMoveTarget
        {
            public readonly List<float> Positions = new List<float>();
            public Vector3 Velocity;
            public void SetPosition(ref Vector3 position, ref Vector3 velocity)
            {
                Positions.Add(position.X);
                Velocity = velocity;
            }
        }

        [Fact]
        public void MoverStepsItsTargetAtAFixedRateBetweenFramePositions()
        {
            var target = new Recorder();
            var mover = new FixedStepMover(target, 4f, Vector3.Zero);
            mover.Advance(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)), new Vector3(8f, 0f, 0f));
            mover.Advance(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)), new Vector3(16f, 0f, 0f));
            Assert.Equal(new[] { 4f, 8f, 12f }, target.Positions);
            Assert.Equal(new Vector3(16f, 0f, 0f), target.Velocity);
        }
    }
}

namespace AppTests
{
    // ActorScene keeps scene-wide statics (SpatialIndex<Actor>): its tests share one collection.
    [Collection("ActorScene")]
    public class ToggleTests
    {
        [Fact]
        public void ToggleNotifiesEveryIntervalWhileOn()
        {
            var scene = new ActorScene();
            var notifier = new ChangeNotifier(scene, new TickInterval(2L));
            var animator = new Node(scene.Body);
            var toggle = new Toggle(notifier, animator);
            var changed = new List<Node>();
            notifier.Changed += node => changed.Add(node);

            toggle.IsEnabled = true;
            for (int i = 0; i < 7; i++)
                scene.SignalWaitHandles();
            Assert.Equal(3, changed.Count);
            Assert.Same(animator, changed[0]);

            toggle.IsEnabled = false;
            for (int i = 0; i < 4; i++)
                scene.SignalWaitHandles();
            Assert.Equal(3, changed.Count);
        }
    }
}
