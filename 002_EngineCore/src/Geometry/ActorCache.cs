using System;
using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// An entity made by an ActorCache. It stays cached while locked; its node unlocks it when it lets go.
    /// </summary>
    public sealed class SpawnResult
    {
        private readonly UniqueId2<SpawnResult> id;
        private readonly object state;
        private bool locked;

        public SpawnResult(UniqueId2<SpawnResult> id, object state)
        {
            this.id = id;
            this.state = state;
        }

        public UniqueId2<SpawnResult> Id() { return id; }

        public bool IsLocked() { return locked; }

        public void SetLocked(bool value) { locked = value; }
    }

    /// <summary>
    /// The entities of one layer, by id.
    /// </summary>
    public sealed class ActorCache
    {
        private readonly Dictionary<UniqueId2<SpawnResult>, SpawnResult> entries = new Dictionary<UniqueId2<SpawnResult>, SpawnResult>();

        /// <summary>
        /// Returns the cached entity of the id, or makes it; either way it is locked and handed to the parent node.
        /// </summary>
        public SpawnResult Create(UniqueId2<SpawnResult> id, Node parent, object state)
        {
            SpawnResult result;
            if (!entries.TryGetValue(id, out result))
            {
                result = new SpawnResult(id, state);
                entries.Add(id, result);
            }

            result.SetLocked(true);
            if (parent != null)
                parent.AddResource(result);
            return result;
        }

        /// <summary>
        /// Drops the entities nobody holds any more.
        /// </summary>
        public void Advance()
        {
            List<UniqueId2<SpawnResult>> released = null;
            foreach (KeyValuePair<UniqueId2<SpawnResult>, SpawnResult> entry in entries)
            {
                if (entry.Value.IsLocked())
                    continue;
                if (released == null)
                    released = new List<UniqueId2<SpawnResult>>();
                released.Add(entry.Key);
            }

            if (released != null)
                for (int i = 0; i < released.Count; i++)
                    entries.Remove(released[i]);
        }
    }

    /// <summary>
    /// The entity caches of a scene, by layer.
    /// </summary>
    public sealed class ValueCache
    {
        private readonly Dictionary<uint, ActorCache> caches = new Dictionary<uint, ActorCache>();
        public void Add(uint key, ActorCache cache)
        {
            caches.Add(key, cache);
        }

        public object Find(uint key)
        {
            ActorCache cache;
            return caches.TryGetValue(key, out cache) ? cache : null;
        }

        /// <summary>
        /// At each tick, drops the released entities of every cache.
        /// </summary>
        public void Advance(Tick tick)
        {
            foreach (ActorCache cache in caches.Values)
                cache.Advance();
        }
    }
}
