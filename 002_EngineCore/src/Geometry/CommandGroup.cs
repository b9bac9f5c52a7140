/*
 * A command that holds an ordered list of child commands. Children are added only from inside the
 * assembly, and all three enumerators walk that same list in insertion order.
 */
using System.Collections;
using System.Collections.Generic;

namespace Geometry {
    public sealed class CommandGroup : Command, IEnumerable<Command> {
        internal List<Command> children;

        public CommandGroup(UniqueId2<Command> id, string name, UniqueId2<ScopeTag> scope) : base(id, name, scope) { children = new List<Command>(); }
        /// <summary>
        /// There is no duplicate or null check here; CommandManager.Register(parentId, command)
        /// calls this only after it has registered the child by id.
        /// </summary>
        internal void Add(Command command) { children.Add(command); }
        public IEnumerator<Command> EnumerateChildren() { return children.GetEnumerator(); }
        IEnumerator<Command> IEnumerable<Command>.GetEnumerator() { return children.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return children.GetEnumerator(); }
    }
}
