using System;
using System.Collections.Generic;
using Geometry;
using Xunit;

namespace Tests.EngineCore
{
    // E12: agents with phased handlers.
    public class AgentTests
    {
        [Fact]
        public void NodeHandlersJoinAndLeaveOnApplyPendingAndRunInTheirPhase()
        {
            var dispatcher = new PhasedDispatcher();
            var node = new Node(dispatcher);
            var calls = new List<string>();
            Node.Handler moved = n => calls.Add("moved:" + (n == node));
            node.AddMovedHandler(moved);
            node.AddChangedHandler(n => calls.Add("changed"));
            dispatcher.FlushPhase(PhasedDispatcher.Phase.Update);
            Assert.Empty(calls);
            dispatcher.ApplyPending();
            dispatcher.FlushPhase(PhasedDispatcher.Phase.Update);
            node.RemoveMovedHandler(moved);
            dispatcher.ApplyPending();
            dispatcher.FlushPhase(PhasedDispatcher.Phase.Update);
            dispatcher.FlushPhase(PhasedDispatcher.Phase.Flush);
            Assert.Equal(new[] { "moved:True", "changed" }, calls);
        }

        [Fact]
        public void ClearedNodeLeavesTheDispatcherAndTakesNoQueuedHandlers()
        {
            var dispatcher = new PhasedDispatcher();
            var node = new Node(dispatcher);
            int calls = 0;
            node.AddAttachedHandler(n => calls++);
            dispatcher.ApplyPending();
            node.AddAttachedHandler(n => calls++);
            node.Clear();
            dispatcher.ApplyPending();
            dispatcher.FlushPhase(PhasedDispatcher.Phase.Render);
            Assert.Equal(0, calls);
        }

        [Fact]
        public void NodeActionsRaiseOnTheNodeAndCombinePerGroup()
        {
            var node = new Node(new PhasedDispatcher());
            var got = new List<string>();
            var group = UniqueId2<Group>.Next();
            var fire = new ScheduledAction2(group, UniqueId2<ScheduledAction2>.Next(), (target, arg) => got.Add((target == node) + ":" + arg));
            node.Register(fire);
            node.Register(new ScheduledAction2(group));
            node.Raise(fire.Id, "boom");
            Assert.Equal(new[] { "True:boom" }, got);
            ScheduledAction2[][] combinations = node.GetCombinations(group);
            Assert.Equal(3, combinations.Length);
            Assert.Same(fire, combinations[1][0]);
            Assert.Throws<ArgumentException>(() => node.Register(new ScheduledAction2(group, UniqueId2<ScheduledAction2>.Empty)));
        }

        [Fact]
        public void SessionExitsItsHooksBeforeEnteringTheNext()
        {
            var log = new List<string>();
            Hooks<string> Make(string name) => new Hooks<string>(name, () => log.Add("enter " + name), () => log.Add("leave " + name), () => log.Add("exit " + name));
            var session = new Session<string>(Make("menu"));
            session.Replace(Make("play"));
            Assert.Equal(new[] { "enter menu", "exit menu", "enter play" }, log);
            Assert.Equal("play", session.Hooks().Item());
        }
    }
}
