using System;
using System.Collections.Generic;
using System.Linq;
using Geometry;
using Xunit;
using Bucket = Geometry.SchedulerBucket<int, string, string, System.Collections.Generic.List<string>>;
using Scheduler = Geometry.ActionScheduler<int, string, string, System.Collections.Generic.List<string>>;
using Step = Geometry.NamedAction<string, string, System.Collections.Generic.List<string>>;

namespace Tests.EngineCore
{
    // E11: tick-based action scheduling.
    public class SchedulingTests
    {
        // A scheduler in a bucket that the table runs every period ticks; its target is the log.
        static Scheduler InTable(uint period, object context, out BucketTable<int, string, string, List<string>> table, out List<string> log)
        {
            table = new BucketTable<int, string, string, List<string>>();
            var bucket = new Bucket();
            table.Add(period, bucket);
            log = new List<string>();
            return new Scheduler(1, bucket, log, context);
        }

        [Fact]
        public void RepeatingActionFiresEveryIntervalFromItsStartTick()
        {
            Scheduler scheduler = InTable(1, "ctx", out var table, out var log);
            ulong now = 0;
            scheduler.Schedule(new Step("sounds", "beep", (target, ctx) => target.Add(now + ":" + ctx)),
                new Tick(2), new TickInterval(3L));
            scheduler.IsEnabled = true;
            for (now = 0; now <= 10; now++) table.RunDue(new Tick(now));
            Assert.Equal(new[] { "2:ctx", "5:ctx", "8:ctx" }, log);
        }

        [Fact]
        public void ActionDueBeforeARepeatsNextTimeRunsAtItsOwnTime()
        {
            Scheduler scheduler = InTable(1, null, out var table, out var log);
            ulong now = 0;
            scheduler.Schedule(new Step("g", "repeat", (target, ctx) => target.Add("r" + now)), new Tick(1), new TickInterval(10L));
            scheduler.IsEnabled = true;
            for (now = 0; now <= 2; now++) table.RunDue(new Tick(now));
            scheduler.Schedule(new Step("g", "once", (target, ctx) => target.Add("o" + now)), new Tick(5), TickInterval.Zero);
            for (; now <= 11; now++) table.RunDue(new Tick(now));
            Assert.Equal(new[] { "r1", "o5", "r11" }, log);
        }

        [Fact]
        public void OneShotActionsWaitForTheirBucketsPeriodThenEmptyTheScheduler()
        {
            Scheduler scheduler = InTable(2, null, out var table, out var log);
            int emptied = 0;
            scheduler.EmptyHandler = s => emptied++;
            ulong now = 0;
            DataAction<List<string>> record = (target, ctx) => target.Add("t" + now);
            scheduler.Schedule(new Step("g", "a", record), new Tick(3), TickInterval.Zero);
            scheduler.Schedule(new Step("g", "b", record), new Tick(5), TickInterval.Zero);
            Assert.Throws<Exception>(() => scheduler.Schedule(new Step("g", "c", record), new Tick(4), TickInterval.Zero));
            scheduler.IsEnabled = true;
            for (now = 0; now <= 8; now++) table.RunDue(new Tick(now));
            Assert.Equal(new[] { "t4", "t6" }, log);
            Assert.Equal(1, emptied);
            Assert.Equal(0, scheduler.PendingCount);
        }

        [Fact]
        public void ActionFromTickZeroStartsAtOnceAndWaitsWhileDisabled()
        {
            Scheduler scheduler = InTable(1, null, out var table, out var log);
            ulong now = 0;
            scheduler.Schedule(new Step("g", "a", (target, ctx) => target.Add("t" + now)), Tick.Zero, new TickInterval(4L));
            scheduler.IsEnabled = true;
            for (now = 5; now <= 13; now++)
            {
                if (now == 10) scheduler.IsEnabled = false;
                table.RunDue(new Tick(now));
            }
            now = 13;
            scheduler.IsEnabled = true;
            table.RunDue(new Tick(now));
            Assert.Equal(new[] { "t5", "t9", "t13" }, log);
        }

        [Fact]
        public void ActionCollectionGroupsActionsAndCombinesAtMostOnePerGroup()
        {
            var actions = new NamedActionCollection<string, string, object>();
            actions.Register(new NamedAction<string, string, object>("move", "walk"));
            actions.Register(new NamedAction<string, string, object>("move", "run"));
            actions.Register(new NamedAction<string, string, object>("look", "aim"));
            Assert.Throws<ArgumentException>(() => actions.Register(new NamedAction<string, string, object>("look", "run")));
            Assert.Equal(new[] { "move:walk,run", "look:aim" },
                actions.Groups.Select(g => g.Key + ":" + string.Join(",", g.Value.Select(a => a.Key))));
            string[] combinations = actions.GetCombinations(null)
                .Select(c => string.Join("+", c.Where(a => a != null).Select(a => a.Id))).ToArray();
            Assert.Equal(new[] { "", "aim", "walk", "walk+aim", "run", "run+aim" }, combinations);
            actions.Unregister(actions.Find("aim"));
            Assert.Equal(new[] { "move" }, actions.Groups.Select(g => g.Key));
        }

        [Fact]
        public void StepListRunsItsEntriesOnTheDefaultTargetAndSumsTheirPriorities()
        {
            var node = new Node(new PhasedDispatcher());
            var hits = new List<string>();
            var jump = new ScheduledAction2(UniqueId2<Group>.Next(), UniqueId2<ScheduledAction2>.Next(),
                (target, ctx) => hits.Add((target == node) + ":" + ctx));
            var steps = new StepCollection<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node>(node, "default");
            steps.AddStep(jump, new TickInterval(2L));
            steps.AddStep(jump, new TickInterval(3L), "own");
            var batch = new ActionBatch();
            batch.Schedule(steps);
            ActionList<UniqueId2<ScheduledAction2>, UniqueId2<Group>, Node> list = batch.GetItem(0);
            Assert.Equal(new TickInterval(5L), list.Priority);
            for (int i = 0; i < list.Count; i++) list[i].Invoke();
            Assert.Equal(new[] { "True:default", "True:own" }, hits);
            Assert.Throws<ArgumentNullException>(() => new ActionEntry2(jump, null, null, TickInterval.One));
        }
    }
}
