/*
 * Holds a set of command ids and a shared DefaultId, drawn once when the type is first
 * initialized.
 */
namespace Geometry {
    public sealed class CommandIdRegistry {
        private ObjectSet<UniqueId2<Command>> ids = new ObjectSet<UniqueId2<Command>>();

        public static readonly UniqueId2<Placeholder> DefaultId = UniqueId2<Placeholder>.Next();

        public ObjectSet<UniqueId2<Command>> Ids() { return ids; }
    }
}
