/*
 * Batches draw requests for one model. Each Submit queues a world transform and, on first use,
 * hooks the renderer's Rendering event. When that event fires, every part renders all queued
 * transforms in one pass and the queue is cleared. The subscription stays while transforms keep
 * arriving and is dropped on the first Rendering call that finds the queue empty. Colliders made
 * here carry an InstanceProxy, so transforms applied to them reach Submit.
 */
using Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Daldevio.Engine.Visuals3D
{
    public sealed partial class InstancedModel : IColliderFactory
    {
        #region Fields

        const int DefaultTransformCapacity = 10;

        public BoundingSphere Bounds;

        Action<Renderer> _renderAction;
        /// <summary>
        /// True while OnRendering is attached to a renderer's Rendering event; it stops Submit from
        /// attaching it a second time.
        /// </summary>
        bool _isRegisteredForRendering;

        [ContentSerializer]
        List<InstancedModelPart> _modelParts;

        [ContentSerializer]
        public string AssetName;

        List<Matrix> _pendingTransforms = new List<Matrix>(DefaultTransformCapacity);

        #endregion

        #region Constructors

        public InstancedModel()
        {
            // Created once, so Submit and OnRendering reuse one delegate instead of allocating a
            // new one per call.
            _renderAction = new Action<Renderer>(OnRendering);
        }

        #endregion

        #region IColliderFactory

        public SpatialElement CreateCollider(ref Matrix transform)
        {
            // The proxy forwards transforms it receives to Submit, so the collider's instance is
            // drawn in the same batch as the rest.
            InstanceProxy proxy = new InstanceProxy(this);
            return new FixedCollider(proxy, ref transform, true);
        }

        public void Draw(GraphicsDevice graphicsDevice)
        {
            for (int i = 0; i < _modelParts.Count; i++)
            {
                _modelParts[i].Draw(graphicsDevice);
            }
        }

        #endregion

        #region Instancing

        /// <summary>
        /// Queues a transform so that this model gets drawn there with its other instances.
        /// </summary>
        public void Submit(Renderer renderer, ref Matrix transform)
        {
            if (!_isRegisteredForRendering)
            {
                _isRegisteredForRendering = true;
                renderer.Rendering += _renderAction;
            }

            _pendingTransforms.Add(transform);
        }

        void OnRendering(Renderer renderer)
        {
            // A frame with no submissions ends the subscription; the next Submit registers again.
            if (_pendingTransforms.Count == 0)
            {
                _isRegisteredForRendering = false;
                renderer.Rendering -= _renderAction;
                return;
            }

            for (int i = 0; i < _modelParts.Count; i++)
            {
                _modelParts[i].Render(renderer, _pendingTransforms);
            }

            // Cleared after rendering so each submitted transform is drawn in one frame only.
            _pendingTransforms.Clear();
        }

        #endregion
    }
}
