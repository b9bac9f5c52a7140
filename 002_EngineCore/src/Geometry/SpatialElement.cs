using Daldevio.Engine.Visuals3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Geometry
{
    /// <summary>
    /// A 3D element that abstracts an owner and a world matrix.
    /// </summary>
    public abstract class SpatialElement
    {
        public const float MinimumDelta = 0f;
        public const float Tolerance = 0.1f;

        /// <summary>
        /// The sphere for culling.
        /// </summary>
        protected BoundingSphere Bounds;
        /// <summary>
        /// The world matrix.
        /// </summary>
        protected Matrix WorldMatrix;
        private bool visible;
        public bool IsVisible;
        private IMatrixTarget owner;

        public abstract void ApplyWorldTransform(ref Matrix world);

        /// <summary>
        /// A 3D element that abstracts an owner and a world matrix.
        /// </summary>
        /// <param name="owner">The owner of this element.</param>
        /// <param name="world">The world matrix.</param>
        /// <param name="visible">Whether this element is active.</param>
        protected SpatialElement(IMatrixTarget owner, ref Matrix world, bool visible)
        {
            this.owner = owner;
            this.WorldMatrix = world;
            this.visible = visible;
        }

        public BoundingSphere GetBounds()
        {
            return Bounds;
        }

        public void CombineWithWorld(ref Matrix matrix, out Matrix result)
        {
            Matrix.Multiply(ref matrix, ref WorldMatrix, out result);
        }

        protected void SetWorldMatrix(ref Matrix world)
        {
            if (MatrixHelper2.IsApproximatelyEqual(ref world, ref WorldMatrix, 0f, Tolerance))
                return;

            WorldMatrix = world;
        }

        public bool GetIsActive()
        {
            return visible;
        }

        protected void UpdateBounds(Matrix world, float radius)
        {
            Bounds.Center = new Vector3(world.M41, world.M42, world.M43);
            Vector3 extent;
            MatrixHelper.TransformForwardZ(world, radius, out extent);
            Bounds.Radius = extent.Length();
        }

        public virtual float GetDepthBias()
        {
            return 0f;
        }

        public IMatrixTarget GetOwner()
        {
            return owner;
        }

        public Model GetModel()
        {
            return null;
        }

        public virtual void Render(Renderer renderer)
        {
        }
    }
}
