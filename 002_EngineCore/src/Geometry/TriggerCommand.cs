/*
 * A command that runs a handler chain for each of three input actions. Mode.Off invokes the start
 * handlers and marks the command running. Mode.Forward invokes the stop handlers and clears the
 * running flag. Mode.Backward invokes the trigger handlers. Each action succeeds only if its chain
 * is non-null and the optional Progress provider reports at least 1.0. Handler chains can be
 * changed concurrently through lock-free add and remove methods.
 */
using System;
using System.Threading;

namespace Geometry
{
    public sealed class TriggerCommand : Command {
        private EventAction startRequested;
        private EventAction stopRequested;
        private EventAction triggered;
        public FloatProvider Progress = null;
        private Boolean running = false;

        /// <summary>
        /// Start and stop handlers go through the add methods, while trigger is assigned directly;
        /// the shorter constructors pass null for the parts they leave out.
        /// </summary>
        public TriggerCommand(UniqueId2<Command> id, string name, UniqueId2<ScopeTag> scope, EventAction start, EventAction stop, EventAction trigger, FloatProvider progress) : base(id, name, scope) { if (start != null) AddStartRequested(start); if (stop != null) AddStopRequested(stop); if (trigger != null) triggered = trigger; Progress = progress; }
        public TriggerCommand(UniqueId2<Command> id, string name, UniqueId2<ScopeTag> scope, EventAction start, EventAction stop, FloatProvider progress) : this(id, name, scope, start, stop, null, progress) { }
        public TriggerCommand(UniqueId2<Command> id, string name, UniqueId2<ScopeTag> scope, EventAction start, EventAction stop) : this(id, name, scope, start, stop, null, null) { }
        public TriggerCommand(UniqueId2<Command> id, string name, UniqueId2<ScopeTag> scope, EventAction trigger, FloatProvider progress) : this(id, name, scope, null, null, trigger, progress) { }
        public TriggerCommand(UniqueId2<Command> id, string name, UniqueId2<ScopeTag> scope, EventAction trigger) : this(id, name, scope, null, null, trigger, null) { }
        /// <summary>
        /// The loop retries until CompareExchange finds the field still holding the delegate the
        /// new chain was built from, so a concurrent change is not lost.
        /// </summary>
        public void AddStartRequested(EventAction handler) { EventAction current = startRequested, previous; do { previous = current; current = Interlocked.CompareExchange(ref startRequested, previous + handler, previous); } while ((object)current != (object)previous); }
        /// <summary>
        /// This uses the same retry scheme; removing a handler that is not in the chain leaves the
        /// chain as it was, and removing the last handler sets the field to null.
        /// </summary>
        public void RemoveStartRequested(EventAction handler) { EventAction current = startRequested, previous; do { previous = current; current = Interlocked.CompareExchange(ref startRequested, previous - handler, previous); } while ((object)current != (object)previous); }
        public void AddStopRequested(EventAction handler) { EventAction current = stopRequested, previous; do { previous = current; current = Interlocked.CompareExchange(ref stopRequested, previous + handler, previous); } while ((object)current != (object)previous); }
        public void RemoveStopRequested(EventAction handler) { EventAction current = stopRequested, previous; do { previous = current; current = Interlocked.CompareExchange(ref stopRequested, previous - handler, previous); } while ((object)current != (object)previous); }
        public void AddTriggered(EventAction handler) { EventAction current = triggered, previous; do { previous = current; current = Interlocked.CompareExchange(ref triggered, previous + handler, previous); } while ((object)current != (object)previous); }
        public void RemoveTriggered(EventAction handler) { EventAction current = triggered, previous; do { previous = current; current = Interlocked.CompareExchange(ref triggered, previous - handler, previous); } while ((object)current != (object)previous); }
        public Boolean IsRunning() { return running; }
        /// <summary>
        /// With no provider the command is always ready; if the provider returns 0.5, HandleInput
        /// returns false with no log, no state change and no handler call.
        /// </summary>
        private Boolean IsReady() { return Progress == null || Progress() >= 1.0f; }
        private void LogCommand(string stage) { TraceLog.Debug("Command {0}: {1}", new object[] { stage, Name() }); }
        /// <summary>
        /// The running flag is set before the handlers run, so they already see the new state; any
        /// Mode value other than the three handled here throws ArgumentOutOfRangeException.
        /// </summary>
        public Boolean HandleInput(InputEventArgs args) { switch (args.Action) { case Mode.Off: if (startRequested != null) { if (!IsReady()) return false; LogCommand("Start"); running = true; startRequested(args); return true; } return false; case Mode.Forward: if (stopRequested != null) { if (!IsReady()) return false; LogCommand("Stop"); running = false; stopRequested(args); return true; } return false; case Mode.Backward: if (triggered != null) { if (!IsReady()) return false; LogCommand("Trigger"); triggered(args); return true; } return false; default: throw new ArgumentOutOfRangeException(); } }
    }
}
