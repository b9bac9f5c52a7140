// Stands in for Farseer Physics' Body and Fixture (namespace FarseerPhysics.Dynamics): a rigid body with
// convex polygon fixtures, its mass from their density and area, forces, damping, and where it stands.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public enum BodyType
    {
        Static,
        Dynamic,
    }

    /// <summary>Called on the fixture that starts touching another (itself first); false lets the contact pass.</summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    /// <summary>Called on the fixture that stops touching another (itself first).</summary>
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);

    public sealed class Fixture : IDisposable
    {
        public object UserData;
        public long UserBits;
        public OnCollisionEventHandler OnCollision;
        public OnSeparationEventHandler OnSeparation;
        internal readonly PolygonShape Shape;
        internal readonly float Density;

        internal Fixture(Body body, Vertices vertices, float density, object userData)
        {
            Body = body;
            Shape = new PolygonShape(vertices);
            Density = density;
            UserData = userData;
        }

        public Body Body { get; private set; }

        /// <summary>Removes the fixture's whole body (with its other fixtures) from the world.</summary>
        public void Dispose()
        {
            Body.World.RemoveBody(Body);
        }
    }

    public sealed class Body
    {
        internal readonly World World;
        internal readonly List<Fixture> Fixtures = new List<Fixture>();
        internal float Mass, InvMass, InvInertia;
        internal Vector2 LocalCenter;
        private Vector2 force;
        private float torque;
        private BodyType bodyType;
        private bool enabled = true;

        internal Body(World world)
        {
            World = world;
        }

        public object UserData { get; set; }
        public bool IgnoreGravity { get; set; }
        public float LinearDamping { get; set; }
        public float AngularDamping { get; set; }
        /// <summary>Velocity of the centre of mass.</summary>
        public Vector2 LinearVelocity { get; set; }
        public float AngularVelocity { get; set; }
        /// <summary>The body's origin (the point its fixtures' vertices are measured from).</summary>
        public Vector2 Position { get; set; }
        public float Rotation { get; set; }

        public BodyType BodyType
        {
            get { return bodyType; }
            set
            {
                bodyType = value;
                ResetMass();
            }
        }

        /// <summary>A disabled body neither moves nor touches anything; disabling it ends its contacts.</summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled && !value)
                {
                    World.EndContacts(this);
                }
                enabled = value;
            }
        }

        internal bool IsMoving
        {
            get { return enabled && bodyType == BodyType.Dynamic; }
        }

        internal Vector2 WorldCenter
        {
            get { return GetWorldPoint(LocalCenter); }
        }

        public void GetTransform(out Transform transform)
        {
            transform = new Transform(Position, Rotation);
        }

        public Vector2 GetWorldPoint(Vector2 localPoint)
        {
            return new Transform(Position, Rotation).Apply(localPoint);
        }

        public Vector2 GetWorldVector(Vector2 localVector)
        {
            return new Transform(Position, Rotation).Rotate(localVector);
        }

        public Vector2 GetWorldVector(ref Vector2 localVector)
        {
            return GetWorldVector(localVector);
        }

        /// <summary>A force (world frame) at a world point, acting during the next step.</summary>
        public void ApplyForce(Vector2 force, Vector2 point)
        {
            this.force += force;
            torque += PolygonShape.Cross(point - WorldCenter, force);
        }

        public void ApplyTorque(float torque)
        {
            this.torque += torque;
        }

        internal Fixture CreateFixture(Vertices vertices, float density, object userData)
        {
            Fixture fixture = new Fixture(this, vertices, density, userData);
            Fixtures.Add(fixture);
            ResetMass();
            return fixture;
        }

        private void ResetMass()
        {
            float mass = 0f, moment = 0f;
            Vector2 center = Vector2.Zero;
            foreach (Fixture fixture in Fixtures)
            {
                mass += fixture.Density * fixture.Shape.Area;
                center += fixture.Density * fixture.Shape.Area * fixture.Shape.Centroid;
                moment += fixture.Density * fixture.Shape.Moment;
            }
            LocalCenter = mass > 0f ? center / mass : Vector2.Zero;
            Mass = mass > 0f ? mass : 1f;
            // inertia about the centre of mass
            float inertia = moment - mass * LocalCenter.LengthSquared();
            InvMass = bodyType == BodyType.Dynamic ? 1f / Mass : 0f;
            InvInertia = bodyType == BodyType.Dynamic && inertia > 0f ? 1f / inertia : 0f;
        }

        /// <summary>Applies the step's forces, gravity and damping to a moving body; forces then start over.</summary>
        internal void IntegrateVelocity(float dt, Vector2 gravity)
        {
            if (IsMoving)
            {
                Vector2 acceleration = force * InvMass + (IgnoreGravity ? Vector2.Zero : gravity);
                LinearVelocity = (LinearVelocity + dt * acceleration) / (1f + dt * LinearDamping);
                AngularVelocity = (AngularVelocity + dt * InvInertia * torque) / (1f + dt * AngularDamping);
            }
            force = Vector2.Zero;
            torque = 0f;
        }

        /// <summary>Moves the centre of mass by the velocities, turning about it.</summary>
        internal void IntegratePosition(float dt)
        {
            Vector2 center = WorldCenter + dt * LinearVelocity;
            Rotation += dt * AngularVelocity;
            Position = center - new Transform(Vector2.Zero, Rotation).Rotate(LocalCenter);
        }

        internal void UpdateShapes()
        {
            Transform transform = new Transform(Position, Rotation);
            foreach (Fixture fixture in Fixtures)
            {
                fixture.Shape.Update(transform);
            }
        }
    }
}
