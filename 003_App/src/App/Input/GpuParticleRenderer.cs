/*
 * Keeps particles in a ring buffer and draws each live particle as a textured, additively blended
 * quad. Live particles occupy FirstIndex up to but not including NextIndex, wrapping at the array
 * end. Emit fills the slot at NextIndex. Each move event of the node passed to the constructor
 * adds a fixed 1/60 s step to Elapsed and marks the vertices dirty. Draw rebuilds vertex data from
 * Elapsed when dirty, uploads it to a dynamic vertex buffer at the same offsets it has in the
 * vertex array, and issues one draw call for a contiguous range or two for a wrapped range. The
 * particle count, texture and per-particle behaviour come from a ParticleSettings asset loaded by
 * name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Daldevio.Engine.UI.Particles.GPUSimple;
using Geometry;

namespace App.Input
{
    public sealed partial class GpuParticleRenderer
    {
        /// <summary>
        /// Picks one of the two dynamic vertex buffers; Draw keeps it within 0..1.
        /// </summary>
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
        /// <summary>
        /// FirstIndex == NextIndex means no live particles.
        /// </summary>
        protected int FirstIndex;
        protected int NextIndex;
        /// <summary>
        /// Seconds accumulated by Advance and passed to each particle when it is initialized and
        /// when its vertices are written.
        /// </summary>
        protected float Elapsed;
        /// <summary>
        /// Set by Advance and cleared by Draw, so vertices are rewritten at most once per time
        /// step.
        /// </summary>
        private bool dirty;
        private Particle[] particles;
        public BlendState AdditiveBlend;
        public float ZOffset;

        /// <summary>
        /// Loads all GPU resources immediately, so the Game's GraphicsDevice must already exist.
        /// </summary>
        public GpuParticleRenderer(Game e, ContentManager f, string g, Node h)
        {
            ZOffset = 0.110f;
            content = f;
            settingsName = g;
            h.AddMovedHandler(new Node.Handler(OnTick));
            LoadContent(e.GraphicsDevice);
        }

        private static Random random = new Random();

        private void OnTick(Node e)
        {
            // Time advances by a fixed step per node move event, not by measured frame time.
            Advance(0.0166666675f);
        }

        private void LoadContent(GraphicsDevice e)
        {
            Settings = content.Load<ParticleSettings>("Particles/" + settingsName);
            particles = new Particle[Settings.MaxParticles];
            Effect = new BasicEffect(e);
            vertexBuffers = new List<DynamicVertexBuffer>(2);
            // Four vertices per particle slot, one quad each.
            DynamicVertexBuffer item = new DynamicVertexBuffer(e, typeof(VertexPositionColorTexture), Settings.MaxParticles * 4, BufferUsage.None);
            DynamicVertexBuffer item2 = new DynamicVertexBuffer(e, typeof(VertexPositionColorTexture), Settings.MaxParticles * 4, BufferUsage.None);
            vertices = new VertexPositionColorTexture[Settings.MaxParticles * 4];
            vertexBuffers.Add(item);
            vertexBuffers.Add(item2);
            int indexCount = Settings.MaxParticles * 6;
            indexBuffer = new IndexBuffer(e, IndexElementSize.SixteenBits, indexCount, BufferUsage.None);
            short[] array = new short[indexCount];
            // Each particle i owns vertices 4i..4i+3 and indices 6i..6i+5, forming the two
            // triangles (0,1,2) and (2,3,0). For i = 2 this gives vertices 8..11 and indices
            // 12..17 holding 8,9,10,10,11,8. The cast to short keeps vertex numbers correct only
            // while MaxParticles * 4 fits in a short.
            for (int i = 0; i < Settings.MaxParticles; i++)
            {
                int vertex = i * 4;
                int index = i * 6;
                array[index] = (short)vertex;
                array[index + 1] = (short)(vertex + 1);
                array[index + 2] = (short)(vertex + 2);
                array[index + 3] = (short)(vertex + 2);
                array[index + 4] = (short)(vertex + 3);
                array[index + 5] = (short)vertex;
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
            // Additive blending: source colour is scaled by its alpha and added to the unchanged
            // destination, so overlapping particles brighten.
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

        public void Emit(ref EmitterState e)
        {
            int next = NextIndex + 1;
            // Wraps NextIndex to 0 at the array end.
            if (next >= particles.Length)
            {
                next = 0;
            }
            // One slot always stays empty so a full ring is distinguishable from an empty one; at
            // most MaxParticles - 1 particles are live, and further emits are silently dropped.
            if (next == FirstIndex)
            {
                return;
            }
            particles[NextIndex].Initialize(Settings, random, Elapsed, ref e);
            NextIndex = next;
        }

        /// <summary>
        /// Calls Emit f times with the same emitter state; a zero or negative f emits nothing.
        /// </summary>
        public void EmitMany(ref EmitterState e, int f)
        {
            while (f-- > 0)
            {
                this.Emit(ref e);
            }
        }

        /// <summary>
        /// Empties the ring without touching particle data or Elapsed.
        /// </summary>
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
            // Shifts all particles by ZOffset along Z so they sit slightly in front of geometry at
            // the same depth.
            Effect.World = Matrix.CreateTranslation(0f, 0f, ZOffset);
            GraphicsDevice graphicsDevice = e.GraphicsDevice;
            graphicsDevice.BlendState = AdditiveBlend;
            // Particles test against depth but do not write it, so they never hide each other;
            // CullNone keeps quads visible whichever way they face.
            graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            graphicsDevice.RasterizerState = RasterizerState.CullNone;
            int particle = FirstIndex;
            // Vertex and index offsets match the fixed layout built in LoadContent, so indices for
            // particle FirstIndex start at 6 * FirstIndex.
            int startVertex = FirstIndex * 4;
            int startIndex = FirstIndex * 6;
            if (dirty)
            {
                this.bufferIndex %= 2;
                // Walks the live range with wraparound and rewrites only those particles' vertices
                // at their own slot offsets.
                while (particle != this.NextIndex)
                {
                    this.particles[particle].WriteVertices(this.Elapsed, this.Settings, this.vertices, particle * 4);
                    particle++;
                    if (particle == this.particles.Length)
                    {
                        particle = 0;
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
                // Contiguous case: one upload and one draw of count quads (count * 2 triangles).
                if (FirstIndex < NextIndex)
                {
                    int count = NextIndex - FirstIndex;
                    int vertexCount = count * 4;
                    vertexBuffer.SetData<VertexPositionColorTexture>(VertexPositionColorTexture.VertexDeclaration.VertexStride * startVertex, vertices, startVertex, vertexCount, VertexPositionColorTexture.VertexDeclaration.VertexStride, SetDataOptions.Discard);
                    graphicsDevice.SetVertexBuffer(vertexBuffer);
                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, startVertex, count * 4, startIndex, count * 2);
                }
                else
                {
                    // Wrapped case, e.g. length 10, FirstIndex 7, NextIndex 3: the tail is
                    // particles 7..9 (12 vertices from vertex 28, 6 triangles from index 42) and
                    // the head is particles 0..2 (12 vertices from vertex 0, 6 triangles from
                    // index 0).
                    int tailCount = particles.Length - FirstIndex;
                    int tailVertexCount = tailCount * 4;
                    vertexBuffer.SetData<VertexPositionColorTexture>(VertexPositionColorTexture.VertexDeclaration.VertexStride * startVertex, vertices, startVertex, tailVertexCount, VertexPositionColorTexture.VertexDeclaration.VertexStride, SetDataOptions.Discard);
                    int headVertexCount = NextIndex * 4;
                    if (NextIndex > 0)
                    {
                        // NoOverwrite keeps the tail data just written with Discard in the same
                        // buffer.
                        vertexBuffer.SetData<VertexPositionColorTexture>(0, vertices, 0, headVertexCount, VertexPositionColorTexture.VertexDeclaration.VertexStride, SetDataOptions.NoOverwrite);
                    }
                    graphicsDevice.SetVertexBuffer(vertexBuffer);
                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, startVertex, tailVertexCount, startIndex, tailCount * 2);
                    if (NextIndex > 0)
                    {
                        graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, headVertexCount, 0, NextIndex * 2);
                    }
                }
                particle++;
            }
            this.EndDraw();
            // Elapsed restarts at zero only if the range is empty after EndDraw.
            if (FirstIndex == NextIndex)
            {
                Elapsed = 0f;
            }
        }
    }
}
