/*
 * Runs a scene of actors kept in the static SpatialIndex<Actor>, with a background worker that
 * StartBehavior registers and a public syncRoot monitor guarding changes to actors. Each time the
 * worker is signalled and the scene is not paused, it advances the shared tick. SignalWaitHandles
 * then advances this scene's tick and caches, flushes the PhasedDispatcher phases, drains actions
 * queued through QueueAction and sets every registered wait handle. Activation, deactivation,
 * reparenting and culling change actors inside the syncRoot lock, and the ActorActivated and
 * ActorDeactivated events are raised only after the lock is released. Entity creation goes through
 * one ActorCache per Layer, held in a ValueCache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Geometry {
    public sealed class ActorScene : IBodyProvider {
        #region Properties and Fields

        #region Private

        /// <summary>
        /// Extent passed with a zero centre to build the bounds given to the spatial index in the
        /// constructor.
        /// </summary>
        const float WORKSPACE                                   = 65536.0f;
        /// <summary>
        /// Length of each slot buffer below and the query buffer size given to the spatial index;
        /// the emitter and visible slot lists filled in CullActors must fit in it.
        /// </summary>
        const int   QUERY_BUFFER_SIZE                           = 2000;

        ThreadWorker _worker;
        /// <summary>
        /// Set by StopBehavior, cleared by StartBehavior, and checked by RunWorker each time its
        /// wait returns.
        /// </summary>
        bool _stopRequested;
        bool _isRunning;
        /// <summary>
        /// While set, signalled passes of RunWorker do nothing, so neither tick advances and no
        /// phases run.
        /// </summary>
        bool _isPaused;
        BoundingFrustum _cullFrustum;
        Emitter _cullEmitter;
        int _cullIndex;
        /// <summary>
        /// Number of slots queued in _freeSlots during one CullActors pass; it is reset to zero
        /// before the lock is released.
        /// </summary>
        int _freeCount;
        int _queryCount;
        System.Collections.Generic.List<EventWaitHandle> _behaviorCompleteHandles = new System.Collections.Generic.List<EventWaitHandle>();
        readonly Dictionary<UniqueId2<Node>, Node> _nodes = new Dictionary<UniqueId2<Node>, Node>();
        ValueCache _caches = new ValueCache();
        /// <summary>
        /// Amount each worker pass adds to the static shared tick; the per-scene _currentTick steps
        /// by Tick.Increment instead.
        /// </summary>
        readonly TickInterval _tickInterval = new TickInterval(15L);
        Tick _currentTick = new Tick(1ul);
        WorkerRegistry _workers = new WorkerRegistry();
        PhasedDispatcher _dispatcher = new PhasedDispatcher();
        /// <summary>
        /// Any thread adds work here under a lock on this set; RunPhases copies each batch into
        /// _runningActions so it can run the items with that lock released.
        /// </summary>
        readonly ObjectSet<WorkItem> _pendingActions = new ObjectSet<WorkItem>();
        readonly List<WorkItem> _runningActions = new List<WorkItem>();
        /// <summary>
        /// Scratch buffers reused on every CullActors call; they are filled and read only while
        /// syncRoot is held.
        /// </summary>
        readonly ushort[] _freeSlots = new ushort[QUERY_BUFFER_SIZE];
        ushort[] _visibleSlots = new ushort[QUERY_BUFFER_SIZE];
        ushort[] _emitterSlots = new ushort[QUERY_BUFFER_SIZE];
        #endregion

        #region Public
        /// <summary>
        /// Monitor object behind EnterLock and ExitLock; because it is public, callers can lock it
        /// directly and exclude the actor methods below.
        /// </summary>
        public readonly object syncRoot = new object();

        public event ActorAction ActorActivated;
        public event ActorAction ActorDeactivated;

        /// <summary>
        /// Values are cast to uint and used as cache keys in GetOrCreateCache, so each distinct
        /// value gets its own ActorCache.
        /// </summary>
        public enum Layer {
            None = 0,
            Static = 1,
            Dynamic = 10,
            Hidden = 142,
        }

        public delegate void WorkItem();

        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor default
        /// </summary>
        public ActorScene() {
            // The index is static, so every new scene calls Initialize again on the one index that
            // all scenes share.
            var bounds = AABox2.FromCenterAndExtents(Vector2.Zero, WORKSPACE);
            SpatialIndex<Actor>.Initialize(1000, QUERY_BUFFER_SIZE, ref bounds, 2, 16f);
        }
        #endregion

        #region Thread management Methods
        /// <summary>
        /// Static, so all scenes share it; each RunWorker pass of any running scene adds
        /// _tickInterval to it.
        /// </summary>
        static Tick _sharedTick = new Tick(1ul);
        /// <summary>
        /// Gets the set of threads started by the scene
        /// </summary>
        static System.Collections.Generic.List<Thread> _threadList = new System.Collections.Generic.List<Thread>();

        /// <summary>
        /// Nodes are keyed by nullHandle; adding a handle that is already present replaces the
        /// earlier node, and GetNode throws KeyNotFoundException for an unknown handle.
        /// </summary>
        void AddNode(Node node) {
            _nodes[node.nullHandle] = node;
        }
        void RemoveNode(Node node) {
            _nodes.Remove(node.nullHandle);
        }
        Node GetNode(UniqueId2<Node> reference) {
            return _nodes[reference];
        }

        public Tick CurrentTick {
            get { return _currentTick; }
        }

        public static Tick SharedTick {
            get { return _sharedTick; }
        }

        public bool IsRunning {
            // Turns false as soon as StopBehavior sets the flag, even before the worker loop has
            // exited.
            get { return _isRunning && !_stopRequested; }
        }

        public bool IsPaused {
            get { return _isPaused; }
            set { _isPaused = value; }
        }

        public bool IsStarted {
            get { return _isRunning; }
            // Setting true calls StartBehavior only when the scene is not already running; setting
            // false clears _isRunning before StopBehavior, so IsStarted reads false at once.
            set {
                if (value) {
                    if (_isRunning)
                        return;

                    StartBehavior();
                    _isRunning = true;
                }
                else {
                    if (!_isRunning)
                        return; // No need to force this again, we don't even run

                    _isRunning = false;
                    StopBehavior();
                }
            }
        }

        /// <summary>
        /// Gets the threads running in the scene
        /// </summary>
        public static IEnumerable<Thread> BehaviorThreads {
            get { return _threadList; }
        }

        /// <summary>
        /// Throws a plain Exception on every call.
        /// </summary>
        public static void Fail() {
            throw new Exception();
        }

        #region Thread verification methods
        /// <summary>
        /// Requires that the caller be the thread running this object
        /// </summary>
        public void AssertOnBehaviorThread() {
            Thread current = Thread.CurrentThread;
            // Needs StartBehavior to have run first, since _worker is assigned only there.
            Guard.Assert(_worker.GetThread() == current);
        }

        void LogMessage(string text) {
            TraceLog.Debug(text);
        }

        #endregion

        #region Thread entry/exit points

        public void StartBehavior() {
            // Verify that we haven't previously run through this path already,
            // if we have, we will silently fall outside.
            if (_isRunning)
                return;
            // Flags are set before the worker is registered, so a second call returns early and
            // the new worker starts with no stop request left over.
            _isRunning = true;
            _stopRequested = false;

            LogMessage("Starting Actor Behavior Thread");

            // Registers RunWorker as the body of the worker and records its thread in the static
            // list that all scenes share.
            _worker = _workers.AddWorker("Scene", new ParametersAction(RunWorker), null, 0, ActorState.Jumping);

            _threadList.Add(_worker.GetThread());
        }

        public void StopBehavior() {
            // Only raises the flag; RunWorker sees it after its next wait returns and clears
            // _isRunning when it exits.
            _stopRequested = true;
            _workers.StartAll();
        }

        public bool HasPendingWork {
            get {
                return _workers.AllComplete();
            }
        }
        #endregion

        public void FlushBehavior() {
            // Needs a started scene, because _worker is null before StartBehavior.
            _worker.Enqueue();
        }

        private void RunWorker(WorkItemArgs args) {
            // Each pass blocks on the signal carried by args. A stop request seen after waking
            // ends the loop with no final tick, and a paused scene goes back to waiting.
            while (!_stopRequested) {
                args.GetValue().AwaitSignal();
                if (_stopRequested)
                    break;
                if (_isPaused)
                    continue;

                // The shared tick moves first; SignalWaitHandles then handles this scene's own
                // tick, its phases and the handle notifications.
                _sharedTick = Geometry.Tick.Add(_sharedTick, _tickInterval);
                SignalWaitHandles();
            }
            _isRunning = false;
        }

        public void EnterLock() {
            // Calls must be paired with ExitLock on the same thread; Monitor.Exit throws
            // SynchronizationLockException when the caller does not hold syncRoot.
            Monitor.Enter(syncRoot);
        }

        public void ExitLock() {
            Monitor.Exit(syncRoot);
        }

        public void AddWaitHandle(EventWaitHandle handle) {
            // The handle list has its own lock, separate from syncRoot, so registering a handle
            // does not wait on actor work.
            lock (_behaviorCompleteHandles) {
                _behaviorCompleteHandles.Add(handle);
            }
        }
        public void RemoveWaitHandle(EventWaitHandle handle) {
            lock (_behaviorCompleteHandles) {
                bool success = _behaviorCompleteHandles.Remove(handle);
            }
        }

        #endregion

        #region Actor procedures
        public int ActorCount {
            get { return SpatialIndex<Actor>.ItemCount(); }
        }

        private void ValidateActor(ActorScene scene, Actor actor) {
            Guard.NotNull(scene);
            Guard.NotNull(actor);
            actor.CheckSpatialIndex();
        }

        public void ActivateActor(Actor actor) {
            Guard.NotNull(actor);
            EnterLock();
            // The suspended flag and the slot allocation change inside the lock; the event is
            // raised after ExitLock, so handlers run without holding syncRoot.
            actor.IsSuspended = true;
            actor.AllocateSlot();
            ExitLock();
            if (ActorActivated != null)
                ActorActivated(actor);
        }

        public void ScheduleActivation(Actor actor) {
            // Activation is deferred until RunPhases next drains queued actions.
            QueueAction(() => ActivateActor(actor));
        }

        private void DeactivateAll() {
            EnterLock();
            // The index contents are copied first, so the loop and the later event pass both work
            // on one fixed list even if FreeSlot alters the index.
            List<Actor> actors = new List<Actor>(SpatialIndex<Actor>.AllItems());
            foreach (Actor actor in actors) {
                actor.IsSuspended = false;
                // Only actors whose AttachDepth2 is zero lose their slot; the others are
                // unsuspended but keep it.
                if (actor.AttachDepth2 == 0u)
                    actor.FreeSlot();
            }
            ExitLock();
            if (ActorDeactivated != null) {
                foreach (Actor actor in actors)
                    ActorDeactivated(actor);
            }
        }

        public void DeactivateActor(Actor actor) {
            Guard.NotNull(actor);
            // Unlike ActivateActor, this method clears the suspended flag before it takes the
            // lock.
            actor.IsSuspended = false;
            EnterLock();
            if (actor.AttachDepth2 == 0u)
                actor.FreeSlot();
            ExitLock();
            if (ActorDeactivated != null)
                ActorDeactivated(actor);
        }

        public void ReparentActor(Actor parent, Actor child) {
            Guard.NotNull(parent);
            Guard.NotNull(child);
            EnterLock();
            parent.AddChild(child);
            ExitLock();
        }

        public void DestroyActor(Actor actor) {
            Guard.NotNull(actor);
            EnterLock();
            actor.DetachFromParent();
            ExitLock();
        }
        #endregion

        #region Phase processing
        public PhasedDispatcher Body {
            get { return _dispatcher; }
        }

        private void RunPhases() {
            // Phases are flushed in a fixed order, with the spatial index statistics invoked
            // between Update and Render.
            _dispatcher.FlushPhase(PhasedDispatcher.Phase.Setup);
            _dispatcher.FlushPhase(PhasedDispatcher.Phase.Load);
            _dispatcher.FlushPhase(PhasedDispatcher.Phase.Update);
            SpatialIndex<Actor>.Stats.InvokeAll();
            _dispatcher.FlushPhase(PhasedDispatcher.Phase.Render);
            _dispatcher.FlushPhase(PhasedDispatcher.Phase.PostRender);
            _dispatcher.FlushPhase(PhasedDispatcher.Phase.Flush);

            // Queued actions are drained in rounds. Each round moves everything pending into
            // _runningActions under the lock, runs it after the lock is released and then reads
            // the count again. Actions queued in the meantime, including those queued by running
            // actions, run in the next round, and the loop ends only after a round leaves nothing
            // queued.
            int pending;
            lock (_pendingActions) {
                pending = _pendingActions.Count;
            }
            while (pending > 0) {
                lock (_pendingActions) {
                    int newActions = _runningActions.Count + _pendingActions.Count;
                    // Example: with an empty running list and 25 pending actions, newActions is
                    // 25; if capacity was below that, it becomes 35 before AddRange.
                    if (_runningActions.Capacity < newActions)
                        _runningActions.Capacity = newActions + 10;
                    _runningActions.AddRange(_pendingActions);
                    _pendingActions.Clear();
                }

                for (int i = 0; i < _runningActions.Count; i++)
                    _runningActions[i]();
                _runningActions.Clear();
                lock (_pendingActions) {
                    pending = _pendingActions.Count;
                }
            }

            // The dispatcher's own pending changes are applied only after all queued actions have
            // run.
            _dispatcher.ApplyPending();
        }

        public void QueueAction(WorkItem action) {
            lock (_pendingActions) {
                _pendingActions.Add(action);
            }
        }

        public void SignalWaitHandles() {
            // The scene tick steps once per call, and the caches are advanced to it before any
            // phase runs.
            _currentTick = Geometry.Tick.Increment(_currentTick);
            _caches.Advance(_currentTick);
            RunPhases();
            // Count is read without the lock as a shortcut; the handles themselves are set under
            // the list's lock.
            if (_behaviorCompleteHandles.Count > 0) {
                lock (_behaviorCompleteHandles) {
                    for (int i = 0; i < _behaviorCompleteHandles.Count; i++)
                        _behaviorCompleteHandles[i].Set();
                }
            }
        }
        #endregion

        #region Emitters and culling
        public void UpdateActors(Emitter emitter) {
            EnterLock();
            // Detaches every indexed actor from the emitter, not only the ones it reaches.
            foreach (Actor actor in SpatialIndex<Actor>.AllItems())
                actor.Detach(emitter);
            ExitLock();
        }

        public void CullActors(Emitter emitter, ref BoundingFrustum frustum) {
            EnterLock();
            _cullFrustum = frustum;
            _cullEmitter = emitter;
            _cullIndex = 0;
            _cullEmitter = null;
            _queryCount = 0;
            // Fills _visibleSlots with the slots inside the frustum and sorts them so the merge
            // below can compare them with the sorted emitter slots.
            SpatialIndex<Actor>.Query(ref frustum, _visibleSlots, ref _queryCount);
            Array.Sort(_visibleSlots, 0, _queryCount);

            int emitted = 0;
            // The emitter must yield no more than QUERY_BUFFER_SIZE indices, or they will not fit
            // in _emitterSlots.
            foreach (ushort index in emitter.Indices())
                _emitterSlots[emitted++] = index;
            Array.Sort(_emitterSlots, 0, emitted);

            // Merge walk over the two sorted lists: for each emitter slot, visible moves past
            // smaller visible slots, and an equal slot is skipped here. Example: emitter {2,5,9}
            // and visible {5,7} give 2 handled, 5 skipped, and 9 handled once visible has run past
            // the end.
            int visible = 0;
            for (int k = 0; k < emitted; k++) {
                ushort slot = _emitterSlots[k];
                while (visible < _queryCount && _visibleSlots[visible] < slot)
                    visible++;
                if (visible < _queryCount && _visibleSlots[visible] == slot)
                    continue;

                Actor actor = SpatialIndex<Actor>.Get(slot);
                actor.Detach(emitter);
                // Freeing is deferred to the final loop; a slot is queued only when its actor is
                // not suspended and AttachDepth2 is zero.
                if (!actor.IsSuspended && actor.AttachDepth2 == 0u)
                    _freeSlots[_freeCount++] = actor.Slot;
            }

            // Every visible actor is also detached from the emitter, and its slot is queued under
            // the same condition.
            for (int i = 0; i < _queryCount; i++) {
                ushort slot = _visibleSlots[i];
                Actor actor = SpatialIndex<Actor>.Get(slot);
                actor.Detach(emitter);
                if (!actor.IsSuspended && actor.AttachDepth2 == 0u)
                    _freeSlots[_freeCount++] = slot;
            }

            for (int i = 0; i < _freeCount; i++) {
                Actor actor;
                // TryGet skips any queued slot that no longer resolves to an actor.
                if (SpatialIndex<Actor>.TryGet(_freeSlots[i], out actor))
                    actor.FreeSlot();
            }
            _freeCount = 0;
            ExitLock();
        }
        #endregion

        #region Entities

        public ActorCache GetOrCreateCache(Layer layer) {
            // Looks up the cache by the layer's numeric value; on a miss it creates and stores a
            // new ActorCache, so later calls for that layer return the same instance.
            ActorCache cache = (ActorCache)_caches.Find((uint)layer);
            if (cache == null) {
                cache = new ActorCache();
                _caches.Add((uint)layer, cache);
            }
            return cache;
        }

        public SpawnResult CreateEntity(Layer layer, UniqueId2<SpawnResult> id, Node parent, object state) {
            ActorCache cache = GetOrCreateCache(layer);
            return cache.Create(id, parent, state);
        }

        public void Tick() {
            // Each call deactivates every actor in the spatial index through DeactivateAll.
            DeactivateAll();
        }

        #endregion
    }
}
