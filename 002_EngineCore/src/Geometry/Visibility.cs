/*
 * Declares a callback reporting an actor's visibility change for an Emitter consumer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Geometry
{
    public delegate void VisibilityHandler(Actor actor, Emitter consumer, bool visible);
}
