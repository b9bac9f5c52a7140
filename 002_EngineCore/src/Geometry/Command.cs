/*
 * Base type for commands: it holds an id, a name and a scope id, all fixed at construction and
 * read back through accessor methods.
 */
namespace Geometry {
    public class Command {
        private UniqueId2<Command> id;
        private string name;
        private UniqueId2<ScopeTag> scope;

        /// <summary>
        /// ErrorChecking is called on the id before any field is assigned.
        /// </summary>
        protected Command(UniqueId2<Command> id, string name, UniqueId2<ScopeTag> scope) {
            id.ErrorChecking();
            this.id = id;
            this.name = name;
            this.scope = scope;
        }
        public UniqueId2<Command> Id() { return id; }
        public string Name() { return name; }
        public UniqueId2<ScopeTag> Scope() { return scope; }
    }
}
