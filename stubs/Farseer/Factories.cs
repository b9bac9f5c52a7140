// Stands in for Farseer Physics' FixtureFactory (namespace FarseerPhysics.Factories): polygon fixtures made
// onto a new body (static until the caller says otherwise) or onto an existing one.
using System.Collections.Generic;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Factories
{
    public static class FixtureFactory
    {
        public static Fixture CreatePolygon(World world, Vertices vertices, float density, object userData)
        {
            return CreateCompoundPolygon(world, new List<Vertices> { vertices }, density, userData)[0];
        }

        public static List<Fixture> CreateCompoundPolygon(World world, List<Vertices> list, float density)
        {
            return CreateCompoundPolygon(world, list, density, null);
        }

        public static List<Fixture> CreateCompoundPolygon(World world, List<Vertices> list, float density, object userData)
        {
            return CreateCompoundPolygon(list, density, world.CreateBody(), userData);
        }

        /// <summary>One fixture a convex polygon, all on the given body; its mass grows by density times area.</summary>
        public static List<Fixture> CreateCompoundPolygon(List<Vertices> list, float density, Body body, object userData)
        {
            List<Fixture> fixtures = new List<Fixture>();
            foreach (Vertices vertices in list)
            {
                fixtures.Add(body.CreateFixture(vertices, density, userData));
            }
            return fixtures;
        }
    }
}
