// Stands in for Farseer Physics' World (namespace FarseerPhysics.Dynamics): steps the bodies (forces, gravity,
// damping), finds touching polygon fixtures, tells their OnCollision/OnSeparation handlers, keeps touching bodies
// apart with friction so that they come to rest, and casts segments (RayCast) against the fixtures.
// Own code written from the game's calls (ShipController, TerrainBody, LandingPad, MenuBackgroundScreen, LanderScreen).
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Controllers;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>Told of each fixture a segment enters, nearest or not; returns -1 to ignore it, 0 to stop,
    /// or the fraction to go on to (its own fraction keeps only nearer ones, 1 the whole segment).</summary>
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    public sealed class World
    {
        private readonly Vector2 gravity;
        private readonly List<Body> bodies = new List<Body>();
        private readonly List<Gravity1DController> controllers = new List<Gravity1DController>();
        private readonly Dictionary<(Fixture, Fixture), Contact> contacts = new Dictionary<(Fixture, Fixture), Contact>();

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        public void AddController(Gravity1DController controller)
        {
            controllers.Add(controller);
        }

        internal Body CreateBody()
        {
            Body body = new Body(this);
            bodies.Add(body);
            return body;
        }

        internal void RemoveBody(Body body)
        {
            EndContacts(body);
            bodies.Remove(body);
        }

        /// <summary>Ends the body's contacts, telling the OnSeparation handlers.</summary>
        internal void EndContacts(Body body)
        {
            foreach (Contact contact in contacts.Values.ToArray())
            {
                if (contact.FixtureA.Body == body || contact.FixtureB.Body == body)
                {
                    Separate(contact);
                }
            }
        }

        public void Step(float dt)
        {
            if (dt <= 0f)
            {
                return;
            }
            foreach (Gravity1DController controller in controllers)
            {
                controller.Update(bodies);
            }
            foreach (Body body in bodies)
            {
                body.IntegrateVelocity(dt, gravity);
            }
            Collide();
            List<Contact> active = contacts.Values.Where(c => c.Enabled).ToList();
            for (int i = 0; i < SolverSettings.Iterations; i++)
            {
                foreach (Contact contact in active)
                {
                    contact.SolveVelocity();
                }
            }
            foreach (Body body in bodies)
            {
                if (body.IsMoving)
                {
                    body.IntegratePosition(dt);
                }
            }
            foreach (Contact contact in active)
            {
                contact.CorrectPosition();
            }
        }

        /// <summary>Updates the contacts of every pair of fixtures where one body moves; new ones ask the handlers.</summary>
        private void Collide()
        {
            Body[] live = bodies.Where(b => b.Enabled).ToArray();
            foreach (Body body in live)
            {
                body.UpdateShapes();
            }
            for (int i = 0; i < live.Length; i++)
            {
                for (int j = i + 1; j < live.Length; j++)
                {
                    // the moving body comes first, so normals point from it
                    Body a = live[i].IsMoving ? live[i] : live[j], b = a == live[i] ? live[j] : live[i];
                    if (!a.IsMoving)
                    {
                        continue;
                    }
                    foreach (Fixture fa in a.Fixtures)
                    {
                        foreach (Fixture fb in b.Fixtures)
                        {
                            Collide(fa, fb);
                        }
                    }
                }
            }
        }

        private void Collide(Fixture fa, Fixture fb)
        {
            Contact contact;
            bool known = contacts.TryGetValue((fa, fb), out contact);
            bool touching = fa.Shape.Max.X >= fb.Shape.Min.X && fb.Shape.Max.X >= fa.Shape.Min.X
                && fa.Shape.Max.Y >= fb.Shape.Min.Y && fb.Shape.Max.Y >= fa.Shape.Min.Y
                && (contact ?? (contact = new Contact(fa, fb))).Update();
            if (touching && !known)
            {
                contacts.Add((fa, fb), contact);
                bool passA = fa.OnCollision != null && !fa.OnCollision(fa, fb, contact);
                bool passB = fb.OnCollision != null && !fb.OnCollision(fb, fa, contact);
                contact.Enabled = !passA && !passB;
            }
            else if (!touching && known)
            {
                Separate(contact);
            }
        }

        private void Separate(Contact contact)
        {
            Fixture fa = contact.FixtureA, fb = contact.FixtureB;
            contacts.Remove((fa, fb));
            if (fa.OnSeparation != null)
            {
                fa.OnSeparation(fa, fb);
            }
            if (fb.OnSeparation != null)
            {
                fb.OnSeparation(fb, fa);
            }
        }

        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            float maxFraction = 1f;
            foreach (Body body in bodies.Where(b => b.Enabled).ToArray())
            {
                body.UpdateShapes();
                foreach (Fixture fixture in body.Fixtures)
                {
                    float fraction;
                    Vector2 normal;
                    if (!fixture.Shape.RayCast(point1, point2, maxFraction, out fraction, out normal))
                    {
                        continue;
                    }
                    float answer = callback(fixture, point1 + fraction * (point2 - point1), normal, fraction);
                    if (answer == 0f)
                    {
                        return;
                    }
                    if (answer > 0f)
                    {
                        maxFraction = answer;
                    }
                }
            }
        }
    }
}
