/*
 * Contract for a producer that keeps a set of Emitter consumers, exposes a 16-bit priority and
 * raises Produced with itself as argument. Also declares callback delegate shapes that take
 * actors, nodes, scene nodes, steered agents, input event arguments or nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Geometry
{
    public interface IProducer
    {
        ushort Priority { get; }

        void Attach(Emitter consumer);

        void Detach(Emitter consumer);

        /// <summary>
        /// Clear takes no consumer argument, unlike Attach, Detach and Replace, which each take
        /// one.
        /// </summary>
        void Clear();

        void Replace(Emitter consumer);

        event ProducerAction Produced;
    }

    public delegate void ProducerAction(IProducer producer);

    public delegate void ConsumerAction(Emitter consumer);

    public delegate void ActorAction(Actor actor);

    public delegate void AgentAction(Node agent);

    public delegate void Physical2DAction(SceneNode physical2D);

    public delegate void Physical2DCallback(SteeredAgent physical2D);

    public delegate void ChangedHandler(object Parameter, EventArgs e);

    public delegate void EventAction(InputEventArgs e);

    public delegate void Callback();

    public delegate void Notify();
}
