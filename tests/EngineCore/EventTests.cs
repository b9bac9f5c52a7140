using System;
using System.Collections.Generic;
using Geometry;
using Xunit;

namespace Tests.EngineCore
{
    // E13: events.
    public class EventTests
    {
        [Fact]
        public void ContainerDispatchesANamedEventToEachCollectionSubscribedToIt()
        {
            var container = new NamedEventContainer<string>();
            var hud = new NamedEventCollection<string>();
            var sound = new NamedEventCollection<string>();
            container.Add(hud);
            container.Add(sound);
            var got = new List<string>();
            hud.Subscribe(new EventSubscription<string>("hit", (p, e) => got.Add("hud " + p)));
            sound.Subscribe(new EventSubscription<string>("hit", (p, e) => got.Add("sound " + p)));
            sound.Subscribe(new EventSubscription<string>("miss", (p, e) => got.Add("miss")));
            container.DispatchAll("hit", "payload", EventArgs.Empty);
            Assert.Equal(new[] { "hud payload", "sound payload" }, got);
        }

        [Fact]
        public void CollectionRefusesDuplicateAndForeignSubscriptions()
        {
            var events = new NamedEventCollection<string>();
            var hit = new EventSubscription<string>("hit", (p, e) => Assert.Fail("unsubscribed"));
            events.Subscribe(hit);
            Assert.Throws<ArgumentException>(() => events.Subscribe(new EventSubscription<string>("hit", (p, e) => { })));
            Assert.Throws<ArgumentException>(() => events.Unsubscribe(new EventSubscription<string>("hit", (p, e) => { })));
            events.Unsubscribe(hit);
            Assert.Throws<ArgumentException>(() => events.Unsubscribe(hit));
            events.Dispatch("hit", null, EventArgs.Empty);
            Assert.Throws<ArgumentException>(() => new NamedEventContainer<string>().Remove(events));
        }

        [Fact]
        public void ObservableDictionaryReportsReplacedAndRemovedValues()
        {
            var dictionary = new ObservableDictionary<string, int>();
            var log = new List<string>();
            dictionary.Added += (k, v) => log.Add("+" + k + v);
            dictionary.Removing += (k, v) => log.Add("-" + k + v);
            dictionary["a"] = 1;
            dictionary["a"] = 2;
            dictionary.Add("b", 3);
            dictionary.Remove("a");
            dictionary.Clear();
            Assert.Equal(new[] { "+a1", "-a1", "+a2", "+b3", "-a2", "-b3" }, log);
            Assert.Equal(0, dictionary.Count);
        }

        [Fact]
        public void PriorityQueueRunsLowerBucketsFirstAndOnlyOnce()
        {
            var queue = new PriorityActionQueue(3);
            var log = new List<string>();
            PriorityActionQueue.Callback dropped = () => log.Add("dropped");
            queue.Subscribe(2, () => log.Add("late"));
            queue.Subscribe(0, () => log.Add("early"));
            queue.Subscribe(1, dropped);
            queue.Unsubscribe(1, dropped);
            queue.InvokeAll();
            queue.InvokeAll();
            Assert.Equal(new[] { "early", "late" }, log);
        }

        [Fact]
        public void SignalCallsEachHandlerUntilItIsRemoved()
        {
            var signal = new Signal1<int>();
            var log = new List<string>();
            Action<int> first = v => log.Add("first" + v);
            signal.AddHandler(first);
            signal.AddHandler(v => log.Add("second" + v));
            signal.Raise(1);
            signal.RemoveHandler(first);
            signal.Raise(2);
            Assert.Equal(new[] { "first1", "second1", "second2" }, log);
        }
    }
}
