using Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Daldevio.Engine.Visuals3D
{
    /// <summary>
    /// One mesh of an instanced model: indexed triangles drawn with an effect.
    /// </summary>
    public sealed class InstancedModelPart
    {
        #region Fields

        [ContentSerializer]
        public string Name;

        [ContentSerializer]
        public VertexBuffer Vertices;

        [ContentSerializer]
        public IndexBuffer Indices;

        [ContentSerializer]
        public int PrimitiveCount;

        [ContentSerializer]
        public Effect Effect;

        #endregion

        /// <summary>
        /// Draws the part once with the effect's current settings.
        /// </summary>
        public void Draw(GraphicsDevice graphicsDevice)
        {
            graphicsDevice.SetVertexBuffer(Vertices);
            graphicsDevice.Indices = Indices;
            foreach (EffectPass pass in Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, PrimitiveCount);
            }
        }

        /// <summary>
        /// Draws the part at each transform, with the renderer's view.
        /// </summary>
        public void Render(Renderer renderer, List<Matrix> transforms)
        {
            IEffectMatrices matrices = Effect as IEffectMatrices;
            for (int i = 0; i < transforms.Count; i++)
            {
                renderer.State.World = transforms[i];
                renderer.State.ComposeWorld();
                if (matrices != null)
                {
                    matrices.World = transforms[i];
                    matrices.View = renderer.State.View;
                }
                Draw(renderer.Device);
            }
        }
    }
}
