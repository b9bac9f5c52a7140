/*
 * A scene node that mirrors another node, reading its position, offset, appearance and bounds from
 * a target and refusing writes to Space and Position. SetTarget subscribes to the target's
 * Destroyed and Linked events and attaches the follower to whatever body the target has. The
 * Linked handler then moves the follower to each new body, and Detach or Dispose unsubscribes and
 * leaves the follower's body.
 */
namespace Geometry
{
    #region Using Directives

    using System;
    using System.Xml.Serialization;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;
    using Microsoft.Xna.Framework.Audio;

    #endregion

    public sealed class Follower : SceneNode, IDisposable
    {
        public Follower()
        {
            // The handler is created once and kept in a field so that the same delegate is added
            // in SetTarget and removed in Detach and Dispose.
            targetDestroyedHandler = new Physical2DAction(this.OnTargetDestroyed);
        }

        public Follower(SteeredAgent a)
        {
            targetDestroyedHandler = new Physical2DAction(this.OnTargetDestroyed);
            this.SetTarget(a);
        }

        public SceneNode Target
        {
            get
            {
                return target;
            }
        }

        /// <summary>
        /// The Guard checks on Id and target run before anything is stored or subscribed. If the
        /// target has no body yet, the follower stays unattached until the target raises Linked.
        /// </summary>
        public void SetTarget(SceneNode a)
        {
            Guard.AssertNull(this.Id);
            Guard.AssertNull(this.target);
            this.target = a;
            this.target.Destroyed += this.targetDestroyedHandler;
            this.target.Linked += this.OnTargetLinked;
            Body body = this.target.Id;
            if (body != null)
                body.Attach(this);
        }

        /// <summary>
        /// The target passes its new body as b, which may be null. The follower leaves its current
        /// body first, so it is never attached to the old and new bodies at once.
        /// </summary>
        private void OnTargetLinked(SceneNode a, Body b)
        {
            Guard.AssertNotNull(this.target);
            if (this.Id != null)
                this.Id.Detach(this);
            if (b != null)
                b.Attach(this);
        }

        /// <summary>
        /// Unlike Dispose, this expects a target to be set. It removes both event subscriptions
        /// before clearing the field.
        /// </summary>
        public void Detach()
        {
            Guard.AssertNotNull(this.target);
            this.target.Destroyed -= this.targetDestroyedHandler;
            this.target.Linked -= this.OnTargetLinked;
            this.target = null;
            if (this.Id != null)
                this.Id.Detach(this);
        }

        /// <summary>
        /// A null target is tolerated here, so calling this after Detach still releases the body.
        /// </summary>
        public void Dispose()
        {
            if (this.target != null)
            {
                this.target.Destroyed -= this.targetDestroyedHandler;
                this.target.Linked -= this.OnTargetLinked;
                this.target = null;
            }
            if (this.Id != null)
                this.Id.Detach(this);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Forwards the target's destruction as this follower's own Destroyed event, with the
        /// follower as the sender.
        /// </summary>
        private void OnTargetDestroyed(SceneNode a)
        {
            this.RaiseDestroyed();
        }

        private SceneNode target;

        private Physical2DAction targetDestroyedHandler;
        #region Properties

        /// <summary>
        /// The box is placed at the target's position. When this follower's ZoomLevel is set, its
        /// value is used for both the width and the height.
        /// </summary>
        public override AABox2 Bounds
        {
            get
            {
                Vector2 v = target.Position;
                if (this.ZoomLevel != null)
                {
                    float f = this.ZoomLevel.Value;
                    return new AABox2(v.X, v.Y, f, f);
                }
                return new AABox2(v.X, v.Y);
            }
        }

        public override AffineMatrix Appearance
        {
            get
            {
                return this.target.Appearance;
            }
        }

        public override AffineMatrix Space
        {
            set
            {
                throw new NotSupportedException();
            }
        }

        public override Vector2 Position
        {
            get
            {
                return target.Position;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override Vector2 Offset
        {
            get
            {
                return target.Offset;
            }
        }

        #endregion
    }
}
