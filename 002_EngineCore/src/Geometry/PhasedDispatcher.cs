using System;
using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// Runs the handlers of the nodes, one phase at a time. Handlers join and leave through a queue that
    /// ApplyPending empties, so a phase can change them while it runs.
    /// </summary>
    public sealed class PhasedDispatcher
    {
        public enum Phase
        {
            Setup,
            Load,
            Update,
            Render,
            PostRender,
            Flush,
        }

        public struct PhaseRegistration
        {
            public readonly Node Node;
            public readonly Phase Phase;
            public readonly Node.Handler Mode;

            public PhaseRegistration(Node node, Phase phase, Node.Handler mode)
            {
                Node = node;
                Phase = phase;
                Mode = mode;
            }
        }

        private readonly List<Node>[] nodes = new List<Node>[6];
        private readonly List<KeyValuePair<PhaseRegistration, bool>> pending = new List<KeyValuePair<PhaseRegistration, bool>>();

        public PhasedDispatcher()
        {
            for (int i = 0; i < nodes.Length; i++)
                nodes[i] = new List<Node>();
        }

        public void AddHandler(Phase phase, Node node)
        {
            List<Node> list = nodes[(int)phase];
            if (!list.Contains(node))
                list.Add(node);
        }

        public void RemoveHandler(Phase phase, Node node)
        {
            nodes[(int)phase].Remove(node);
        }

        public void QueueRegistration(PhaseRegistration registration)
        {
            lock (pending)
                pending.Add(new KeyValuePair<PhaseRegistration, bool>(registration, true));
        }

        public void QueueRemoval(PhaseRegistration registration)
        {
            lock (pending)
                pending.Add(new KeyValuePair<PhaseRegistration, bool>(registration, false));
        }

        /// <summary>
        /// Applies the queued registrations and removals in the order they came.
        /// </summary>
        public void ApplyPending()
        {
            KeyValuePair<PhaseRegistration, bool>[] queued;
            lock (pending)
            {
                queued = pending.ToArray();
                pending.Clear();
            }

            for (int i = 0; i < queued.Length; i++)
            {
                PhaseRegistration registration = queued[i].Key;
                if (queued[i].Value)
                    registration.Node.AddSubscriber(registration);
                else
                    registration.Node.RemoveSubscriber(registration);
            }
        }

        /// <summary>
        /// Raises the phase on every node that has handlers for it.
        /// </summary>
        public void FlushPhase(Phase phase)
        {
            Node[] targets = nodes[(int)phase].ToArray();
            for (int i = 0; i < targets.Length; i++)
                targets[i].Raise(phase);
        }

        /// <summary>
        /// Applies the queued registrations, then raises every phase in order.
        /// </summary>
        public void Process()
        {
            ApplyPending();
            for (int i = 0; i < nodes.Length; i++)
                FlushPhase((Phase)i);
        }
    }
}
