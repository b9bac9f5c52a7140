/*
 * Scene elements whose bounds or drawing come from a source object. TransformedCollider wraps a
 * SkeletonInstance: on construction and on each world transform it has the skeleton recompute its
 * bounds from the matrix, then copies those bounds into its own Bounds, and it draws by passing
 * the renderer to the skeleton. Subscribers to Changed are called with the skeleton before each
 * recompute. FixedCollider only stores the world matrix and, when rendered, hands it to its
 * IMatrixTarget owner. The file also declares collider factory and matrix target contracts,
 * collision flags and layer values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daldevio.Engine.Resources;

namespace Geometry
{
    public sealed class TransformedCollider : SpatialElement
    {
        private SkeletonInstance skeleton;

        private Action<SkeletonInstance> changed;

        internal TransformedCollider(SkeletonInstance Source, ref Matrix Transform, bool WorldScale) : base(Source, ref Transform, WorldScale)
        {
            skeleton = Source;
            // Bounds must be computed from the initial transform here, or the element would have
            // no valid bounds until the first ApplyWorldTransform.
            skeleton.RecomputeBounds(ref Transform);

            Bounds = skeleton.Bounds;
        }

        public event Action<SkeletonInstance> Changed
        {
            add
            {
                Action<SkeletonInstance> Prev;
                Action<SkeletonInstance> Next;

                // Lock-free subscribe: read the current delegate, combine, and swap it in only if
                // no other thread replaced it in the meantime; otherwise retry, so concurrent
                // subscribers are not lost.
                do
                {
                    Prev = changed;
                    Next = (Action<SkeletonInstance>)Delegate.Combine(Prev, value);
                }
                while (Prev != System.Threading.Interlocked.CompareExchange(ref changed, Next, Prev));
            }
            remove
            {
                Action<SkeletonInstance> Prev;
                Action<SkeletonInstance> Next;

                // Same compare-and-swap retry loop as add, but removing the handler.
                do
                {
                    Prev = changed;
                    Next = (Action<SkeletonInstance>)Delegate.Remove(Prev, value);
                }
                while (Prev != System.Threading.Interlocked.CompareExchange(ref changed, Next, Prev));
            }
        }

        public SkeletonInstance Skeleton
        {
            get
            {
                return skeleton;
            }
        }

        public override void ApplyWorldTransform(ref Matrix Transform)
        {
            // Handlers run before the bounds are recomputed, so at that point the skeleton still
            // holds its bounds from the previous transform.
            if (changed != null)
            {
                changed(skeleton);
            }

            skeleton.RecomputeBounds(ref Transform);

            // Copy after recomputing; Bounds is a snapshot and stays stale until the next call.
            Bounds = skeleton.Bounds;
        }

        /// <summary>
        /// Uses the skeleton's bounding-sphere radius as the depth bias, so larger skeletons get a
        /// larger value.
        /// </summary>
        public override float GetDepthBias()
        {
            {
                return skeleton.Bounds.Radius;
            }
        }

        /// <summary>
        /// Drawing is delegated entirely to the skeleton, which applies itself through the
        /// renderer.
        /// </summary>
        public override void Render(Renderer renderer)
        {
            skeleton.ApplyToInstances(renderer);
        }
    }
}




namespace Geometry
{
    public delegate void CollisionsHandler(IEnumerable<SceneNode> collisions);

    public interface IColliderFactory
    {
        SpatialElement CreateCollider(ref Matrix transform);

        void Draw(GraphicsDevice device);

        /// <summary>
        /// Returns its result through an out parameter with no success flag.
        /// </summary>
        void TryGetLocator(string name, out Locator locator);
    }

    public delegate SpatialElement ColliderFactory();

    public interface IMatrixTarget
    {
        void ApplyTransform(Renderer renderer, ref Matrix transform);
    }

    public interface IBodyProvider
    {
        PhasedDispatcher Body { get; }
    }

    /// <summary>
    /// Only the empty and all-bits masks are named; other bit combinations are left to callers.
    /// </summary>
    [Flags]
    public enum CollisionFlags : uint
    {
        None = 0u,
        All = 0xFFFFFFFFu,
    }

    /// <summary>
    /// Values are explicit and non-contiguous: Ground 1, Water 8, Air 16, Wall 32.
    /// </summary>
    public enum Layers : int
    {
        Ground = 1,
        Water = 8,
        Air = 16,
        Wall = 32,
    }
}


namespace Geometry
{
    public sealed class FixedCollider : SpatialElement
    {
        public FixedCollider(IMatrixTarget Target, ref Matrix Transform, bool WorldScale) : base(Target, ref Transform, WorldScale)
        {
        }


        /// <summary>
        /// No bounds work here; the element only records the new world matrix for Render.
        /// </summary>
        public override void ApplyWorldTransform(ref Matrix Transform)
        {
            SetWorldMatrix(ref Transform);
        }

        public override float GetDepthBias()
        {
            {
                // A visible fixed collider reports an infinite depth bias; a hidden one reports
                // zero.
                if(IsVisible == true)
                {
                    return float.PositiveInfinity;
                }

                return 0.0f;
            }
        }

        public override void Render(Renderer renderer)
        {
            // The stored world matrix is passed by reference to the owning IMatrixTarget, which
            // applies it through the renderer.
            GetOwner().ApplyTransform(renderer, ref WorldMatrix);
        }
    }
}
