/*
 * Keeps a node in a transform hierarchy with a local and world matrix, a bounding sphere, an
 * optional shape, child actors and attached producers. Changing the local transform does not
 * recompute it at once. It subscribes a deferred update with SpatialIndex<Actor>.Stats, keyed by
 * the node's depth, when the actor holds a slot; otherwise the request climbs to the nearest
 * ancestor that has one. That update multiplies local by parent world, refreshes the bounds and
 * the spatial index entry, and forces the same on every child. Detach and Attach, driven by an
 * Emitter, retest visibility and add or remove the actor, its shape and its producers. A static
 * set gathers actors with completion callbacks, which InvokeCompletionCallbacks runs together.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public sealed class Actor : IProducer
    {
        /// <summary>
        /// Per-instance identifier; ToString builds the name from it.
        /// </summary>
        public readonly UniqueId2<Actor> Id = UniqueId2<Actor>.Next();
        public static readonly UniqueId2<Placeholder> Ids = UniqueId2<Placeholder>.Next();
        /// <summary>
        /// Public field: writing it directly skips the cache invalidation and update scheduling
        /// that SetLocalTransform and SetTransformData perform.
        /// </summary>
        public Matrix LocalTransform;
        /// <summary>
        /// Set only by UpdateTransform to LocalTransform times the parent's world; children read it
        /// by ref when their own scheduled update runs, so it stays identity until the first
        /// update.
        /// </summary>
        public Matrix WorldTransform = Matrix.Identity;
        private Matrix spareTransform;
        private Matrix cachedTransform;
        /// <summary>
        /// When true, ApplyShapeTransform multiplies cachedTransform ahead of WorldTransform before
        /// handing the result to the shape.
        /// </summary>
        public bool HasCachedTransform;
        private bool transformCacheValid;
        private bool boundsCacheValid;
        private float radiusOffset;
        private float totalRadius;
        /// <summary>
        /// The centre follows the translation row of the transform and the radius comes from the
        /// shape; the 0.001 radius holds until a shape supplies one.
        /// </summary>
        private BoundingSphere localBounds = new BoundingSphere(new Vector3(0F, 0F, 0F), 0.001F);
        /// <summary>
        /// Copied from localBounds only when the two differ beyond tolerance, and used for the
        /// emitter intersection test in Detach.
        /// </summary>
        private BoundingSphere worldBounds;
        /// <summary>
        /// True when the last UpdateWorldBounds found the sphere unchanged; false forces a
        /// visibility retest in Detach and lets Clear fire the culled handlers.
        /// </summary>
        private bool boundsStable;
        private bool isVisible;
        private Actor parent;
        private List<Actor> children;
        private List<IProducer> producers;
        private SpatialElement shape;
        private VisibilityHandler visibilityChanged;
        private ActorAction culled;
        private ProducerAction produced;
        /// <summary>
        /// Built once in every constructor so Attach registers and Replace unregisters the same
        /// delegate instance with the emitter.
        /// </summary>
        private readonly ConsumerAction detachAction;
        private ColliderFactory colliderFactory;
        /// <summary>
        /// IdPool.NoId means the actor is not in SpatialIndex&lt;Actor&gt;; ScheduleUpdate,
        /// UpdateTransform and FreeSlot branch on it, and Priority returns it.
        /// </summary>
        public ushort Slot = IdPool.NoId;
        /// <summary>
        /// Guards against subscribing twice; scheduledDepth keeps the depth used to subscribe so
        /// FreeSlot can unsubscribe with the same key.
        /// </summary>
        private bool updateScheduled;
        private int scheduledDepth;
        private PriorityActionQueue.Callback updateCallback;
        /// <summary>
        /// Emitter tick at the last visibility test; a newer tick from the emitter triggers a
        /// retest.
        /// </summary>
        private Tick lastTick = default(Tick);
        private bool isActive;
        private List<Action<Actor>> completionCallbacks;
        /// <summary>
        /// Shared by all actors and also the lock object for every actor's completionCallbacks
        /// list.
        /// </summary>
        private static ObjectSet<Actor> pendingCompletion = new ObjectSet<Actor>();
        /// <summary>
        /// Raised by each first Attach and lowered by Replace; the visible-true notification fires
        /// only when it is zero.
        /// </summary>
        public uint AttachDepth;
        private bool isSuspended;

        /// <summary>
        /// No shape, so RefreshRadius is not called and the bounds keep the initial centre and
        /// radius until an update.
        /// </summary>
        public Actor(Matrix transform)
        {
            this.detachAction = new ConsumerAction(this.Detach);
            this.LocalTransform = transform;
        }

        /// <summary>
        /// RefreshRadius takes the radius from the shape and seeds worldBounds from localBounds.
        /// </summary>
        public Actor(Matrix transform, SpatialElement element)
        {
            this.detachAction = new ConsumerAction(this.Detach);
            this.shape = element;
            this.LocalTransform = transform;
            this.RefreshRadius();
        }

        public Actor(SpatialElement element)
        {
            this.detachAction = new ConsumerAction(this.Detach);
            this.shape = element;
            this.LocalTransform = Matrix.Identity;
            this.RefreshRadius();
        }

        /// <summary>
        /// The shape is not built here; Detach calls the factory the first time it runs with no
        /// shape.
        /// </summary>
        public Actor(ref Matrix transform, ColliderFactory factory)
        {
            this.detachAction = new ConsumerAction(this.Detach);
            this.LocalTransform = transform;
            this.colliderFactory = factory;
        }

        public Actor(ColliderFactory factory)
        {
            this.detachAction = new ConsumerAction(this.Detach);
            this.LocalTransform = Matrix.Identity;
            this.colliderFactory = factory;
        }

        public override string ToString()
        {
            return "Actor_" + this.Id.ToString();
        }

        public Actor Parent
        {
            get
            {
                return this.parent;
            }

            set
            {
                this.parent = value;
            }
        }

        /// <summary>
        /// Returns this for a root; otherwise follows Parent links until one is null.
        /// </summary>
        public Actor GetRoot
        {
            get
            {
                Actor root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }

                return root;
            }
        }

        /// <summary>
        /// The translation row is copied into the bounds centre straight away, so the sphere moves
        /// before the deferred update runs; a translation of (5, 0, -2) puts the centre at (5, 0,
        /// -2).
        /// </summary>
        public void SetLocalTransform(ref Matrix transform)
        {
            this.LocalTransform = transform;
            this.transformCacheValid = false;
            this.boundsCacheValid = false;
            this.localBounds.Center.X = transform.M41;
            this.localBounds.Center.Y = transform.M42;
            this.localBounds.Center.Z = transform.M43;
            this.ScheduleUpdate();
        }

        /// <summary>
        /// Maps a 2D affine onto the XZ plane: M11 and M12 go to M11 and M13, M21 and M22 to M31
        /// and M33, and the offsets to M41 and M43; the Y row and column are left as they were.
        /// Offsets (3, 4) give a centre X of 3 and Z of 4 with Y unchanged.
        /// </summary>
        public void SetTransformData(ref AffineMatrix data)
        {
            this.LocalTransform.M11 = data.M11;
            this.LocalTransform.M13 = data.M12;
            this.LocalTransform.M31 = data.M21;
            this.LocalTransform.M33 = data.M22;
            this.LocalTransform.M41 = data.OffsetX;
            this.LocalTransform.M43 = data.OffsetY;
            this.localBounds.Center.X = data.OffsetX;
            this.localBounds.Center.Z = data.OffsetY;
            this.transformCacheValid = false;
            this.boundsCacheValid = false;
            this.ScheduleUpdate();
        }

        /// <summary>
        /// Added to the parent's TotalRadius in UpdateTransform; setting it does not schedule an
        /// update.
        /// </summary>
        public float RadiusOffset
        {
            get
            {
                return this.radiusOffset;
            }

            set
            {
                this.radiusOffset = value;
            }
        }

        /// <summary>
        /// Sum of radiusOffset along the ancestor chain as of the last update: parent total 2 and
        /// offset 0.5 give 2.5. Passed with the shape to emitter.Add.
        /// </summary>
        public float TotalRadius
        {
            get
            {
                return this.totalRadius;
            }
        }

        public BoundingSphere LocalBounds
        {
            get
            {
                return this.localBounds;
            }
        }

        public BoundingSphere WorldBounds
        {
            get
            {
                return this.worldBounds;
            }
        }

        public SpatialElement Shape
        {
            get
            {
                return this.shape;
            }
        }

        /// <summary>
        /// Compare-exchange loop: combines the handler with a snapshot of the field and retries if
        /// another thread swapped the field in between, so concurrent adds are not lost. The other
        /// add and remove methods use the same pattern.
        /// </summary>
        public void AddVisibilityChanged(VisibilityHandler handler)
        {
            VisibilityHandler current = this.visibilityChanged;
            VisibilityHandler expected;
            do
            {
                expected = current;
                VisibilityHandler combined = (VisibilityHandler)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.visibilityChanged, combined, expected);
            }
            while ((object)current != (object)expected);
        }

        public void RemoveVisibilityChanged(VisibilityHandler handler)
        {
            VisibilityHandler current = this.visibilityChanged;
            VisibilityHandler expected;
            do
            {
                expected = current;
                VisibilityHandler reduced = (VisibilityHandler)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.visibilityChanged, reduced, expected);
            }
            while ((object)current != (object)expected);
        }

        public void AddCulledHandler(ActorAction handler)
        {
            ActorAction current = this.culled;
            ActorAction expected;
            do
            {
                expected = current;
                ActorAction combined = (ActorAction)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.culled, combined, expected);
            }
            while ((object)current != (object)expected);
        }

        public void RemoveCulledHandler(ActorAction handler)
        {
            ActorAction current = this.culled;
            ActorAction expected;
            do
            {
                expected = current;
                ActorAction reduced = (ActorAction)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.culled, reduced, expected);
            }
            while ((object)current != (object)expected);
        }

        private void AddProduced(ProducerAction handler)
        {
            ProducerAction current = this.produced;
            ProducerAction expected;
            do
            {
                expected = current;
                ProducerAction combined = (ProducerAction)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.produced, combined, expected);
            }
            while ((object)current != (object)expected);
        }

        private void RemoveProduced(ProducerAction handler)
        {
            ProducerAction current = this.produced;
            ProducerAction expected;
            do
            {
                expected = current;
                ProducerAction reduced = (ProducerAction)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref this.produced, reduced, expected);
            }
            while ((object)current != (object)expected);
        }

        /// <summary>
        /// Raised with this actor at the end of every UpdateTransform that does work.
        /// </summary>
        public event ProducerAction Produced
        {
            add { this.AddProduced(value); }
            remove { this.RemoveProduced(value); }
        }

        public void AddProducedHandler(ProducerAction handler)
        {
            this.AddProduced(handler);
        }

        public void RemoveProducedHandler(ProducerAction handler)
        {
            this.RemoveProduced(handler);
        }

        /// <summary>
        /// Requires a parent; the parent's RemoveChild clears the link.
        /// </summary>
        public void DetachFromParent()
        {
            this.Parent.RemoveChild(this);
        }

        /// <summary>
        /// The list is created on first use. No update is scheduled here, so the child's
        /// WorldTransform changes on the parent's next UpdateTransform.
        /// </summary>
        public void AddChild(Actor child)
        {
            if (this.children == null)
            {
                this.children = new List<Actor>();
            }

            this.children.Add(child);
            child.Parent = this;
        }

        /// <summary>
        /// The list goes back to null when it empties, so elsewhere a null list means no children;
        /// the parent must already hold a children list.
        /// </summary>
        public void RemoveChild(Actor child)
        {
            child.Parent = null;
            this.children.Remove(child);
            if (this.children.Count == 0)
            {
                this.children = null;
            }

            child.Parent = null;
        }

        /// <summary>
        /// Producers receive the Attach, Detach and Replace calls forwarded by this actor;
        /// RefreshRadius reads only the shape, so producers do not change the radius.
        /// </summary>
        public void AddChild(IProducer producer)
        {
            if (this.producers == null)
            {
                this.producers = new List<IProducer>();
            }

            this.producers.Add(producer);
            this.RefreshRadius();
        }

        public void RemoveChild(IProducer producer)
        {
            this.producers.Remove(producer);
            if (this.producers.Count == 0)
            {
                this.producers = null;
            }

            this.RefreshRadius();
        }

        /// <summary>
        /// Without a shape this does nothing; with one the radius is the shape's GetDepthBias
        /// result.
        /// </summary>
        private void RefreshRadius()
        {
            if (this.shape != null)
            {
                this.localBounds.Radius = this.shape.GetDepthBias();
                this.UpdateWorldBounds();
            }
        }

        /// <summary>
        /// The slot must be free; registers the local bounds in the spatial index and schedules the
        /// first update so the world transform gets computed.
        /// </summary>
        public void AllocateSlot()
        {
            Guard.Assert(
                this.Slot == IdPool.NoId);
            this.Slot = SpatialIndex<Actor>.
                Add(this, ref this.localBounds);
            this.ScheduleUpdate();
        }

        /// <summary>
        /// Runs under the index's SyncRoot lock; cancels a pending subscription with the depth used
        /// to make it, then frees the slot. Once Slot is NoId, further calls do nothing.
        /// </summary>
        public void FreeSlot()
        {
            lock (SpatialIndex<Actor>.SyncRoot)
            {
                if (this.Slot != IdPool.NoId)
                {
                    if (this.updateScheduled)
                    {
                        SpatialIndex<Actor>.Stats.
                            Unsubscribe(this.scheduledDepth, this.updateCallback);
                        this.updateScheduled = false;
                    }

                    SpatialIndex<Actor>.Remove(this.Slot);
                    this.Slot = IdPool.NoId;
                }
            }
        }

        /// <summary>
        /// Pushes the current bounds into the index without waiting for a scheduled update.
        /// </summary>
        public void CheckSpatialIndex()
        {
            SpatialIndex<Actor>.
                Update(this.Slot, ref this.localBounds);
        }

        /// <summary>
        /// Only actors with a slot subscribe. An actor without one passes the request up the parent
        /// chain, and the nearest ancestor with a slot updates the whole subtree, since
        /// UpdateTransform forces its children. If no ancestor has a slot, nothing is scheduled.
        /// </summary>
        private void ScheduleUpdate()
        {
            if (this.updateScheduled)
            {
                return;
            }

            if (this.Slot != IdPool.NoId)
            {
                if (this.updateCallback == null)
                {
                    this.updateCallback =
                        new PriorityActionQueue.Callback(
                            this.OnScheduledUpdate);
                }

                this.scheduledDepth = this.ComputeDepth();
                SpatialIndex<Actor>.Stats.
                    Subscribe(this.scheduledDepth, this.updateCallback);
                this.updateScheduled = true;
                return;
            }

            if (this.Parent != null)
            {
                this.Parent.ScheduleUpdate();
            }
        }

        /// <summary>
        /// Counts ancestors: a root gives 0, its child 1, a grandchild 2. The result is the key
        /// passed to Subscribe and Unsubscribe.
        /// </summary>
        private int ComputeDepth()
        {
            int depth = 0;
            for (Actor ancestor = this.Parent; ancestor != null; ancestor = ancestor.Parent)
            {
                depth++;
            }

            return depth;
        }

        /// <summary>
        /// Uses the parent's current world matrix, or identity for a root. Force is false, so if a
        /// forced pass from an ancestor already cleared updateScheduled, this call does nothing.
        /// </summary>
        private void OnScheduledUpdate()
        {
            if (this.Parent != null)
            {
                this.UpdateTransform(ref this.Parent.WorldTransform, false);
                return;
            }
            Matrix identity = Matrix.Identity;
            this.UpdateTransform(ref identity, false);
        }

        /// <summary>
        /// Compares the two spheres with the tolerances passed; small jitter leaves worldBounds
        /// unchanged and boundsStable true, so Detach skips the visibility retest.
        /// </summary>
        private void UpdateWorldBounds()
        {
            this.boundsStable =
                PositionScale.NearlySameSphere(ref this.localBounds,
                    ref this.worldBounds, 0.01d, 0.1d);
            if (!this.boundsStable)
            {
                this.worldBounds = this.localBounds;
            }
        }

        /// <summary>
        /// Without force, this runs only while an update is scheduled. Clearing the flag first lets
        /// a Produced handler schedule a fresh update.
        /// </summary>
        private void UpdateTransform(ref Matrix parentWorld, bool force)
        {
            if (!this.updateScheduled && !force)
            {
                return;
            }

            this.updateScheduled = false;
            // Local times parent world: a local translation of (1, 0, 0) under a parent translated
            // by (10, 0, 0) gives M41 = 11.
            Matrix world = this.LocalTransform * parentWorld;
            this.transformCacheValid = false;
            this.WorldTransform = world;
            this.localBounds.Center.X = this.WorldTransform.M41;
            this.localBounds.Center.Y = this.WorldTransform.M42;
            this.localBounds.Center.Z = this.WorldTransform.M43;
            this.UpdateWorldBounds();
            if (this.parent != null)
            {
                this.totalRadius = this.parent.TotalRadius + this.radiusOffset;
            }
            else
            {
                this.totalRadius = this.radiusOffset;
            }

            // Children are forced because their own flag may be clear while their parent's world
            // has just changed.
            if (this.children != null)
            {
                int i = 0;
                while (i < this.children.Count)
                {
                    this.children[i].UpdateTransform(ref world, true);
                    i++;
                }
            }

            // The index entry is updated after the subtree, using the centre just set from the
            // world translation.
            if (this.Slot != IdPool.NoId)
            {
                SpatialIndex<Actor>.
                    Update(this.Slot, ref this.localBounds);
            }

            if (this.produced != null)
            {
                this.produced(this);
            }
        }

        /// <summary>
        /// Callers check that the shape is not null first. The cached matrix comes first in the
        /// product, so it applies before the world transform.
        /// </summary>
        private void ApplyShapeTransform()
        {
            Matrix transform;
            if (this.HasCachedTransform)
            {
                Matrix.Multiply(ref this.cachedTransform, ref this.WorldTransform, out transform);
            }
            else
            {
                transform = this.WorldTransform;
            }

            this.shape.ApplyWorldTransform(ref transform);
        }

        /// <summary>
        /// Fires the culled handlers once per bounds change and then marks the bounds stable; with
        /// no handlers, boundsStable stays false.
        /// </summary>
        public void Clear()
        {
            if (!this.boundsStable)
            {
                if (this.culled != null)
                {
                    this.culled(this);
                    this.boundsStable = true;
                }
            }
        }

        /// <summary>
        /// Registered with the emitter as its state-changed handler. Builds the shape lazily,
        /// retests visibility when needed and attaches or detaches the subtree. A suspended and
        /// visible actor is attached and the call recurses into children and producers; otherwise
        /// an attached actor is replaced and a non-suspended one frees its slot.
        /// </summary>
        public void Detach(Emitter emitter)
        {
            if (this.shape == null)
            {
                if (this.colliderFactory != null)
                {
                    // If the actor is already active, the new shape goes straight to the emitter
                    // with the accumulated radius.
                    this.shape = this.colliderFactory();
                    if (this.shape != null)
                    {
                        this.RefreshRadius();
                        if (this.isActive)
                        {
                            this.ApplyShapeTransform();
                            emitter.Add(this.shape, this.totalRadius);
                        }
                    }
                }
            }

            Tick tick = emitter.OutputEndpoint();
            // Retests when the bounds moved, the emitter is inactive, or its tick is newer than
            // the last test.
            if (!this.boundsStable || !emitter.IsActive() ||
                Tick.Greater(tick, this.lastTick))
            {
                // An infinite radius counts as visible without an intersection test.
                this.isVisible = double.IsInfinity(this.worldBounds.Radius) ||
                                 emitter.Intersects(ref this.worldBounds);
                this.lastTick = tick;
            }

            this.Clear();
            if (this.IsSuspended && this.isVisible)
            {
                this.Attach(emitter);
                if (this.children != null)
                {
                    for (int i = 0; i < this.children.Count; i++)
                    {
                        this.children[i].Detach(emitter);
                    }
                }

                if (this.producers != null)
                {
                    for (int i = 0; i < this.producers.Count; i++)
                    {
                        this.producers[i].Detach(emitter);
                    }
                }
            }
            else
            {
                // AttachDepth above zero means Attach has run, so Replace undoes it.
                if (this.AttachDepth > 0u)
                {
                    this.Replace(emitter);
                }

                if (!this.isSuspended)
                {
                    this.FreeSlot();
                }
            }
        }

        public bool IsActive
        {
            get
            {
                return this.isActive;
            }
        }

        public ushort Priority
        {
            get
            {
                return this.Slot;
            }
        }

        private bool HasSlot
        {
            get
            {
                return this.Slot != IdPool.NoId;
            }
        }

        /// <summary>
        /// Only the first call while inactive registers the actor, its state-changed handler, its
        /// shape and its producers; later calls while active only reapply the shape transform.
        /// </summary>
        public void Attach(Emitter emitter)
        {
            if (!this.isActive)
            {
                this.isActive = true;
                emitter.Add(this);
                if (this.AttachDepth == 0u)
                {
                    if (this.visibilityChanged != null)
                    {
                        this.visibilityChanged(this, emitter, true);
                    }
                }

                emitter.AddStateChanged(this.detachAction);
                if (this.shape != null)
                {
                    this.ApplyShapeTransform();
                    emitter.Add(this.shape, this.totalRadius);
                }

                if (this.producers != null)
                {
                    for (int i = 0; i < this.producers.Count; i++)
                    {
                        this.producers[i].Attach(emitter);
                    }
                }

                this.AttachDepth++;
            }
            else if (this.shape != null)
            {
                this.ApplyShapeTransform();
            }
        }

        /// <summary>
        /// Creating the list and joining the static set happen together, so the set holds exactly
        /// the actors with a non-null list.
        /// </summary>
        public void AddCompletionCallback(Action<Actor> callback)
        {
            lock (pendingCompletion)
            {
                if (this.completionCallbacks == null)
                {
                    this.completionCallbacks = new List<Action<Actor>>();
                    pendingCompletion.Add(this);
                }

                this.completionCallbacks.Add(callback);
            }
        }

        /// <summary>
        /// Requires an earlier AddCompletionCallback; removing the last callback takes the actor
        /// out of the set.
        /// </summary>
        public void RemoveCompletionCallback(Action<Actor> callback)
        {
            lock (pendingCompletion)
            {
                this.completionCallbacks.Remove(callback);
                if (this.completionCallbacks.Count == 0)
                {
                    pendingCompletion.Remove(this);
                    this.completionCallbacks = null;
                }
            }
        }

        /// <summary>
        /// Copies the set and each callback list before iterating, so callbacks that add or remove
        /// on the same thread, which can re-enter the lock, do not disturb the loops. Actors stay
        /// in the set afterwards, so their callbacks run again on the next call.
        /// </summary>
        public static void InvokeCompletionCallbacks()
        {
            lock (pendingCompletion)
            {
                if (pendingCompletion.Count > 0)
                {
                    List<Actor> actors = new List<Actor>(pendingCompletion);
                    for (int i = 0; i < actors.Count; i++)
                    {
                        Actor actor = actors[i];
                        List<Action<Actor>> callbacks = new List<Action<Actor>>(actor.completionCallbacks);
                        for (int j = 0; j < callbacks.Count; j++)
                        {
                            callbacks[j](actor);
                        }

                        if (actor.shape != null)
                        {
                            actor.ApplyShapeTransform();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of Attach: clears the active flag, notifies with false every time, lowers
        /// AttachDepth and removes the shape and producers from the emitter.
        /// </summary>
        public void Replace(Emitter emitter)
        {
            this.isActive = false;
            emitter.Remove(this);
            if (this.visibilityChanged != null)
            {
                this.visibilityChanged(this, emitter, false);
            }

            emitter.RemoveStateChanged(this.detachAction);
            this.AttachDepth--;
            if (this.shape != null)
            {
                emitter.Remove(this.shape);
            }

            if (this.producers != null)
            {
                for (int i = 0; i < this.producers.Count; i++)
                {
                    this.producers[i].Replace(emitter);
                }
            }
        }

        public uint AttachDepth2
        {
            get
            {
                return this.AttachDepth;
            }
        }

        /// <summary>
        /// Detach attaches the actor only while this is true and the actor is visible, and keeps
        /// the slot only while it is true.
        /// </summary>
        public bool IsSuspended
        {
            get
            {
                return this.isSuspended;
            }

            set
            {
                this.isSuspended = value;
            }
        }

        internal bool IsInsideFrustum(ref Microsoft.Xna.Framework.BoundingFrustum frustum)
        {
            return true;
        }
    }
}
