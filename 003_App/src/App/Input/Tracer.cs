/*
 * Builds keyboard-triggered commands. Each creation takes a freshly generated command id, binds
 * the key combo to that id in the router, builds a TriggerCommand and registers it with the
 * manager. The constructor sets the router to resolve ids through the manager and to read keys
 * from the given tracker, then enables it. The Create overloads fill in an empty scope and null
 * delegates before passing on to one of two CreateCore variants. The second variant also hands a
 * caller-supplied command id to Register.
 */
using System;
using Geometry;

namespace App.Input
{
    public sealed class Tracer
    {
        /// <summary>
        /// Both are created once in Initialize and are only exposed read-only.
        /// </summary>
        private CommandManager provider;
        private CommandRouter tracker;

        public Tracer(KeyboardTracker e)
        {
            this.Initialize(e);
        }

        public CommandManager Provider
        {
            get
            {
                return this.provider;
            }
        }

        public CommandRouter Tracker
        {
            get
            {
                return this.tracker;
            }
        }

        /// <summary>
        /// The router is enabled last, after its resolver and its input source are set.
        /// </summary>
        private void Initialize(KeyboardTracker e)
        {
            this.provider = new CommandManager();
            this.tracker = new CommandRouter();
            this.tracker.CommandResolver = this.provider;
            this.tracker.InputSource = e;
            this.tracker.IsEnabled = true;
        }

        /// <summary>
        /// After the combo come the scope, a start action, a stop action, a further single action
        /// and a float provider, in TriggerCommand's constructor order.
        /// </summary>
        private TriggerCommand CreateCore(String e, KeyCombo f, UniqueId2<ScopeTag> g, EventAction h, EventAction i, EventAction j, FloatProvider k)
        {
            UniqueId2<Command> l = UniqueId2<Command>.Next();
            this.Tracker.Bind(f, l);
            TriggerCommand m = new TriggerCommand(l, e, g, h, i, j, k);
            this.Provider.Register(m);
            return m;
        }

        /// <summary>
        /// No scope and no delegates.
        /// </summary>
        public TriggerCommand Create(String e, KeyCombo f)
        {
            return this.CreateCore(e, f, UniqueId2<ScopeTag>.Empty, null, null, null, null);
        }

        public TriggerCommand Create(String e, KeyCombo f, UniqueId2<ScopeTag> g)
        {
            return this.CreateCore(e, f, g, null, null, null, null);
        }

        /// <summary>
        /// Start (h) and stop (i) must be given together or both left null, while j and k are not
        /// checked. For example, h set and i null throws.
        /// </summary>
        public TriggerCommand Create(String e, KeyCombo f, UniqueId2<ScopeTag> g, EventAction h, EventAction i, EventAction j, FloatProvider k)
        {
            if (h != null && i == null)
            {
                throw new ArgumentNullException("Stop delegate must be valid if start delegate is valid.");
            }
            else if (h == null && i != null)
            {
                throw new ArgumentNullException("Start delegate must be valid if stop delegate is valid.");
            }

            return this.CreateCore(e, f, g, h, i, j, k);
        }

        /// <summary>
        /// Unlike the scoped overload, this one does not check that start and stop come as a pair.
        /// </summary>
        public TriggerCommand Create(String e, KeyCombo f, EventAction g, EventAction h, EventAction i, FloatProvider j)
        {
            return this.CreateCore(e, f, UniqueId2<ScopeTag>.Empty, g, h, i, j);
        }

        /// <summary>
        /// Requires both start and stop; either one null throws.
        /// </summary>
        public TriggerCommand Create(String e, KeyCombo f, UniqueId2<ScopeTag> g, EventAction h, EventAction i)
        {
            if (h != null && i != null)
            {
                return this.CreateCore(e, f, g, h, i, null, null);
            }

            throw new ArgumentNullException("Both delegates must be valid.");
        }

        /// <summary>
        /// Same slots as above but without the null check.
        /// </summary>
        public TriggerCommand Create(String e, KeyCombo f, EventAction g, EventAction h)
        {
            return this.CreateCore(e, f, UniqueId2<ScopeTag>.Empty, g, h, null, null);
        }

        /// <summary>
        /// The single action goes into the third delegate slot, leaving start and stop null.
        /// </summary>
        public TriggerCommand Create(String e, KeyCombo f, UniqueId2<ScopeTag> g, EventAction h)
        {
            return this.CreateCore(e, f, g, null, null, h, null);
        }

        public TriggerCommand Create(String e, KeyCombo f, EventAction g)
        {
            return this.CreateCore(e, f, UniqueId2<ScopeTag>.Empty, null, null, g, null);
        }

        /// <summary>
        /// The command still gets a freshly generated id, and the caller's id e only goes to
        /// Register alongside the command.
        /// </summary>
        private TriggerCommand CreateCore(UniqueId2<Command> e, String f, KeyCombo g, UniqueId2<ScopeTag> h, EventAction i, EventAction j, EventAction k, FloatProvider l)
        {
            UniqueId2<Command> m = UniqueId2<Command>.Next();
            this.Tracker.Bind(g, m);
            TriggerCommand n = new TriggerCommand(m, f, h, i, j, k, l);
            this.Provider.Register(e, n);
            return n;
        }

        /// <summary>
        /// The overloads from here mirror those above, adding the id that Register receives.
        /// </summary>
        public TriggerCommand Create(UniqueId2<Command> e, String f, KeyCombo g)
        {
            return this.CreateCore(e, f, g, UniqueId2<ScopeTag>.Empty, null, null, null, null);
        }

        public TriggerCommand Create(UniqueId2<Command> e, String f, KeyCombo g, UniqueId2<ScopeTag> h)
        {
            return this.CreateCore(e, f, g, h, null, null, null, null);
        }

        /// <summary>
        /// Same start/stop pairing check as the scoped overload without an id.
        /// </summary>
        public TriggerCommand Create(UniqueId2<Command> e, String f, KeyCombo g, UniqueId2<ScopeTag> h, EventAction i, EventAction j, EventAction k, FloatProvider l)
        {
            if (i != null && j == null)
            {
                throw new ArgumentNullException("Stop delegate must be valid if start delegate is valid.");
            }
            else if (i == null && j != null)
            {
                throw new ArgumentNullException("Start delegate must be valid if stop delegate is valid.");
            }

            return this.CreateCore(e, f, g, h, i, j, k, l);
        }

        /// <summary>
        /// This overload skips the pairing check.
        /// </summary>
        public TriggerCommand Create(UniqueId2<Command> e, String f, KeyCombo g, EventAction h, EventAction i, EventAction j, FloatProvider k)
        {
            return this.CreateCore(e, f, g, UniqueId2<ScopeTag>.Empty, h, i, j, k);
        }

        /// <summary>
        /// Both delegates are required here.
        /// </summary>
        public TriggerCommand Create(UniqueId2<Command> e, String f, KeyCombo g, UniqueId2<ScopeTag> h, EventAction i, EventAction j)
        {
            if (i != null && j != null)
            {
                return this.CreateCore(e, f, g, h, i, j, null, null);
            }

            throw new ArgumentNullException("Both delegates must be valid.");
        }

        public TriggerCommand Create(UniqueId2<Command> e, String f, KeyCombo g, EventAction h, EventAction i)
        {
            return this.CreateCore(e, f, g, UniqueId2<ScopeTag>.Empty, h, i, null, null);
        }

        /// <summary>
        /// The single action goes into the third slot.
        /// </summary>
        public TriggerCommand Create(UniqueId2<Command> e, String f, KeyCombo g, UniqueId2<ScopeTag> h, EventAction i)
        {
            return this.CreateCore(e, f, g, h, null, null, i, null);
        }

        /// <summary>
        /// Unscoped form of the single-action overload.
        /// </summary>
        public TriggerCommand Create(UniqueId2<Command> e, String f, KeyCombo g, EventAction h)
        {
            return this.CreateCore(e, f, g, UniqueId2<ScopeTag>.Empty, null, null, h, null);
        }
    }
}
