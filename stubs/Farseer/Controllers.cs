// Stands in for Farseer Physics' Gravity1DController (namespace FarseerPhysics.Controllers): gravity along one
// axis whose strength the game sets per mode (LanderScreen); added to a world with World.AddController.
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Controllers
{
    public sealed class Gravity1DController
    {
        private readonly Vector2 direction;

        /// <summary>The acceleration along the axis (the game uses -6 to -16 along +Y, i.e. downwards).</summary>
        public float Strength;

        public Gravity1DController(Vector2 direction)
        {
            this.direction = direction;
        }

        /// <summary>Pulls each moving body that doesn't ignore gravity, in proportion to its mass.</summary>
        internal void Update(List<Body> bodies)
        {
            foreach (Body body in bodies)
            {
                if (body.IsMoving && !body.IgnoreGravity)
                {
                    body.ApplyForce(Strength * body.Mass * direction, body.WorldCenter);
                }
            }
        }
    }
}
