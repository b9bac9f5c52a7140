/*
 * An abstract node that keeps its body as a ushort handle and its slot number as an index, with
 * ushort.MaxValue in both before they are assigned. Subclasses supply bounds, appearance, position
 * and offset. Linked and Destroyed let other nodes, such as a follower, react when this node
 * changes body or is destroyed.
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

    public abstract class SceneNode : IShortIndexed
    {
        #region Fields

        public PackedRegion Pivot = new PackedRegion();

        /// <summary>
        /// Converted to and from a Body through Body.FromHandle and Body.GetHandle in the Id
        /// property.
        /// </summary>
        private ushort bodyHandle = ushort.MaxValue;

        private ushort index = ushort.MaxValue;

        private Scalar zoomLevel;

        #endregion

        #region Events

        public event System.Action<SceneNode, Body> Linked;

        public event Physical2DAction Destroyed;

        #endregion

        #region Properties

        public abstract AABox2 Bounds { get; }

        public Scalar ZoomLevel
        {
            get
            {
                return zoomLevel;
            }
            // Besides storing the value, the setter raises Destroyed, so Destroyed subscribers are
            // notified on every assignment.
            set
            {
                this.zoomLevel = value;
                RaiseDestroyed();
            }
        }

        public abstract AffineMatrix Appearance { get; }

        public abstract AffineMatrix Space { set; }

        public abstract Microsoft.Xna.Framework.Vector2 Position { get; set; }

        public Body Id
        {
            get
            {
                return Body.FromHandle(this.bodyHandle);
            }
            set
            {
                this.bodyHandle = Body.GetHandle(value);
            }
        }

        public abstract Microsoft.Xna.Framework.Vector2 Offset { get; }

        public ushort Index
        {
            get
            {
                return index;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// By default any node may be attached. Subclasses can override this to refuse some nodes.
        /// </summary>
        public virtual bool CanAttach(SceneNode a)
        {
            return true;
        }

        /// <summary>
        /// The base version returns null for every pair of arguments.
        /// </summary>
        public virtual Action<SceneNode> FilterHandler(SceneNode to, Action<SceneNode> b)
        {
            return null;
        }

        public void SetIndex(ushort a)
        {
            index = a;
        }

        /// <summary>
        /// The current Id is sent with the event. Callers raise it after changing the body, and a
        /// Follower uses it to move to that body.
        /// </summary>
        public void RaiseLinked()
        {
            if (this.Linked != null)
                this.Linked(this, this.Id);
        }

        protected void RaiseDestroyed()
        {
            if (this.Destroyed != null)
                this.Destroyed(this);
        }

        #endregion
    }
}
