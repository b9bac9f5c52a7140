/*
 * Spatial container of actors, keyed by each actor's UniqueId2 and placed by a 2D box derived from
 * its world bounding sphere. The base QuadrantSplitter gets the root box, a scale and two static
 * resolver delegates, TryGetBox and GetId, and uses them to place and identify actors. The class
 * also owns a PriorityActionQueue, built from the integer passed in, and stores an activation Tick
 * that callers read and write.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daldevio.Engine.Resources;

namespace Geometry
{
    public sealed class SphereBody : QuadrantSplitter<UniqueId2<Actor>, Actor>
    {
        private PriorityActionQueue handle;

        private Tick activationTick;

        /// <summary>
        /// Resource is used only to build the action queue; Physical and LocalScale go straight to
        /// the base together with the two resolvers.
        /// </summary>
        public SphereBody(int Resource, float LocalScale, AABox2 Physical) : base(Physical, LocalScale,
            new PrefixTree<AABox2, AABox2, UniqueId2<Actor>, Actor>.ContainerResolver(TryGetBox),
            new PrefixTree<AABox2, AABox2, UniqueId2<Actor>, Actor>.KeyResolver(GetId))
        {
            handle = new PriorityActionQueue(Resource);
        }

        public PriorityActionQueue Handle
        {
            get
            {
                return handle;
            }
        }

        /// <summary>
        /// Projects the actor's 3D bounding sphere onto a 2D box using the sphere's center and
        /// radius.
        /// </summary>
        static bool TryGetBox(Actor PhysicalObject, out AABox2 Physical2D)
        {
            // Actors with an infinite radius get a box with infinite extents, and the method
            // returns false for them.
            if (float.IsPositiveInfinity(PhysicalObject.WorldBounds.Radius))
            {
                Physical2D = new AABox2(PhysicalObject.WorldBounds.Center.X,
                    PhysicalObject.WorldBounds.Center.Y,
                    float.PositiveInfinity,
                    float.PositiveInfinity);
                return false;
            }

            // Finite case: passes center X, center Z and the radius, so height is dropped; for
            // example a center of (10, 5, -3) with radius 2 gives AABox2(10, -3, 2).
            Physical2D = new AABox2(PhysicalObject.WorldBounds.Center.X,
                PhysicalObject.WorldBounds.Center.Z,
                PhysicalObject.WorldBounds.Radius);

            return true;
        }

        /// <summary>
        /// Key resolver for the base tree: an actor is identified by its own Id.
        /// </summary>
        static UniqueId2<Actor> GetId(Actor PhysicalObject)
        {
            return PhysicalObject.Id;
        }

        /// <summary>
        /// Plain stored value; nothing in this class reads or updates it.
        /// </summary>
        public Tick ActivationTick
        {
            get
            {
                return activationTick;
            }
            set
            {
                activationTick = value;
            }
        }
    }
}
