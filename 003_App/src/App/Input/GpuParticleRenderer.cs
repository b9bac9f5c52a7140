using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Daldevio.Engine.UI.Particles.GPUSimple;
using Animator = Geometry.Node;

namespace App.Input
{
    public sealed partial class GpuParticleRenderer
    {
        private int bufferIndex;
        private List<DynamicVertexBuffer> vertexBuffers;
        private IndexBuffer indexBuffer;
        private VertexPositionColorTexture[] vertices;
        protected BasicEffect Effect;
        private string settingsName;
        protected ParticleSettings Settings;
        private ContentManager content;
        private EffectParameter viewParameter;
        private EffectParameter projectionParameter;
        private EffectParameter viewportHeightParameter;
        protected int FirstIndex;
        protected int NextIndex;
        protected float Elapsed;
        private bool dirty;
        private Particle[] particles;
        public BlendState AdditiveBlend;
        public float ZOffset;

        public GpuParticleRenderer(Game e, ContentManager f, string g, Animator h)
        {
            ZOffset = 0.110f;
            content = f;
            settingsName = g;
            h.AddMovedHandler(new Animator.Handler(OnTick));
            LoadContent(e.GraphicsDevice);
        }

        private static Random random = new Random();

        private void OnTick(Animator e)
        {
            Advance(0.0166666675f);
        }

        private void LoadContent(GraphicsDevice e)
        {
            Settings = content.Load<ParticleSettings>("Particles/" + settingsName);
            particles = new Particle[Settings.MaxParticles];
            Effect = new BasicEffect(e);
            vertexBuffers = new List<DynamicVertexBuffer>(2);
            DynamicVertexBuffer item = new DynamicVertexBuffer(e, typeof(VertexPositionColorTexture), Settings.MaxParticles * 4, BufferUsage.None);
            DynamicVertexBuffer item2 = new DynamicVertexBuffer(e, typeof(VertexPositionColorTexture), Settings.MaxParticles * 4, BufferUsage.None);
            vertices = new VertexPositionColorTexture[Settings.MaxParticles * 4];
            vertexBuffers.Add(item);
            vertexBuffers.Add(item2);
            int num = Settings.MaxParticles * 6;
            indexBuffer = new IndexBuffer(e, IndexElementSize.SixteenBits, num, BufferUsage.None);
            short[] array = new short[num];
            for (int i = 0; i < Settings.MaxParticles; i++)
            {
                int num2 = i * 4;
                int num3 = i * 6;
                array[num3] = (short)num2;
                array[num3 + 1] = (short)(num2 + 1);
                array[num3 + 2] = (short)(num2 + 2);
                array[num3 + 3] = (short)(num2 + 2);
                array[num3 + 4] = (short)(num2 + 3);
                array[num3 + 5] = (short)num2;
            }
            indexBuffer.SetData<short>(array);
            EffectParameterCollection parameters = Effect.Parameters;
            viewParameter = parameters["View"];
            projectionParameter = parameters["Projection"];
            viewportHeightParameter = parameters["ViewportHeight"];
            Texture2D texture = content.Load<Texture2D>("Particles/" + Settings.TextureName);
            parameters["Texture"].SetValue(texture);
            Effect.TextureEnabled = true;
            CreateBlendState();
        }

        private void CreateBlendState()
        {
            AdditiveBlend = new BlendState();
            AdditiveBlend.AlphaBlendFunction = BlendFunction.Add;
            AdditiveBlend.AlphaDestinationBlend = Blend.One;
            AdditiveBlend.AlphaSourceBlend = Blend.SourceAlpha;
            AdditiveBlend.ColorBlendFunction = BlendFunction.Add;
            AdditiveBlend.ColorDestinationBlend = Blend.One;
            AdditiveBlend.ColorSourceBlend = Blend.SourceAlpha;
            Effect.VertexColorEnabled = true;
        }

        private void Advance(float e)
        {
            Elapsed += e;
            dirty = true;
        }

        public void Emit(ref Bounds e)
        {
            int num = NextIndex + 1;
            if (num >= particles.Length)
            {
                num = 0;
            }
            if (num == FirstIndex)
            {
                return;
            }
            particles[NextIndex].Initialize(Settings, random, Elapsed, ref e);
            NextIndex = num;
        }

        public void EmitMany(ref Bounds e, int f)
        {
            while (f-- > 0)
            {
                this.Emit(ref e);
            }
        }

        public void Reset()
        {
            NextIndex = (FirstIndex = 0);
        }

        public void Draw(BatchContext e)
        {
            if (FirstIndex == NextIndex)
            {
                return;
            }
            Effect.View = e.GetCamera().View;
            Effect.Projection = e.GetCamera().Projection;
            Effect.World = Matrix.CreateTranslation(0f, 0f, ZOffset);
            GraphicsDevice graphicsDevice = e.GraphicsDevice;
            graphicsDevice.BlendState = AdditiveBlend;
            graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            graphicsDevice.RasterizerState = RasterizerState.CullNone;
            int num = FirstIndex;
            int num2 = FirstIndex * 4;
            int num3 = FirstIndex * 6;
            if (dirty)
            {
                this.bufferIndex %= 2;
                while (num != this.NextIndex)
                {
                    this.particles[num].WriteVertices(this.Elapsed, this.Settings, this.vertices, num * 4);
                    num++;
                    if (num == this.particles.Length)
                    {
                        num = 0;
                    }
                }
                this.dirty = false;
            }
            DynamicVertexBuffer vertexBuffer = vertexBuffers[bufferIndex];
            EffectPassCollection passes = Effect.CurrentTechnique.Passes;
            for (int i = 0; i < passes.Count; i++)
            {
                EffectPass pass = passes[i];
                pass.Apply();
                graphicsDevice.Indices = this.indexBuffer;
                if (FirstIndex < NextIndex)
                {
                    int num7 = NextIndex - FirstIndex;
                    int num8 = num7 * 4;
                    vertexBuffer.SetData<VertexPositionColorTexture>(VertexPositionColorTexture.VertexDeclaration.VertexStride * num2, vertices, num2, num8, VertexPositionColorTexture.VertexDeclaration.VertexStride, SetDataOptions.Discard);
                    graphicsDevice.SetVertexBuffer(vertexBuffer);
                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, num2, num7 * 4, num3, num7 * 2);
                }
                else
                {
                    int num4 = particles.Length - FirstIndex;
                    int num5 = num4 * 4;
                    vertexBuffer.SetData<VertexPositionColorTexture>(VertexPositionColorTexture.VertexDeclaration.VertexStride * num2, vertices, num2, num5, VertexPositionColorTexture.VertexDeclaration.VertexStride, SetDataOptions.Discard);
                    int num6 = NextIndex * 4;
                    if (NextIndex > 0)
                    {
                        vertexBuffer.SetData<VertexPositionColorTexture>(0, vertices, 0, num6, VertexPositionColorTexture.VertexDeclaration.VertexStride, SetDataOptions.NoOverwrite);
                    }
                    graphicsDevice.SetVertexBuffer(vertexBuffer);
                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, num2, num5, num3, num4 * 2);
                    if (NextIndex > 0)
                    {
                        graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, num6, 0, NextIndex * 2);
                    }
                }
                num++;
            }
            this.EndDraw();
            if (FirstIndex == NextIndex)
            {
                Elapsed = 0f;
            }
        }
    }
}
