using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Input
{
    /// <summary>
    /// Draws textured sprite quads in screen pixels (origin top left, y down). A quad is four vertices:
    /// left bottom, left top, right bottom, right top; a depth z moves it along the matrix's Forward.
    /// The normal map is carried for the sprite map's shader; the basic effect draws the colour texture.
    /// </summary>
    public class RenderTarget
    {
        private readonly GraphicsDevice device;
        private readonly BasicEffect effect;
        private readonly VertexPositionColorTexture[] spriteVertices = new VertexPositionColorTexture[4];
        private short[] indices = new short[0];

        public RenderTarget(GraphicsDevice device)
        {
            this.device = device;
            effect = new BasicEffect(device);
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = true;
            effect.LightingEnabled = false;
        }

        public void DrawSprite(Texture2D texture, Texture2D normalMap, Rectangle destination, Rectangle source, Color color, float layer)
        {
            Matrix depth = Matrix.Identity;
            depth.Translation = depth.Forward * layer;
            AddTransformedQuad(ref depth, destination, source, color, 0, spriteVertices, texture);
            DrawNormalMapped(texture, normalMap, spriteVertices);
        }

        public void DrawNormalMapped(Texture2D texture, Texture2D normalMap, VertexPositionColorTexture[] vertices)
        {
            DrawNormalMapped(texture, normalMap, vertices, 0, vertices.Length);
        }

        /// <summary>
        /// Draws the quads held by count vertices from start.
        /// </summary>
        public void DrawNormalMapped(Texture2D texture, Texture2D normalMap, VertexPositionColorTexture[] vertices, int start, int count)
        {
            int quadCount = count / 4;
            if (quadCount == 0)
            {
                return;
            }

            if (indices.Length < quadCount * 6)
            {
                indices = new short[quadCount * 6];
                for (int quad = 0; quad < quadCount; quad++)
                {
                    int vertex = quad * 4;
                    indices[quad * 6] = (short)vertex;
                    indices[quad * 6 + 1] = (short)(vertex + 1);
                    indices[quad * 6 + 2] = (short)(vertex + 2);
                    indices[quad * 6 + 3] = (short)(vertex + 2);
                    indices[quad * 6 + 4] = (short)(vertex + 1);
                    indices[quad * 6 + 5] = (short)(vertex + 3);
                }
            }

            foreach (EffectPass pass in PrepareEffect(texture).CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, start, quadCount * 4, indices, 0, quadCount * 2);
            }
        }

        /// <summary>
        /// Sets the device state for a draw and gives the effect it goes through; this one draws in screen pixels.
        /// </summary>
        protected virtual Effect PrepareEffect(Texture2D texture)
        {
            Viewport viewport = device.Viewport;
            effect.World = Matrix.Identity;
            effect.View = Matrix.Identity;
            effect.Projection = Matrix.CreateOrthographicOffCenter(0f, viewport.Width, viewport.Height, 0f, -10000f, 10000f);
            effect.Texture = texture;
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullNone;
            device.SamplerStates[0] = SamplerState.PointClamp;
            return effect;
        }

        /// <summary>
        /// Writes the four vertices of a sprite quad at offset: the destination rectangle through the transform,
        /// the source rectangle as texture coordinates of the texture.
        /// </summary>
        public static void AddTransformedQuad(ref Matrix transform, Rectangle destination, Rectangle source, Color color, int offset, VertexPositionColorTexture[] vertices, Texture2D texture)
        {
            float u1 = (float)source.Left / texture.Width;
            float u2 = (float)source.Right / texture.Width;
            float v1 = (float)source.Top / texture.Height;
            float v2 = (float)source.Bottom / texture.Height;
            vertices[offset] = new VertexPositionColorTexture(Vector3.Transform(new Vector3(destination.Left, destination.Bottom, 0f), transform), color, new Vector2(u1, v2));
            vertices[offset + 1] = new VertexPositionColorTexture(Vector3.Transform(new Vector3(destination.Left, destination.Top, 0f), transform), color, new Vector2(u1, v1));
            vertices[offset + 2] = new VertexPositionColorTexture(Vector3.Transform(new Vector3(destination.Right, destination.Bottom, 0f), transform), color, new Vector2(u2, v2));
            vertices[offset + 3] = new VertexPositionColorTexture(Vector3.Transform(new Vector3(destination.Right, destination.Top, 0f), transform), color, new Vector2(u2, v1));
        }
    }
}
