/*
 * Scene node that follows a target's world bounding sphere, snaps the sphere centre to a grid
 * whose cell size comes from the parent slot, and reports to that parent. Setting Parent runs
 * attach or detach hooks around the assignment. Activation hooks subscribe or unsubscribe
 * ChangedHandler on the target according to the listener count. RefreshBounds recomputes the
 * transform but pushes it on only once the world offset has moved more than one grid cell since
 * the last push.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Geometry;

namespace App.Input
{
    public sealed class ParticleEmitterNode : KeyEventArgs
    {
        private const double GridThreshold = 1.0;
        private ISaveSlot parent;
        private double lastOffsetX;
        private double lastOffsetY;

        public ParticleEmitterNode()
            : base()
        {
        }

        public ISaveSlot Parent
        {
            get
            {
                return parent;
            }
            set
            {
                // Reassigning the same parent does nothing, so hooks never run twice.
                if (parent == value)
                    return;
                if (value != null)
                {
                    // Runs before parent changes; a non-null value gets PrepareAttach even when
                    // replacing another parent, while only a null value triggers Detach.
                    PrepareAttach();
                }
                else
                {
                    Detach();
                }
                parent = value;
                if (parent != null)
                {
                    CompleteAttach();
                }
            }
        }

        protected override IHandleProvider GetParentNode()
        {
            return parent;
        }

        protected override void OnActivate()
        {
            // Subscribes only while there are listeners.
            if (ListenerCount > 0)
            {
                Target.AddProducedHandler(ChangedHandler);
            }
        }

        protected override void OnDeactivate()
        {
            if (ListenerCount == 0)
            {
                Target.RemoveProducedHandler(ChangedHandler);
            }
        }

        protected override void UpdateBounds()
        {
            if (parent == null)
            {
                return;
            }
            BoundingSphere val = Target.WorldBounds;
            Vector3 center = val.Center;
            float radius = val.Radius;
            ViewportKey val2 = parent.Data;
            // Subtracting the IEEE remainder rounds to the nearest multiple of the cell size. With
            // cell size 4, X = 9.5 gives remainder 1.5 and becomes 8; X = 10.5 gives remainder
            // -1.5 and becomes 12.
            center.X -= (float)Math.IEEERemainder(center.X, (double)(parent.CurrentHandle.Width / val2.Width));
            center.Y -= (float)Math.IEEERemainder(center.Y, (double)(parent.CurrentHandle.Height / val2.Height));
            // Scales both axes by the sphere radius and translates to the snapped centre.
            Transform = new AffineMatrix(radius, 0f, 0f, radius, center.X, center.Y);
        }

        protected override void NotifyParent()
        {
            // Reports to the parent only while active and attached.
            if (IsActive())
            {
                if (parent != null)
                {
                    parent.Load(this);
                }
            }
        }

        public void RefreshBounds()
        {
            if (parent == null)
            {
                return;
            }
            UpdateBounds();
            ViewportKey val = parent.Data;
            double xOffsetBuckets = parent.CurrentHandle.Width / val.Width;
            double yOffsetBuckets = parent.CurrentHandle.Height / val.Height;
            // Movement of at most one cell per axis leaves the transform and the recorded offsets
            // unchanged, so small drift accumulates until it crosses a cell.
            if (Math.Abs(lastOffsetX - GetWorldTransform().OffsetX) > xOffsetBuckets || Math.Abs(lastOffsetY - GetWorldTransform().OffsetY) > yOffsetBuckets)
            {
                UpdateTransform(ref Transform);
                lastOffsetX = GetWorldTransform().OffsetX;
                lastOffsetY = GetWorldTransform().OffsetY;
            }
        }
    }
}
