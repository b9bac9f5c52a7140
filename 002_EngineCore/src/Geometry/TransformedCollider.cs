using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daldevio.Engine.Resources;

namespace Geometry
{
    public sealed class TransformedCollider : SpatialElement
    {
        private SkeletonInstance Implement_source;

        private Action<SkeletonInstance> Implement_FEventOperator;

        internal TransformedCollider(SkeletonInstance Source, ref Matrix Transform, bool WorldScale) : base(Source, ref Transform, WorldScale)
        {
            Implement_source = Source;
            Implement_source.RecomputeBounds(ref Transform);

            Bounds = Implement_source.Bounds;
        }

        public event Action<SkeletonInstance> Changed
        {
            add
            {
                Action<SkeletonInstance> Prev;
                Action<SkeletonInstance> Next;

                do
                {
                    Prev = Implement_FEventOperator;
                    Next = (Action<SkeletonInstance>)Delegate.Combine(Prev, value);
                }
                while (Prev != System.Threading.Interlocked.CompareExchange(ref Implement_FEventOperator, Next, Prev));
            }
            remove
            {
                Action<SkeletonInstance> Prev;
                Action<SkeletonInstance> Next;

                do
                {
                    Prev = Implement_FEventOperator;
                    Next = (Action<SkeletonInstance>)Delegate.Remove(Prev, value);
                }
                while (Prev != System.Threading.Interlocked.CompareExchange(ref Implement_FEventOperator, Next, Prev));
            }
        }

        public SkeletonInstance Skeleton
        {
            get
            {
                return Implement_source;
            }
        }

        public override void ApplyWorldTransform(ref Matrix Transform)
        {
            if (Implement_FEventOperator != null)
            {
                Implement_FEventOperator(Implement_source);
            }

            Implement_source.RecomputeBounds(ref Transform);

            Bounds = Implement_source.Bounds;
        }

        public override float GetDepthBias()
        {
            {
                return Implement_source.Bounds.Radius;
            }
        }

        public override void Render(Renderer renderer)
        {
            Implement_source.ApplyToInstances(renderer);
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

    [Flags]
    public enum CollisionFlags : uint
    {
        None = 0u,
        All = 0xFFFFFFFFu,
    }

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


        public override void ApplyWorldTransform(ref Matrix Transform)
        {
            SetWorldMatrix(ref Transform);
        }

        public override float GetDepthBias()
        {
            {
                if(IsVisible == true)
                {
                    return float.PositiveInfinity;
                }

                return 0.0f;
            }
        }

        public override void Render(Renderer renderer)
        {
            GetOwner().ApplyTransform(renderer, ref WorldMatrix);
        }
    }
}
