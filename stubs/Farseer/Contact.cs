// Stands in for Farseer Physics' Contact (namespace FarseerPhysics.Dynamics.Contacts): two touching convex
// polygons found by separating axes, their contact normal and points, and the impulses (normal and friction)
// and position correction that keep them apart.
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Contacts
{
    public sealed class Contact
    {
        internal readonly Fixture FixtureA, FixtureB;
        /// <summary>False once an OnCollision handler let the contact pass; it stays so until they part.</summary>
        internal bool Enabled = true;
        private Vector2 normal;
        private int count;
        private readonly Vector2[] points = new Vector2[2];
        private readonly float[] depths = new float[2];
        private readonly float[] normalImpulse = new float[2];
        private readonly float[] tangentImpulse = new float[2];

        internal Contact(Fixture fixtureA, Fixture fixtureB)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
        }

        /// <summary>The unit normal from fixture A (the moving body's, for a moving-static pair) to fixture B,
        /// and the contact points in world coordinates (the second repeats the first when only one touches).</summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            normal = this.normal;
            points = new FixedArray2<Vector2>();
            points[0] = this.points[0];
            points[1] = this.points[count > 1 ? 1 : 0];
        }

        /// <summary>Finds whether the fixtures' polygons (already placed in the world) touch, and where.</summary>
        internal bool Update()
        {
            PolygonShape a = FixtureA.Shape, b = FixtureB.Shape;
            int faceA, faceB;
            float separationA = MaxSeparation(a, b, out faceA);
            float separationB = MaxSeparation(b, a, out faceB);
            if (separationA > SolverSettings.ContactMargin || separationB > SolverSettings.ContactMargin)
            {
                return false;
            }
            // the reference face is the one of least penetration; A's is kept on near ties so it doesn't flicker
            bool flip = separationB > separationA + 0.1f * SolverSettings.LinearSlop;
            PolygonShape reference = flip ? b : a, incident = flip ? a : b;
            int face = flip ? faceB : faceA, n = reference.World.Length;
            Vector2 faceNormal = reference.WorldNormals[face];
            Vector2 v1 = reference.World[face], v2 = reference.World[(face + 1) % n];

            // the incident edge faces most against the reference normal
            int edge = 0;
            for (int i = 1; i < incident.World.Length; i++)
            {
                if (Vector2.Dot(faceNormal, incident.WorldNormals[i]) < Vector2.Dot(faceNormal, incident.WorldNormals[edge]))
                {
                    edge = i;
                }
            }
            Vector2 p1 = incident.World[edge], p2 = incident.World[(edge + 1) % incident.World.Length];
            Vector2 tangent = Vector2.Normalize(v2 - v1);
            if (!Clip(ref p1, ref p2, -tangent, -Vector2.Dot(tangent, v1)) || !Clip(ref p1, ref p2, tangent, Vector2.Dot(tangent, v2)))
            {
                return false;
            }
            count = 0;
            foreach (Vector2 p in new[] { p1, p2 })
            {
                float separation = Vector2.Dot(faceNormal, p - v1);
                if (separation <= SolverSettings.ContactMargin)
                {
                    points[count] = p;
                    depths[count] = -separation;
                    normalImpulse[count] = tangentImpulse[count] = 0f;
                    count++;
                }
            }
            normal = flip ? -faceNormal : faceNormal;
            return count > 0;
        }

        /// <summary>The largest separation of polygon b from a face of polygon a (negative: they overlap).</summary>
        private static float MaxSeparation(PolygonShape a, PolygonShape b, out int face)
        {
            face = 0;
            float best = float.MinValue;
            for (int i = 0; i < a.World.Length; i++)
            {
                float separation = float.MaxValue;
                foreach (Vector2 p in b.World)
                {
                    separation = Math.Min(separation, Vector2.Dot(a.WorldNormals[i], p - a.World[i]));
                }
                if (separation > best)
                {
                    best = separation;
                    face = i;
                }
            }
            return best;
        }

        /// <summary>Keeps the part of segment p1..p2 where dot(direction, p) &lt;= offset.</summary>
        private static bool Clip(ref Vector2 p1, ref Vector2 p2, Vector2 direction, float offset)
        {
            float d1 = Vector2.Dot(direction, p1) - offset, d2 = Vector2.Dot(direction, p2) - offset;
            if (d1 > 0f && d2 > 0f)
            {
                return false;
            }
            if (d1 > 0f)
            {
                p1 += (p2 - p1) * (d1 / (d1 - d2));
            }
            else if (d2 > 0f)
            {
                p2 += (p1 - p2) * (d2 / (d2 - d1));
            }
            return true;
        }

        /// <summary>One pass of impulses: friction, then a normal impulse that stops the bodies closing.</summary>
        internal void SolveVelocity()
        {
            Body a = FixtureA.Body, b = FixtureB.Body;
            Vector2 centerA = a.WorldCenter, centerB = b.WorldCenter;
            Vector2 tangent = new Vector2(-normal.Y, normal.X);
            for (int i = 0; i < count; i++)
            {
                Vector2 ra = points[i] - centerA, rb = points[i] - centerB;
                float limit = SolverSettings.Friction * normalImpulse[i];
                float old = tangentImpulse[i];
                tangentImpulse[i] = MathHelper.Clamp(old + Lambda(a, b, ra, rb, tangent), -limit, limit);
                Apply(a, b, ra, rb, (tangentImpulse[i] - old) * tangent);

                old = normalImpulse[i];
                normalImpulse[i] = Math.Max(old + Lambda(a, b, ra, rb, normal), 0f);
                Apply(a, b, ra, rb, (normalImpulse[i] - old) * normal);
            }
        }

        /// <summary>The impulse along direction that cancels the relative velocity of the points there.</summary>
        private static float Lambda(Body a, Body b, Vector2 ra, Vector2 rb, Vector2 direction)
        {
            Vector2 relative = b.LinearVelocity + b.AngularVelocity * new Vector2(-rb.Y, rb.X)
                - a.LinearVelocity - a.AngularVelocity * new Vector2(-ra.Y, ra.X);
            float crossA = PolygonShape.Cross(ra, direction), crossB = PolygonShape.Cross(rb, direction);
            float mass = a.InvMass + b.InvMass + a.InvInertia * crossA * crossA + b.InvInertia * crossB * crossB;
            return -Vector2.Dot(relative, direction) / mass;
        }

        private static void Apply(Body a, Body b, Vector2 ra, Vector2 rb, Vector2 impulse)
        {
            a.LinearVelocity -= a.InvMass * impulse;
            a.AngularVelocity -= a.InvInertia * PolygonShape.Cross(ra, impulse);
            b.LinearVelocity += b.InvMass * impulse;
            b.AngularVelocity += b.InvInertia * PolygonShape.Cross(rb, impulse);
        }

        /// <summary>Pushes the bodies apart along the normal by part of the penetration beyond the slop.</summary>
        internal void CorrectPosition()
        {
            Body a = FixtureA.Body, b = FixtureB.Body;
            float depth = Math.Max(depths[0], count > 1 ? depths[1] : 0f);
            Vector2 push = SolverSettings.Correction * Math.Max(depth - SolverSettings.LinearSlop, 0f) / (a.InvMass + b.InvMass) * normal;
            a.Position -= a.InvMass * push;
            b.Position += b.InvMass * push;
        }
    }
}
