/*
 * Draws many tubes as one indexed triangle list. Every ring of every tube occupies a slot in
 * shared CPU arrays, with 13 vertices and 72 indices per slot, and these arrays are mirrored into
 * two pairs of GPU dynamic buffers. CreateTube appends a tube's rings at the end of the slot list,
 * and RemoveTube fills each freed slot with the last slot's ring, so occupied slots stay packed
 * from zero. Changed slots are recorded separately for each buffer pair in a dirty bit array and a
 * list; each Draw switches to the other pair and uploads only runs of dirty slots before drawing.
 * RenderableBase holds scroll, transform and render state for other renderables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Geometry;
namespace App.Input
{
    public sealed partial class TubeRenderer
    {
        public const int PoolSize = 32;
        /// <summary>
        /// Number of quads around a ring; quad i joins vertices i and i+1, so this is one less than
        /// NumberOfVerticesInRing.
        /// </summary>
        const int NumberOfRings=12;
        const int NumberOfSegmentsInRing = 1000;
        /// <summary>
        /// Largest number of ring slots; the vertex, triangle and index totals below are this value
        /// times 13, 24 and 72.
        /// </summary>
        const int MaxRingCount = 31999;
        /// <summary>
        /// Twelve spokes plus a thirteenth vertex at 2π, which lands on vertex 0's position and
        /// closes the ring.
        /// </summary>
        const int NumberOfVerticesInRing = 13;
        /// <summary>
        /// Two triangles per quad over 12 quads; with three indices each this gives the 72 indices
        /// per ring.
        /// </summary>
        const int NumberOfFacesInRing = 24;
        const int NumberOfVertices = 415987;
        const int NumberOfTrianglesInTube = 767976;
        const int NumberOfIndices = 2303928;
        const int NumberOfIndicesInRing = 72;
        BasicEffect effect;
        EffectParameter viewParameter;
        EffectParameter projectionParameter;
        EffectParameter viewportHeightParameter;
        EffectParameter currentTimeParameter;
        DynamicIndexBuffer[] IndexBuffers;
        DynamicVertexBuffer[] VertexBuffers;
        VertexPositionNormalTexture[] Vertices;
        /// <summary>
        /// One bit per ring slot for each buffer pair, set when that slot must be uploaded again to
        /// that pair.
        /// </summary>
        BitArray[] DirtyState;
        Texture2D texture;
        int maxNumberOfSegmentsInTube;
        VertexDeclaration _tubeVertexDeclaration;
        Camera Robot;
        GraphicsDevice device;
        int CurrentBuffer;
        /// <summary>
        /// Slots queued for upload, one list per buffer pair; a list may hold duplicates, which the
        /// dirty bits filter out.
        /// </summary>
        List<int>[] ChangedRings;
        Vector3[] UnitYUnitXRingVertices;
        Vector3[] UnitYRingVertices;
        Vector3[] RingCenters;
        Vector3[] VectorsFromPreviousPointToCurrentPoint;
        object SyncRoot = new Object();
        float[] VV;
        public float Radius = 1;
        int[] trianglesIndices;
        /// <summary>
        /// Maps a tube id to its HostRing and also allocates the ids.
        /// </summary>
        ReferenceHandleTable<HostRing> ribbonInfos = new ReferenceHandleTable<HostRing>((ushort)MaxRingCount);
        /// <summary>
        /// Indexed by ring slot: entry k describes the ring whose vertices start at 13*k, naming
        /// its tube and its position within that tube.
        /// </summary>
        List<TubeRingRef> ribbonInfo = new List<TubeRingRef>();
        struct TubeRingRef
        {
            /// <summary>
            /// TubeVertexIndex is 1-based, so Segments[TubeVertexIndex - 1] holds this ring's own
            /// slot.
            /// </summary>
            public ushort TubeIndex, TubeVertexIndex;
            public int RingIndex;
            public override string ToString()
            {
                return "TubeIndex:" + TubeIndex + " TubeVertexIndex:" + TubeVertexIndex + " RingIndex:" + RingIndex;
            }
        }
        /// <summary>
        /// m is the largest segment count a tube may have, and CreateTube asserts its ring count
        /// stays below it. Full-size CPU arrays and both GPU buffer pairs are allocated here, so no
        /// later call resizes them.
        /// </summary>
        public TubeRenderer(Camera r, GraphicsDevice g, Texture2D t, int m, float w )
        {
            Robot = r;
            device = g;
            maxNumberOfSegmentsInTube = m;
            texture = t;
            Radius = w;
            var maxVertexCount = NumberOfTrianglesInTube;
            // The value 767976 must fit under the limit for the adapter's profile, so this assert
            // holds only when HiDef is supported.
            Guard.Assert(maxVertexCount <= (GraphicsAdapter.DefaultAdapter.IsProfileSupported(GraphicsProfile.HiDef) ? 1048575 : 65535));
            const int NumberOfTubeVertices = NumberOfVertices;
            Vertices = new VertexPositionNormalTexture[NumberOfTubeVertices];
            SetupEffect();
            VertexBuffers = new DynamicVertexBuffer[2];
            VertexBuffers[0] = new DynamicVertexBuffer(g, VertexPositionNormalTexture.VertexDeclaration, NumberOfTubeVertices, BufferUsage.WriteOnly);
            VertexBuffers[1] = new DynamicVertexBuffer(g, VertexPositionNormalTexture.VertexDeclaration, NumberOfTubeVertices, BufferUsage.WriteOnly);
            DirtyState = new BitArray[2];
            DirtyState[0] = new BitArray(NumberOfTubeVertices);
            DirtyState[1] = new BitArray(NumberOfTubeVertices);
            ChangedRings = new List<int>[2];
            ChangedRings[0] = new List<int>();
            ChangedRings[1] = new List<int>();
            IndexBuffers = new DynamicIndexBuffer[2];
            IndexBuffers[0] = new DynamicIndexBuffer(g, IndexElementSize.ThirtyTwoBits, NumberOfIndices, BufferUsage.WriteOnly);
            IndexBuffers[1] = new DynamicIndexBuffer(g, IndexElementSize.ThirtyTwoBits, NumberOfIndices, BufferUsage.WriteOnly);
            trianglesIndices = new int[NumberOfIndices];
            VV = new float[NumberOfVerticesInRing];
            // Example: with m = 100, inc is 1/1300 and VV runs from 0 up to 12/1300.
            var inc = 1f / (maxNumberOfSegmentsInTube * (float)NumberOfVerticesInRing);
            for (int i = 0; i < NumberOfVerticesInRing; i++)
            {
                VV[i] =  (float)inc * i ;
            }
            UnitYUnitXRingVertices = new Vector3[NumberOfVerticesInRing];
            VectorsFromPreviousPointToCurrentPoint = new Vector3[NumberOfVerticesInRing];
            RingCenters = new Vector3[NumberOfVerticesInRing];
            UnitYRingVertices = new Vector3[NumberOfVerticesInRing];

            // The step is 2π/12, which places vertex 12 at 2π, the same position as vertex 0.
            const float ringAngle = 2f * MathHelper.Pi / ((NumberOfVerticesInRing - 1));
            for (int ringVertex = 0; ringVertex < NumberOfVerticesInRing; ++ringVertex)
            {
                float ringSpokeAngle = ringVertex * ringAngle;
                float x = (float)Math.Sin(ringSpokeAngle);
                float y = (float)Math.Cos(ringSpokeAngle);
                // Points lie on the unit circle in the XY plane, starting at +Y and moving toward
                // +X.
                UnitYUnitXRingVertices[ringVertex] = new Vector3(x, y, 0);
                RingCenters[ringVertex] = new Vector3(x, y, 0);
            }

            
        }

        int ribbonCount { get { return ((HandleAllocator)ribbonInfos).Count; } }

        void SetupEffect()
        {
            effect = new BasicEffect(device);
            EffectParameterCollection p = effect.Parameters;
            viewParameter = p["View"];
            projectionParameter = p["Projection"];
            viewportHeightParameter = p["ViewportHeight"];
            currentTimeParameter = p["CurrentTime"];
            effect.Texture = texture;
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = false;
            effect.EnableDefaultLighting();
            effect.SpecularColor = new Vector3(0, 0, 0);
            effect.FogEnabled = false;
            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.SpecularColor = Vector3.Zero;
            effect.DirectionalLight1.Enabled = true;
            effect.DirectionalLight1.SpecularColor = Vector3.Zero;
            effect.DirectionalLight2.Enabled = true;
            effect.DirectionalLight2.SpecularColor = Vector3.Zero;
            effect.PreferPerPixelLighting = true;
        }
       
        /// <summary>
        /// Uploads pending changes into the buffer pair the previous call did not use, then draws
        /// every ring slot from that pair.
        /// </summary>
        public void Draw(ref Matrix world)
        {
            
            
            DirectionalLight light = effect.DirectionalLight0;
            light.Direction = new Vector3(1, 1, -1);
            int tubeCount = ribbonInfo.Count;
            // Triangles join one ring to another, so with fewer than two slots there is nothing to
            // draw.
            if (tubeCount < 2) return;
            // Initialize the effect.
            effect.Projection = Robot.CameraProjection;
            effect.View = Robot.CameraView;
            effect.World = world;

            // Set renderstates, ready for drawing what we tessellated.
            SetRenderStates();
            UpdateVertexAndIndexBuffers();

            device.SetVertexBuffer(VertexBuffers[CurrentBuffer]);
            device.Indices = IndexBuffers[CurrentBuffer];

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // The primitive count is 24 triangles per slot, matching the 72 indices each slot
                // owns.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                                             NumberOfVerticesInRing * (tubeCount + 1),
                                             0, NumberOfFacesInRing * tubeCount);
            }
        }

        void SetRenderStates()
        {
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Alternates between the pairs: from the initial 0, the first Draw fills and draws pair 1
        /// and the next one uses pair 0. Each pair keeps its own dirty state, so a single change
        /// reaches both pairs.
        /// </summary>
        void UpdateVertexAndIndexBuffers()
        {
            if (CurrentBuffer != 1)
            {
                UpdateVertexAndIndexBuffers(1);
                CurrentBuffer = 1;
            }
            else
            {
                UpdateVertexAndIndexBuffers(0);
                CurrentBuffer = 0;
            }
        }

        /// <summary>
        /// For each queued slot that is still dirty, clears its bit and extends a run over the
        /// following dirty slots, then uploads the run with one SetData call for vertices and one
        /// for indices. Example: if slot 5 is queued, 6 and 7 are dirty and 8 is clean, last is 8,
        /// so 39 vertices go up from element 65 and 216 indices from element 360. A slot queued
        /// twice is uploaded only once, because its bit is already cleared.
        /// </summary>
        void UpdateVertexAndIndexBuffers(int index)
        {
            var tubeCount = this.ribbonInfo.Count;
            var indices = IndexBuffers[index];
            var vertexBuffer = VertexBuffers[index];
            var ringIndices = this.ChangedRings[index];
            var dirtyState = DirtyState[index];
            CurrentBuffer = index;

            for (int i = 0; i < ringIndices.Count; i++)
            {
                var ringIndex = ringIndices[i];
                if (dirtyState.Get(ringIndex))
                {
                    dirtyState.Set(ringIndex, false);
                    int last = ringIndex + 1;
                    while (last < tubeCount && dirtyState.Get(last))
                    {
                        dirtyState.Set(last, false);
                        ++last;
                    }
                    vertexBuffer.SetData(NumberOfVerticesInRing * ringIndex * vertexBuffer.VertexDeclaration.VertexStride,
                                         Vertices,
                                         NumberOfVerticesInRing * ringIndex,
                                         NumberOfVerticesInRing * (last - ringIndex),
                                         vertexBuffer.VertexDeclaration.VertexStride,
                                         SetDataOptions.NoOverwrite);
                    // The byte offset uses 4 bytes per 32-bit index, so slot 5 starts at 5*72*4 =
                    // 1440.
                    indices.SetData(NumberOfIndicesInRing * ringIndex * 4,
                                             trianglesIndices,
                                             NumberOfIndicesInRing * ringIndex,
                                             NumberOfIndicesInRing * (last - ringIndex),
                                             SetDataOptions.NoOverwrite);
                }
            }
            // Only this pair's queue is emptied; the other pair keeps its own list until its next
            // turn.
            ringIndices.Clear();
        }

        /// <summary>
        /// Writes the 72 indices stored at ring1's slot. For each of the 12 quads it emits
        /// triangles (i of ring1, i of ring2, i+1 of ring1) and (i+1 of ring1, i of ring2, i+1 of
        /// ring2). Example: for slots 3 and 4, i = 0 writes 39, 52, 40, 40, 52, 53 starting at
        /// element 216.
        /// </summary>
        void SetUpIndicesFor2Rings(int ring1Index, int ring2Index)
        {
            int ring1VertexStart = ring1Index * NumberOfVerticesInRing;
            int ring2VertexStart = ring2Index * NumberOfVerticesInRing;
            int ring1IndexStart = ring1Index * NumberOfIndicesInRing;
            int index1 = 0, index2 = 0;
            int indexInSource = 0;
            for (int i = 0; i < NumberOfRings; i++)
            {
                index1 = ring1VertexStart + i;
                index2 = ring2VertexStart + i;
                indexInSource = 6 * i + ring1IndexStart;
                trianglesIndices[indexInSource] = index1;
                trianglesIndices[indexInSource + 1] = index2;
                trianglesIndices[indexInSource + 2] = index1 + 1;
                trianglesIndices[indexInSource + 3] = index1 + 1;
                trianglesIndices[indexInSource + 4] = index2;
                trianglesIndices[indexInSource + 5] = index2 + 1;
            }
        }

        /// <summary>
        /// Runs the HostRing overload under the same lock that creation and removal use.
        /// </summary>
        public void Refresh(ushort ribbonId)
        {
            HostRing tube;
            lock (SyncRoot)
            {
                tube = ribbonInfos.Get(ribbonId);
                Refresh(tube);
            }
        }
        /// <summary>
        /// Frees each slot of the tube by moving the last slot's ring into it, which keeps slots
        /// packed from zero, then releases the id.
        /// </summary>
        public void RemoveTube(ushort ribbonId)
        {
            HostRing tube; int[]  rings; List<int> ringIndices, cacheRingIndices; BitArray dirtyState, cacheDirtyState;
            int lastRing; int ringIndex;
            lock (SyncRoot)
            {
                tube = ribbonInfos.Get(ribbonId);
                rings = tube.Segments;
                ringIndices = ChangedRings[0];
                cacheRingIndices = ChangedRings[1];
                dirtyState = DirtyState[0];
                cacheDirtyState = DirtyState[1];
                for (int i = 0; i < rings.Length; i++)
                {
                    ringIndex = rings[i];Guard.Assert(ringIndex < MaxRingCount);
                    lastRing = ribbonInfo.Count - 1;
                    // A slot that is already the last one is simply dropped.
                    if (ringIndex != lastRing)
                    {
                        var info = ribbonInfo[lastRing];
                        var lastTube = ribbonInfos.Get(info.TubeIndex);
                        // Points the moved ring's tube at the ring's new slot.
                        lastTube.Segments[info.TubeVertexIndex - 1] = ringIndex;
                        // When the moved ring belongs to the tube being removed, no vertices or
                        // indices are copied; only its entry and its Segments value change.
                        if (info.TubeIndex != ribbonId)
                        {
                            // Both pairs have the slot marked and queued, because each pair
                            // uploads on its own turn.
                            dirtyState.Set(ringIndex, true);
                            cacheDirtyState.Set(ringIndex, true);
                            ringIndices.Add(ringIndex);
                            cacheRingIndices.Add(ringIndex);
                            int ringStart = ringIndex * NumberOfVerticesInRing;
                            int ringEnd = ringStart + NumberOfVerticesInRing;
                            int lastTubeRingStart = info.RingIndex * NumberOfVerticesInRing;
                            for (int last = ringStart; last < ringEnd; last++)
                            {
                                // Copies the moved ring's 13 vertices into the freed slot.
                                Vertices[last] = Vertices[lastTubeRingStart];
                                ++lastTubeRingStart;
                            }
                            // The moved ring was the last ring of its tube, so there is no next
                            // ring; its 72 indices are set to 0, which gives degenerate triangles.
                            if (info.TubeVertexIndex >= lastTube.Segments.Length)
                            {
                                int indexStart = ringIndex * NumberOfIndicesInRing;
                                int indexEnd = indexStart + NumberOfIndicesInRing;
                                for (int last = indexStart; last < indexEnd; last++)
                                {
                                    trianglesIndices[last] = 0;
                                }
                            }
                            else
                            {
                                var nextRing = lastTube.Segments[info.TubeVertexIndex];
                                SetUpIndicesFor2Rings(ringIndex, nextRing);
                            }
                            // The previous ring's indices still name the old slot, so they are
                            // rebuilt to point here and that slot is queued as well.
                            if (info.TubeVertexIndex > 1)
                            {
                                var prevRing = lastTube.Segments[info.TubeVertexIndex - 2];
                                Guard.Assert(prevRing < MaxRingCount);
                                ringIndices.Add(prevRing); cacheRingIndices.Add(prevRing);
                                dirtyState.Set(prevRing, true); cacheDirtyState.Set(prevRing, true);
                                SetUpIndicesFor2Rings(prevRing, ringIndex);
                            }
                        }
                        // The entry moves to the freed position carrying its new slot, and the
                        // last position is then removed.
                        info.RingIndex = ringIndex;
                        ribbonInfo[ringIndex] = info;
                        ribbonInfo.RemoveAt(lastRing);
                    }
                    else
                    {
                        ribbonInfo.RemoveAt(ringIndex);
                    }
                }
                ribbonInfos.Release(ribbonId);
            }
        }

        /// <summary>
        /// Appends the tube's rings at the end of the slot list, so a new tube's slots are
        /// consecutive, and writes each slot back into tube.Segments. Example: with 40 slots in use
        /// and a 3-ring tube, slots 40, 41 and 42 get TubeVertexIndex 1, 2 and 3.
        /// </summary>
        public ushort CreateTube(Vector3[] points, float ribbonWidth, int currentRingCount)
        {
            lock (SyncRoot)
            {
                ushort ribbonId = ((HandleAllocator)ribbonInfos).Allocate();
                Guard.Assert(currentRingCount < maxNumberOfSegmentsInTube);
                // Example: a currentRingCount of 25 with a maximum of 100 gives 0.25.
                float ratio = (float)currentRingCount / (float)maxNumberOfSegmentsInTube;
                HostRing tube = new HostRing(points, ribbonWidth, ratio, ribbonId);
                int[] tubeRings = tube.Segments;
                int ringCount = tubeRings.Length;
                var tubeInfo = new TubeRingRef { TubeIndex = ribbonId };
                for (int i = 0; i < ringCount; ++i)
                {
                    tubeInfo.TubeVertexIndex = (ushort)(i + 1);
                    int count = ribbonInfo.Count;
                    tubeInfo.RingIndex = tubeRings[i] = count;
                    Guard.Assert(ribbonInfo.Count < MaxRingCount);
                    ribbonInfo.Add(tubeInfo);
                }
                // Refresh runs before the tube is stored in the table under its id.
                Refresh(tube);
                ribbonInfos.items[(int)ribbonId] = tube;
                return ribbonId;
            }
        }

        /// <summary>
        /// Reads the table without taking the lock.
        /// </summary>
        public object GetTube(ushort ribbonId)
        {
            return ribbonInfos.Get(ribbonId);
        }

        
    }
    public class RenderableBase
    {
        protected float Scroll;
        protected float Height;
        protected float Depth;
        protected int Sides;
        protected int Rings;
        protected int SegmentCount;
        protected BatchContext Context;
        protected Matrix Transform;
        public SamplerState Sampler = SamplerState.LinearClamp;
        public DepthStencilState DepthState = DepthStencilState.Default;
        public BlendState Blend = BlendState.Opaque;
        protected RenderableBase(BatchContext context, int segmentCount)
        {
            this.Context = context;
            this.SegmentCount = segmentCount;
        }
        /// <summary>
        /// The step is negative, so ScrollForward lowers Scroll by 0.1 and ScrollBack raises it by
        /// 0.1.
        /// </summary>
        protected static float ScrollStep = -0.1f;
        public void ScrollForward()
        {
            Scroll += ScrollStep;
        }
        public void ScrollBack()
        {
            Scroll -= ScrollStep;
        }
        /// <summary>
        /// Sets Scroll absolutely: steps = 3 gives -0.3, the same value three ScrollForward calls
        /// reach from 0, up to float rounding.
        /// </summary>
        public void ScrollTo(int steps)
        {
            Scroll = steps * ScrollStep;
        }
        /// <summary>
        /// SetWorld and SetWorldMatrix both overwrite Transform; this one takes the matrix by ref.
        /// </summary>
        public void SetWorld(ref Matrix worldMatrix)
        {
            Transform = worldMatrix;
        }
        public Matrix GetWorldMatrix()
        {
            return Transform;
        }
        public void SetWorldMatrix(Matrix value)
        {
            Transform = value;
        }
        protected virtual void SetSegmentCount(int value)
        {
            SegmentCount = value;
        }
    }
    
}
