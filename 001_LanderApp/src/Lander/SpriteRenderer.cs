using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Daldevio.Engine.Resources;
using App.Input;

namespace Lander
{
    /// <summary>
    /// The camera of a render target (App.Input.BatchContext): the painters and particles read its view and projection,
    /// the game's sprites draw through its effect, which Apply loads with them.
    /// </summary>
    public sealed class RenderContext : Camera
    {
        public GameTime Time;
        public readonly BasicEffect Effect;

        public RenderContext(GraphicsDevice device)
        {
            Effect = new BasicEffect(device);
            Effect.TextureEnabled = true;
            Effect.VertexColorEnabled = true;
            Effect.LightingEnabled = false;
        }

        public void Apply()
        {
            Effect.View = View;
            Effect.Projection = Projection;
        }
    }

    /// <summary>
    /// Draws sprite quads (four vertices each): between Begin and End through the context it was begun with and a
    /// world matrix, otherwise in screen pixels as its base does.
    /// </summary>
    public sealed class SpriteRenderer : RenderTarget
    {
        private readonly GraphicsDevice device;
        private RenderContext context;
        private Matrix world;

        public DepthStencilState DepthStencilState = DepthStencilState.DepthRead;

        public SpriteRenderer(GraphicsDevice device)
            : base(device)
        {
            this.device = device;
        }

        public void Begin(RenderContext context, ref Matrix world)
        {
            this.context = context;
            this.world = world;
        }

        public void End()
        {
            context = null;
        }

        /// <summary>
        /// Draws quadCount quads from the quad firstQuad.
        /// </summary>
        public void Draw(Texture2D texture, Texture2D normalMap, VertexPositionColorTexture[] vertices, int firstQuad, int quadCount)
        {
            DrawNormalMapped(texture, normalMap, vertices, firstQuad * 4, quadCount * 4);
        }

        /// <summary>
        /// Writes the four vertices of a frame of a sprite item at x, y through the transform.
        /// </summary>
        public static void WriteQuad(Texture2D texture, SpriteItemResource item, int frame, int x, int y, ref Matrix transform, Color color, int offset, VertexPositionColorTexture[] vertices)
        {
            Rectangle source = item.Rectangles[frame];
            Point origin = item.Offsets[frame];
            Rectangle destination = new Rectangle(x + origin.X, y + origin.Y, source.Width, source.Height);
            AddTransformedQuad(ref transform, destination, source, color, offset, vertices, texture);
        }

        protected override Effect PrepareEffect(Texture2D texture)
        {
            if (context == null)
                return base.PrepareEffect(texture);

            BasicEffect effect = context.Effect;
            effect.World = world;
            effect.Texture = texture;
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState;
            device.RasterizerState = RasterizerState.CullNone;
            device.SamplerStates[0] = SamplerState.PointClamp;
            return effect;
        }
    }

    /// <summary>
    /// Writes a sprite quad as two triangles (six vertices), the form the textured painters take.
    /// </summary>
    static class SpriteQuadWriter
    {
        public static void RenderOneSpriteItem(Texture2D texture, SpriteItemResource item, int frame, int x, int y, ref Matrix transform, Color color, int offset, VertexPositionColorTexture[] vertices)
        {
            SpriteRenderer.WriteQuad(texture, item, frame, x, y, ref transform, color, offset, vertices);
            vertices[offset + 4] = vertices[offset + 2];
            vertices[offset + 5] = vertices[offset + 1];
        }
    }

    /// <summary>
    /// What the scene objects draw with: the frame's time and the sprite renderer.
    /// </summary>
    public sealed class UpdateContext
    {
        public GameTime Time;
        public readonly SpriteRenderer RenderState;

        public UpdateContext(SpriteRenderer renderState)
        {
            RenderState = renderState;
        }
    }
}
