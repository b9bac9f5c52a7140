using System;
using System.Collections.Generic;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.EngineCore
{
    // E14: input commands.
    public class CommandTests
    {
        static InputEventArgs Input(Mode mode) => new InputEventArgs(mode, new Vector2(3, 4), new Tick(1));

        [Fact]
        public void ManagerRoutesInputToATriggerCommandInItsGroup()
        {
            var manager = new CommandManager();
            var scope = UniqueId2<ScopeTag>.Next();
            var flight = new CommandGroup(UniqueId2<Command>.Next(), "Flight", scope);
            manager.Register(CommandManager.RootId(), flight);
            var fired = new List<Vector2>();
            var thrust = new TriggerCommand(UniqueId2<Command>.Next(), "Thrust", scope, e => fired.Add(e.Position));
            manager.Register(flight.Id(), thrust);
            Assert.True(manager.DispatchInput(thrust.Id(), Input(Mode.Backward)));
            Assert.Equal(new[] { new Vector2(3, 4) }, fired);
            Assert.Equal(new Command[] { flight }, manager.Root());
            Assert.Equal(new Command[] { thrust }, flight);
        }

        [Fact]
        public void StartStopCommandRunsOnlyWhenReadyAndAnswersOnlyItsOwnModes()
        {
            var manager = new CommandManager();
            var log = new List<string>();
            float progress = 0.5f;
            var boost = new TriggerCommand(UniqueId2<Command>.Next(), "Boost", UniqueId2<ScopeTag>.Empty,
                e => log.Add("start"), e => log.Add("stop"), () => progress);
            manager.Register(boost);
            Assert.False(manager.DispatchInput(boost.Id(), Input(Mode.Off)));
            progress = 1f;
            Assert.True(manager.DispatchInput(boost.Id(), Input(Mode.Off)));
            Assert.True(boost.IsRunning());
            Assert.False(manager.DispatchInput(boost.Id(), Input(Mode.Backward)));
            Assert.True(manager.DispatchInput(boost.Id(), Input(Mode.Forward)));
            Assert.False(boost.IsRunning());
            Assert.Equal(new[] { "start", "stop" }, log);
            Assert.False(manager.DispatchInput(UniqueId2<Command>.Next(), Input(Mode.Off)));
        }

        [Fact]
        public void ManagerRefusesDuplicateIdsUnknownParentsAndEmptyIds()
        {
            var manager = new CommandManager();
            var group = new CommandGroup(UniqueId2<Command>.Next(), "Menu", UniqueId2<ScopeTag>.Empty);
            manager.Register(group);
            Assert.False(manager.DispatchInput(group.Id(), Input(Mode.Backward)));
            Assert.Throws<ArgumentException>(() => manager.Register(group));
            Assert.Throws<ArgumentException>(() => manager.Register(UniqueId2<Command>.Next(), new CommandGroup(UniqueId2<Command>.Next(), "Orphan", UniqueId2<ScopeTag>.Empty)));
            Assert.Throws<InvalidOperationException>(() => new TriggerCommand(UniqueId2<Command>.Empty, "None", UniqueId2<ScopeTag>.Empty, e => { }));
        }
    }
}
