using Geometry;

namespace App.Input
{
    /// <summary>
    /// A node that follows a target actor and sits under a parent slot (GetParentNode).
    /// Attaching it (PrepareAttach, then CompleteAttach) makes it active: it counts as a listener,
    /// works out its bounds and hands its transform on to the parent. Detach makes it inactive.
    /// While it listens, a change of the target brings new bounds to the parent.
    /// Transform is local to the parent slot, whose offset the world transform adds.
    /// </summary>
    public abstract class KeyEventArgs
    {
        public Actor Target;
        protected AffineMatrix Transform = AffineMatrix.Identity;
        protected readonly ProducerAction ChangedHandler;
        protected int ListenerCount;
        private bool active;

        protected KeyEventArgs()
        {
            ChangedHandler = new ProducerAction(OnTargetChanged);
        }

        protected abstract IHandleProvider GetParentNode();

        protected abstract void OnActivate();

        protected abstract void OnDeactivate();

        protected abstract void UpdateBounds();

        protected abstract void NotifyParent();

        public bool IsActive()
        {
            return active;
        }

        protected void PrepareAttach()
        {
            Detach();
        }

        protected void CompleteAttach()
        {
            active = true;
            ListenerCount++;
            OnActivate();
            UpdateBounds();
            UpdateTransform(ref Transform);
        }

        protected void Detach()
        {
            if (!active)
            {
                return;
            }

            active = false;
            ListenerCount--;
            OnDeactivate();
        }

        public AffineMatrix GetWorldTransform()
        {
            AffineMatrix world = Transform;
            IHandleProvider parent = GetParentNode();
            if (parent != null && parent.CurrentHandle != null)
            {
                world.Translate(parent.CurrentHandle.OffsetX, parent.CurrentHandle.OffsetY);
            }

            return world;
        }

        /// <summary>
        /// Takes the transform and hands it on to the parent.
        /// </summary>
        protected void UpdateTransform(ref AffineMatrix transform)
        {
            Transform = transform;
            NotifyParent();
        }

        private void OnTargetChanged(IProducer producer)
        {
            UpdateBounds();
            NotifyParent();
        }
    }
}
