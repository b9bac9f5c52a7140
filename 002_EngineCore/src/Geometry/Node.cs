/*
 * A node in a parent/child tree that owns optional scheduled actions and lockable resources, and
 * subscribes per-phase handlers through a shared PhasedDispatcher. The Add/Remove glue and
 * Queue/Dispatch hand a PhaseRegistration to the dispatcher's queue; only the internal
 * AddSubscriber and RemoveSubscriber edit the per-phase handler lists. The node stays registered
 * with the dispatcher for a phase only while that phase has at least one handler. The collections
 * for children, actions, resources and handlers are created on first use and set back to null once
 * empty. Clear suspends the node for good, which drops its subscriptions, unlocks its resources
 * and refuses further queued registrations.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
    public sealed class Node
    {
        #region EventLinkup
        public delegate void Handler(Node Agent);
        /// <summary>
        /// Created eagerly, unlike the other collections here; values are untyped, so readers must
        /// cast them.
        /// </summary>
        private Dictionary<UniqueId2<Placeholder>, object> properties = new Dictionary<UniqueId2<Placeholder>, object>();
        public Dictionary<UniqueId2<Placeholder>, object> Properties { get { return properties; } }
        #endregion

        public Node(PhasedDispatcher dispatcher)
        {
            bus = dispatcher;
        }

        /// <summary>
        /// Always returns true; no field of the node affects the result.
        /// </summary>
        public bool IsEnabled()
        {
            return true;
        }

        //Data
        private View view;
        public View View { get { return view; } }

        //Agent graph

        //Pointer
        private Node parent;
        private List<Node> children;

        public Node Parent() { return parent; }
        public void SetParent(Node node) { parent = node; }
        /// <summary>
        /// Follows Parent() upward until it reaches a node with no parent; a node with no parent
        /// returns itself.
        /// </summary>
        public Node GetRoot()
        {
            Node root = this;

            while (root.Parent() != null)
                root = root.Parent();

            return root;
        }

        //Add
        public void Remove()
        {
            // On a node with no parent, Parent() is null and this throws NullReferenceException.
            Parent().Remove(this);
        }

        public void AddChild(Node child)
        {
            // A child can have only one parent, so it must be detached with Remove before it is
            // added elsewhere.
            if (child.Parent() != null)
                throw new Exception();

            if (children == null)
                children = new List<Node>();

            children.Add(child);
            child.SetParent(this);
        }

        //Remove
        public void Remove(Node child)
        {
            // Only the current parent may detach a child; the list is dropped when the last child
            // goes, and AddChild recreates it.
            if (child.Parent() != this)
                throw new Exception();

            child.SetParent(null);

            bool removed = children.Remove(child);

            if (children.Count == 0)
                children = null;

            child.SetParent(null);
        }

        private ActionHandle actions;

        /// <summary>
        /// Shared precondition for Register and Unregister: the action must be non-null and both Id
        /// and Group must have values, otherwise ArgumentNullException or ArgumentException is
        /// thrown.
        /// </summary>
        private static void Validate(ScheduledAction2 action)
        {
            if (action == null)
                throw new ArgumentNullException();

            if (!action.Id.HasValue)
                throw new ArgumentException("Invalid id");

            if (!action.Group.HasValue)
                throw new ArgumentException("Invalid group id");
        }

        public void Register(ScheduledAction2 action)
        {
            Validate(action);

            if (actions == null)
                actions = new ActionHandle();
                
            actions.Register(action);
        }

        public ScheduledAction2 Find(UniqueId2<ScheduledAction2> id)
        {
            // Returns null whenever no actions are held, because the handle is released on the
            // last Unregister and by Clear.
            return actions == null ? null : (ScheduledAction2)actions.Find(id);
        }

        public void Unregister(ScheduledAction2 action)
        {
            Validate(action);
            // With nothing registered, actions is null and this throws NullReferenceException;
            // once the count reaches zero the handle is released.
            actions.Unregister(action);

            if (actions.Count == 0)
                actions = null;
        }

        /// <summary>
        /// Passes this node to the handle as the source; needs at least one registered action.
        /// </summary>
        public void Raise(UniqueId2<ScheduledAction2> id, object argument)
        { actions.RaiseAction(id, this, argument); }
        public void Raise(UniqueId2<ScheduledAction2> id)
        { actions.RaiseAction(id, this, null); }

        public ScheduledAction2[][] GetCombinations(UniqueId2<Group> group)
        {
            if (actions == null)
                return null;

            return GetCombinations(new UniqueId2<Group>[] { group });
        }
        public ScheduledAction2[][] GetCombinations(UniqueId2<Group>[] groups)
        {
            // Casts every element of every combination to ScheduledAction2, so any other type
            // throws InvalidCastException; returns null when no actions are held.
            return (actions == null ? null : Array.ConvertAll(actions.GetCombinations(groups), c => Array.ConvertAll(c, a => (ScheduledAction2)a)));
        }


        /// <summary>
        /// Each node takes its own id from UniqueId2&lt;Node&gt;.Next() when it is built.
        /// </summary>
        public readonly UniqueId2<Node> nullHandle = UniqueId2<Node>.Next();
        public readonly PhasedDispatcher bus;
        
        //Resource.
        private Dictionary<UniqueId2<SpawnResult>, SpawnResult> resources;
        public void AddResource(SpawnResult resource)
        {
            if (resources == null)
                resources = new Dictionary<UniqueId2<SpawnResult>, SpawnResult>();

            // Keyed by the resource's own Id(); a second resource with the same id replaces the
            // first without unlocking it.
            resources[resource.Id()] = resource;
        }
        public void RemoveResource(UniqueId2<SpawnResult> id)
        {
            // Throws NullReferenceException when no resources are held and KeyNotFoundException
            // for an unknown id; the resource is unlocked before it leaves the map.
            SpawnResult resource = resources[id];
            resource.SetLocked(false); //Releases all locks
            bool removed = resources.Remove(id);

            if (resources.Count == 0)
                resources = null;
        }

        private void ReleaseResources()
        {
            //Release all locks
            if (resources != null)
            {
                foreach (KeyValuePair<UniqueId2<SpawnResult>, SpawnResult> entry in resources)
                    entry.Value.SetLocked(false);

                resources = null;
            }
        }


        //-----------EVENT LINKUP-BEGIN--------------
        public void Raise(PhasedDispatcher.Phase phase)
        {
            // With no subscriptions the array is null and this throws; handlers run in insertion
            // order, and each one receives this node.
            List<Handler> list = handlers[(int)phase];

            if (list != null)
                for (int i = 0; i < list.Count; i++)
                    list[i](this);
        }

        #region Glue code
        /// <summary>
        /// Each Add/Remove pair maps an event to a fixed phase: Added to Setup, Removed to Load,
        /// Moved to Update, Attached to Render, Detached to PostRender and Changed to Flush.
        /// </summary>
        public void AddAddedHandler(Handler handler)
        {
            Queue(PhasedDispatcher.Phase.Setup, handler);
        }

        public void RemoveAddedHandler(Handler handler)
        {
            Dispatch(PhasedDispatcher.Phase.Setup, handler);
        }

        public void AddRemovedHandler(Handler handler)
        {
            Queue(PhasedDispatcher.Phase.Load, handler);
        }

        public void RemoveRemovedHandler(Handler handler)
        {
            Dispatch(PhasedDispatcher.Phase.Load, handler);
        }

        public void AddMovedHandler(Handler handler)
        {
            Queue(PhasedDispatcher.Phase.Update, handler);
        }

        public void RemoveMovedHandler(Handler handler)
        {
            Dispatch(PhasedDispatcher.Phase.Update, handler);
        }

        public void AddAttachedHandler(Handler handler)
        {
            Queue(PhasedDispatcher.Phase.Render, handler);
        }

        public void RemoveAttachedHandler(Handler handler)
        {
            Dispatch(PhasedDispatcher.Phase.Render, handler);
        }

        public void AddDetachedHandler(Handler handler)
        {
            Queue(PhasedDispatcher.Phase.PostRender, handler);
        }

        public void RemoveDetachedHandler(Handler handler)
        {
            Dispatch(PhasedDispatcher.Phase.PostRender, handler);
        }

        public void AddChangedHandler(Handler handler)
        {
            Queue(PhasedDispatcher.Phase.Flush, handler);
        }

        public void RemoveChangedHandler(Handler handler)
        {
            Dispatch(PhasedDispatcher.Phase.Flush, handler);
        }
        #endregion

        /// <summary>
        /// One list per phase, indexed by the phase's int value and sized 6 on first use; a phase
        /// value of 6 or more throws IndexOutOfRangeException.
        /// </summary>
        private List<Handler>[] handlers;
        /// <summary>
        /// Total handlers across all phases; when it returns to zero the array itself is released.
        /// </summary>
        private int handlerCount;
        /// <summary>
        /// Set only by Suspend and never cleared, so a suspended node accepts no new subscriptions.
        /// </summary>
        private bool suspended;

        internal void AddSubscriber(PhasedDispatcher.PhaseRegistration registration)
        {
            if (suspended) //No new events after the Agent has been destructed.
                return;

            Guard.NotNull(registration.Mode);

            int i = (int)registration.Phase;

            if (handlers == null)
                handlers = new List<Handler>[6];

            // Only the first handler for a phase registers the node with the dispatcher; later
            // handlers just extend the list.
            if (handlers[i] == null)
            {
                handlers[i] = new List<Handler>();
                bus.AddHandler(registration.Phase, this);
            }

            // Duplicates are allowed: adding the same handler twice lists it twice and counts it
            // twice.
            handlers[i].Add(registration.Mode);
            handlerCount++;
        }

        internal void RemoveSubscriber(PhasedDispatcher.PhaseRegistration registration)
        {
            Guard.NotNull(registration.Mode);

            int i = (int)registration.Phase;
            
            // An unknown handler is ignored and the count is left alone; List.Remove drops only
            // the first match, so a duplicate stays subscribed.
            if (handlers == null || handlers[i] == null || !handlers[i].Remove(registration.Mode))
                return;

            // Emptying a phase unregisters the node from the dispatcher for that phase, mirroring
            // the first-add case.
            if (handlers[i].Count == 0)
            {
                handlers[i] = null;
                bus.RemoveHandler(registration.Phase, this);
            }

            handlerCount--;
            if (handlerCount == 0)
                handlers = null;
        }

        internal void ClearSubscribers()
        {
            if (handlers == null)
                return;

            // Calls RemoveHandler for all six phases, including slots that had no list.
            for (int i = 0; i < handlers.Length; i++)
            {
                handlers[i] = null;
                bus.RemoveHandler((PhasedDispatcher.Phase)i, this);
            }

            handlerCount = 0;
            handlers = null;
        }

        public void Queue(PhasedDispatcher.Phase phase, Handler handler)
        {
            if (suspended) //No new events after the Agent has been destructed.
                return;

            // Hands the registration to the dispatcher's queue; the handler lists are not changed
            // here.
            bus.QueueRegistration(new PhasedDispatcher.PhaseRegistration(this, phase, handler));
        }

        public void Dispatch(PhasedDispatcher.Phase phase, Handler handler)
        {
            // Unlike Queue, this still queues a removal after suspension.
            bus.QueueRemoval(new PhasedDispatcher.PhaseRegistration(this, phase, handler));
        }
        //-----------EVENT LINKUP-END--------------


        public void Clear()
        {
            // Suspends the node, which also clears subscriptions and unlocks resources, and then
            // drops all scheduled actions.
            Suspend();
            actions = null;
        }

        protected void Suspend()
        {
            //No new events
            suspended = true;

            ReleaseAll();
        }

        /// <summary>
        /// Calling this alone clears subscriptions and unlocks resources but does not set
        /// suspended, so new subscriptions are still accepted.
        /// </summary>
        internal void ReleaseAll()
        {
            //Remove all events
            ClearSubscribers();

            //Release all locks
            ReleaseResources();
        }
    }
}
