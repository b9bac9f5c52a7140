/*
 * Keeps a dictionary of commands keyed by id, alongside a tree that starts at a fixed root group.
 * Commands are registered either flat or under a parent group. They can be looked up by id one at
 * a time or in batches. Input is dispatched by id to TriggerCommand instances, and their
 * HandleInput result is passed back to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Geometry {
    [DefaultMemberAttribute("Item")]
    public sealed class CommandManager : IEnumerable<Command> {
        /// <summary>
        /// The root group is never put in the dictionary, so lookups and enumeration by id never
        /// include it; rootId is static, so it is set before any instance exists.
        /// </summary>
        private CommandGroup root = new CommandGroup(rootId, "Root", UniqueId2<ScopeTag>.Empty);
        private Dictionary<UniqueId2<Command>, Command> commands = new Dictionary<UniqueId2<Command>, Command>();
        private static UniqueId2<Command> rootId = UniqueId2<Command>.Next();

        public static UniqueId2<Command> RootId() { return rootId; }
        public CommandGroup Root() { return root; }
        /// <summary>
        /// A duplicate id throws and leaves the existing entry in place.
        /// </summary>
        public void Register(Command command) { if (commands.ContainsKey(command.Id())) throw new ArgumentException("Command has the same id as an existing command in this manager."); commands[command.Id()] = command; }

        /// <summary>
        /// The child is registered before it is attached, so a duplicate id throws before the group
        /// changes; a parent that is not a CommandGroup throws InvalidCastException.
        /// </summary>
        public void Register(UniqueId2<Command> parentId, Command command) { Command parent; CommandGroup group; if (parentId.Equals(rootId)) group = root; else { if (!commands.TryGetValue(parentId, out parent)) throw new ArgumentException("Parent command not found in this manager."); group = (CommandGroup)parent; } Register(command); group.Add(command); }

        IEnumerator IEnumerable.GetEnumerator() { return commands.Values.GetEnumerator(); }
        IEnumerator<Command> IEnumerable<Command>.GetEnumerator() { return commands.Values.GetEnumerator(); }
        public Command GetCommand(UniqueId2<Command> id) { return commands[id]; }
        public bool Contains(UniqueId2<Command> id) { return commands.ContainsKey(id); }
        public bool TryGetCommand(UniqueId2<Command> id, out Command command) { return commands.TryGetValue(id, out command); }
        /// <summary>
        /// Unknown ids are skipped and repeated ids give repeated entries; found is null and the
        /// result is false only when no id matched.
        /// </summary>
        public bool TryGetCommands(IEnumerable<UniqueId2<Command>> ids, InputEventArgs args, out IEnumerable<Command> found) { List<Command> result = new List<Command>(); foreach (UniqueId2<Command> id in ids) { Command command; if (!commands.TryGetValue(id, out command)) continue; result.Add(command); } if (result.Count > 0) { found = result; return true; } found = null; return false; }
        /// <summary>
        /// Returns false for an unknown id or for a command that is not a TriggerCommand.
        /// </summary>
        public bool DispatchInput(UniqueId2<Command> id, InputEventArgs args) { Command command; if (!commands.TryGetValue(id, out command)) return false; if (command is TriggerCommand triggerCommand) return triggerCommand.HandleInput(args); return false; }
    }
}
