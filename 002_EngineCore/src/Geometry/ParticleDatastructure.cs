/*
 * Holds plain physics data types and a Body that groups scene nodes and turns broad-phase pair
 * notifications into callbacks. Body builds its own Node, BroadPhase and pair set, subscribes to
 * their events, and registers itself in a static pool whose handle serves as a compact reference,
 * with ushort.MaxValue standing for null. Attach and Detach set or clear a scene node's Id.
 * Reported pairs are kept only when at least one side yields a handler, and a detach event on the
 * node flushes the broad phase before every kept pair's handlers run.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Geometry
{
    public struct Particle
    {
        public float Mass;
        public Vector3 Position;
        public Vector3 Velocity;

        /// <summary>
        /// Builds one particle for each position, all with the same mass; Velocity stays at its
        /// zero default, and an empty array gives an empty result.
        /// </summary>
        static public Particle[] CreateParticles(Vector3[] positions, float mass)
        {
            Particle[] particles = new Particle[positions.Length];

            for (int i = 0; i < positions.Length; i++)
            {
                particles[i].Mass = mass;
                particles[i].Position = positions[i];
            }

            return particles;
        }
    }
    public struct Motion
    {
        public Vector3 Position;
        public Vector3 Velocity;

        /// <summary>
        /// Takes one explicit Euler step with the elapsed time as the step size and leaves velocity
        /// unchanged; for example, a velocity of (2,0,0) over 0.5 moves the position by (1,0,0).
        /// </summary>
        public void Integrate(float gameTime)
        {
            //new position = current position + diplacement
            Position += Velocity * gameTime;
        }
    }

    public sealed class ColliderLink
    {
        public readonly SceneNode Target;
        public ColliderLink(SceneNode container)
        {
            Target = container;
        }
    }

    public sealed class LinkedPair : Pair<SceneNode>
    {
        public Action<SceneNode> ForwardHandler;
        public Action<SceneNode> ReverseHandler;

        internal LinkedPair(SceneNode first, SceneNode second) : base(first, second) { }

        /// <summary>
        /// The forward handler receives First and the reverse handler receives Second; a handler
        /// that is not set is skipped, so a pair may fire only one side.
        /// </summary>
        internal void InvokeHandlers()
        {
            if (ForwardHandler != null)
                ForwardHandler(First);

            if (ReverseHandler != null)
                ReverseHandler(Second);
        }
    }

    public sealed class Body
    {
        private ushort handle;
        private BroadPhase broadPhase;
        private Node node;
        private ColliderSet<SceneNode> pairs;

        public Body(PhasedDispatcher dispatcher)
        {
            node = new Node(dispatcher);
            broadPhase = new BroadPhase();
            pairs = new ColliderSet<SceneNode>();

            node.AddDetachedHandler(new Node.Handler(OnNodeDetached));
            broadPhase.AddPairAddedHandler(new Action<SceneNode, SceneNode>(OnPairAdded));
            broadPhase.AddPairRemovedHandler(new Action<SceneNode, SceneNode>(OnPairRemoved));

            handle = Registry.Add(this);
        }

        /// <summary>
        /// Every Body shares this one registry, which is sized to the full ushort range; static
        /// initialization runs before the first constructor, so the constructor can register right
        /// away.
        /// </summary>
        public static ClearingPool<Body> Registry = new ClearingPool<Body>(ushort.MaxValue);

        /// <summary>
        /// GetHandle and FromHandle both use ushort.MaxValue for null, so a null body round-trips
        /// back to null.
        /// </summary>
        internal static ushort GetHandle(Body body)
        {
            if (body == null)
                return ushort.MaxValue;

            return body.handle;
        }

        internal static Body FromHandle(ushort index)
        {
            if (index == ushort.MaxValue)
                return null;

            return Registry.items[index];
        }

        private void OnPairRemoved(SceneNode first, SceneNode second)
        {
            pairs.Remove(first, second);
        }

        private void OnPairAdded(SceneNode first, SceneNode second)
        {
            TryLink(first, second);
        }

        /// <summary>
        /// Flushes the broad phase's buffered work before running the handlers of the stored pairs.
        /// </summary>
        private void OnNodeDetached(Node sender)
        {
            broadPhase.ProcessBuffers();
            InvokePairHandlers();
        }

        public void Attach(SceneNode sceneNode)
        {
            // The scene node must not already belong to a body; once its Id is set, the linked
            // listeners are raised and the node enters the broad phase as a fixture.
            Guard.AssertNull(sceneNode.Id);
            sceneNode.Id = this;
            sceneNode.RaiseLinked();
            broadPhase.AddFixture(sceneNode);
        }

        public void Detach(SceneNode sceneNode)
        {
            // Only the body that owns the scene node may detach it; the node is then queued as a
            // move in the broad phase.
            Guard.AssertTrue(Equals(sceneNode.Id));
            sceneNode.Id = null;
            sceneNode.RaiseLinked();
            broadPhase.QueueMove(sceneNode);
        }

        private void TryLink(SceneNode first, SceneNode second)
        {
            // Both nodes must accept each other, or nothing is recorded.
            if (!first.CanAttach(second) || !second.CanAttach(first))
                return;

            Action<SceneNode> forward = first.FilterHandler(second, null);
            // The reverse filter is given the forward handler, so its result can depend on what
            // the first side chose.
            Action<SceneNode> reverse = second.FilterHandler(first, forward);

            // A pair with no handler on either side is not stored.
            if (forward == null && reverse == null)
                return;

            LinkedPair pair = new LinkedPair(first, second);
            pair.ForwardHandler = first.FilterHandler(second, null);
            pair.ReverseHandler = second.FilterHandler(first, pair.ForwardHandler);
            pairs.Add(pair);
        }

        private void InvokePairHandlers()
        {
            // The cast holds because pairs is private and only TryLink adds to it, always with a
            // LinkedPair.
            foreach (Pair<SceneNode> pair in pairs.Pairs())
            {
                LinkedPair linked = (LinkedPair)pair;
                linked.InvokeHandlers();
            }
        }
    }

    public struct Range
    {
        private float min;
        private float max;
        private bool enabled;

        /// <summary>
        /// Compares only min and max, so ranges that differ only in Enabled count as equal; the
        /// exact type check rejects any object that is not a boxed Range.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(Range))
                return false;

            Range key = (Range)obj;
            return (this.min == key.min && this.max == key.max);
        }

        public static bool operator ==(Range left, Range right) { return (left.min == right.min && left.max == right.max); }
        public static bool operator !=(Range left, Range right) { return (left.min != right.min || left.max != right.max); }

        public float Min { set { min = value; } get { return min; } }
        public float Max { set { max = value; } get { return max; } }
        /// <summary>
        /// Gives the sum of the two bounds, not their width: min 1 and max 3 give 4.
        /// </summary>
        public float Total { get { return min + max; } }

        public bool Enabled { set { enabled = value; } get { return enabled; } }

        /// <summary>
        /// Sets only the lower bound; max and enabled keep their values.
        /// </summary>
        public void SetCosts(float costs) { min = costs; }
    }
}
