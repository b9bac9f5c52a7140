/*
 * Builds and draws the ground graphics for one piece of terrain. Each polygon gets a textured fill
 * quad reaching down to y = -100 and a thin strip along its upper edge. The constructor creates a
 * TerrainBody and queues a job on the session scheduler. That job's callback builds the fill
 * batch, then the edge batch and the flatness-sorted segment list, and only then sets IsBuilt.
 * Render and TryGetRandomPoint do nothing until IsBuilt is set, and Dispose asserts it. Dispose
 * hands both sprite batches to static pools, which later builds pop from before creating new ones.
 */
namespace Lander
{
    internal static class DisplayConstants
    {
        public const int ItemSize = 72;
        public const int LowWidth = 640;
        public const int SmallSize = 128;
        public const int ReferenceWidth = 1152;
        public const int ItemSpacing = 72;
        public const int PanelHeight = 222;
        public const int MediumSize = 128;
        public const int MarginSmall = 90;
        public const int LowHeight = 360;
        public const int ReferenceHeight = 648;
        /// <summary>
        /// Unlike the const values above, this is a mutable static field, so it can be changed at
        /// run time. Both width and height pairs above have a 16:9 ratio: 640/360 and 1152/648 are
        /// each about 1.778.
        /// </summary>
        public static int DefaultScale = 100;
    }
    /// <summary>
    /// Adds no behaviour of its own; the constructor passes every argument unchanged to
    /// RevealingText.
    /// </summary>
    internal sealed class TintedLayer : global::App.Input.RevealingText
    {
        public TintedLayer(global::App.Input.ISpriteBatch host, global::System.Int32 x, global::System.Int32 y, global::Microsoft.Xna.Framework.Color color, global::System.Byte alpha, global::System.Int64 start, global::System.Int64 end)
            : base(host, x, y, color, alpha, start, end)
        {
        }
    }
    public sealed class TerrainDecal : global::System.IDisposable
    {
        public TerrainDecal(global::App.Input.BatchContext context, global::Microsoft.Xna.Framework.Graphics.Texture2D texture, global::FarseerPhysics.Dynamics.World world, TerrainSettings settings, global::System.Int32 index, global::System.Int32 seed)
        {
            // The body receives this decal, and IsExpired, Refresh, Priority and every build step
            // read from it.
            terrainBody = new global::Lander.TerrainBody(world, settings, index, this, seed);
            global::Lander.TerrainDecal.DecalRequest request = new global::Lander.TerrainDecal.DecalRequest();
            request.Body = context;
            request.Texture = texture;
            // Building is deferred to the scheduler callback rather than done here, so IsBuilt
            // stays false until OnBuildRequested runs.
            GameSession.Instance.GetScheduler().Enqueue(global::Geometry.JobScheduler.EmptyHandle, new global::Geometry.JobCompletedHandler(this.OnBuildRequested), 0u, request);
        }
        private void OnBuildRequested(global::System.UInt32 id, global::Geometry.CallbackArgs state)
        {
            // The state must be the DecalRequest queued by the constructor; any other type makes
            // this cast throw.
            global::Lander.TerrainDecal.DecalRequest request = (global::Lander.TerrainDecal.DecalRequest)state;
            this.BuildFill(request.Body, request.Texture);
            this.BuildEdge(request.Body);
            // Set last, because Render, Dispose and TryGetRandomPoint read fillBatch, edgeBatch
            // and sortedSegments once this is true.
            this.IsBuilt = true;
        }
        public void Render()
        {
            if (!this.IsBuilt)
            {
                return;
            }
            // Fill is flushed before edge. The edge batch has depth testing off, so the surface
            // strip is drawn over the fill behind it.
            this.fillBatch.Flush();
            this.edgeBatch.Flush();
        }
        public void Dispose()
        {
            // Disposing before the build callback has run fails this guard, because both batch
            // fields would still be unset.
            global::Geometry.Guard.AssertTrue(this.IsBuilt);
            this.terrainBody.Dispose();
            // The batches are returned to the pools instead of being released. The next BuildFill
            // and BuildEdge pop them and resize them for their own polygon count.
            global::Lander.TerrainDecal.FillBatchPool.Add(this.fillBatch);
            global::Lander.TerrainDecal.EdgeBatchPool.Add(this.edgeBatch);
        }
        internal global::System.Boolean IsExpired()
        {
            // True when the decal has not been built yet or when the body's CanStep reports true.
            return this.terrainBody.CanStep() || !this.IsBuilt;
        }
        internal void Refresh()
        {
            this.terrainBody.ResetStepCount();
        }
        public global::System.Int32 Priority()
        {
            return this.terrainBody.GetSegmentIndex();
        }
        internal global::System.Boolean TryGetRandomPoint(global::System.Random random, global::System.Single minFlatness, out global::Microsoft.Xna.Framework.Vector2 point)
        {
            if (!this.IsBuilt)
            {
                point = default(global::Microsoft.Xna.Framework.Vector2);
                return false;
            }
            global::System.Int32 candidateCount = 0;
            // sortedSegments is ordered from flattest to steepest, so the loop stops at the first
            // key below the threshold. Example: keys 1.0, 0.98, 0.7 with minFlatness 0.95 give
            // candidateCount 2.
            for (; candidateCount < this.sortedSegments.Length; candidateCount++)
            {
                if (this.sortedSegments[candidateCount].Key < minFlatness)
                {
                    break;
                }
            }
            if (candidateCount == 0)
            {
                point = default(global::Microsoft.Xna.Framework.Vector2);
                return false;
            }
            // The pick only ranges over the leading candidates, which then map back to polygon
            // indices through Index.
            global::System.Int32 pick = random.Next(candidateCount);
            global::FarseerPhysics.Common.Vertices segment = this.terrainBody.GetGenerator().Polygons[this.sortedSegments[pick].Index];
            point = (segment[0] + segment[3]) * 0.5f;
            // Polygon points are local to the body, so the origin is added to return a world
            // position.
            point = point + this.terrainBody.GetOrigin();
            return true;
        }
        private void BuildFill(global::App.Input.BatchContext context, global::Microsoft.Xna.Framework.Graphics.Texture2D texture)
        {
            global::System.Collections.Generic.List<global::FarseerPhysics.Common.Vertices> segments = this.terrainBody.GetGenerator().Polygons;
            global::System.Int32 count = segments.Count;
            // The pool is used like a stack, taking from the end. A reused batch keeps the sampler
            // and depth state it was given when it was first created.
            if (global::Lander.TerrainDecal.FillBatchPool.Count > 0)
            {
                this.fillBatch = global::Lander.TerrainDecal.FillBatchPool[global::Lander.TerrainDecal.FillBatchPool.Count - 1];
                global::Lander.TerrainDecal.FillBatchPool.RemoveAt(global::Lander.TerrainDecal.FillBatchPool.Count - 1);
                this.fillBatch.Resize(context.GraphicsDevice, count * 2);
            }
            else
            {
                this.fillBatch = new global::App.Input.TexturedSpriteBatch(context, count * 2);
                ((global::App.Input.RenderableBase)this.fillBatch).Sampler = global::Microsoft.Xna.Framework.Graphics.SamplerState.LinearWrap;
                ((global::App.Input.RenderableBase)this.fillBatch).DepthState = global::Microsoft.Xna.Framework.Graphics.DepthStencilState.Default;
            }
            global::Microsoft.Xna.Framework.Vector2 origin = this.terrainBody.GetOrigin();
            // Vertices stay in body-local coordinates; this matrix moves the whole batch to the
            // body's origin and sets its depth to DepthOffset.
            global::Microsoft.Xna.Framework.Matrix world = global::Microsoft.Xna.Framework.Matrix.CreateTranslation(new global::Microsoft.Xna.Framework.Vector3(origin, global::Lander.TerrainDecal.DepthOffset));
            ((global::App.Input.RenderableBase)this.fillBatch).SetWorld(ref world);
            // Four vertices per polygon, in the order top-left, bottom-left, top-right,
            // bottom-right, as set by the index variables below.
            global::Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] vertices = new global::Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[count * 4];
            global::System.Int32 vertexIndex = 0;
            // With the LinearWrap sampler, the texture repeats every 1 / 0.03, about 33.3 world
            // units, in both directions.
            global::System.Single textureScale = 0.03f;
            global::Microsoft.Xna.Framework.Color bottomColor = global::Microsoft.Xna.Framework.Color.Black;
            global::System.Collections.Generic.List<global::Lander.TerrainDecal.SortEntry> entries = new global::System.Collections.Generic.List<global::Lander.TerrainDecal.SortEntry>();
            for (global::System.Int32 segmentIndex = 0; segmentIndex < segments.Count; segmentIndex++)
            {
                global::FarseerPhysics.Common.Vertices segment = segments[segmentIndex];
                global::Microsoft.Xna.Framework.Vector2 topLeft = segment[0];
                // The bottom corners sit straight below the top corners at a fixed y of -100,
                // whatever the polygon's other points are.
                global::Microsoft.Xna.Framework.Vector2 bottomLeft = new global::Microsoft.Xna.Framework.Vector2(topLeft.X, -100f);
                global::Microsoft.Xna.Framework.Vector2 topRight = segment[3];
                global::Microsoft.Xna.Framework.Vector2 bottomRight = new global::Microsoft.Xna.Framework.Vector2(topRight.X, -100f);
                global::Microsoft.Xna.Framework.Vector2 direction = segment[3] - segment[0];
                direction.Normalize();
                // The dot product with UnitX is the cosine of the edge's angle from horizontal. A
                // level left-to-right edge gives 1, a 60-degree slope gives 0.5, and a vertical
                // edge gives 0.
                global::System.Single flatness = global::Microsoft.Xna.Framework.Vector2.Dot(direction, global::Microsoft.Xna.Framework.Vector2.UnitX);
                entries.Add(new global::Lander.TerrainDecal.SortEntry(segmentIndex, flatness));
                global::Microsoft.Xna.Framework.Vector2 scaledTopLeft = topLeft * textureScale;
                global::Microsoft.Xna.Framework.Vector2 scaledTopRight = topRight * textureScale;
                global::Microsoft.Xna.Framework.Vector2 scaledBottomRight = bottomRight * textureScale;
                // Subtracting the floored scaled top-left keeps texture coordinates small; with
                // wrap sampling this does not change the image. Example: top-left (50, 10) scales
                // to (1.5, 0.3), giving base (1, 0), leftU 0.5 and topLeftV -0.3.
                global::Microsoft.Xna.Framework.Vector2 textureBase = new global::Microsoft.Xna.Framework.Vector2((global::System.Single)global::System.Math.Floor(scaledTopLeft.X), (global::System.Single)global::System.Math.Floor(scaledTopLeft.Y));
                global::System.Single leftU = scaledTopLeft.X - textureBase.X;
                // V is negated because world y rises upward here. Continuing the example, the
                // bottom y of -100 scales to -3, so bottomV = -(-3 - 0) = 3.
                global::System.Single topLeftV = -(scaledTopLeft.Y - textureBase.Y);
                global::System.Single topRightV = -(scaledTopRight.Y - textureBase.Y);
                // The bottom-right corner shares topRight's X, so this is also the U for the
                // top-right vertex.
                global::System.Single rightU = scaledBottomRight.X - textureBase.X;
                global::System.Single bottomV = -(scaledBottomRight.Y - textureBase.Y);
                global::System.Int32 topLeftIndex = vertexIndex;
                global::System.Int32 bottomLeftIndex = vertexIndex + 1;
                global::System.Int32 bottomRightIndex = vertexIndex + 3;
                global::System.Int32 topRightIndex = vertexIndex + 2;
                vertices[topLeftIndex].Position = new global::Microsoft.Xna.Framework.Vector3(topLeft, 0f);
                vertices[topLeftIndex].TextureCoordinate.X = leftU;
                vertices[topLeftIndex].TextureCoordinate.Y = topLeftV;
                // Top vertices are white and bottom vertices black, so the vertex colour runs from
                // white at the surface to black at the bottom.
                vertices[topLeftIndex].Color = global::Microsoft.Xna.Framework.Color.White;
                vertices[bottomLeftIndex].Position = new global::Microsoft.Xna.Framework.Vector3(bottomLeft, 0f);
                vertices[bottomLeftIndex].TextureCoordinate.X = leftU;
                vertices[bottomLeftIndex].TextureCoordinate.Y = bottomV;
                vertices[bottomLeftIndex].Color = bottomColor;
                vertices[bottomRightIndex].Position = new global::Microsoft.Xna.Framework.Vector3(bottomRight, 0f);
                vertices[bottomRightIndex].TextureCoordinate.X = rightU;
                vertices[bottomRightIndex].TextureCoordinate.Y = bottomV;
                vertices[bottomRightIndex].Color = bottomColor;
                vertices[topRightIndex].Position = new global::Microsoft.Xna.Framework.Vector3(topRight, 0f);
                vertices[topRightIndex].TextureCoordinate.X = rightU;
                vertices[topRightIndex].TextureCoordinate.Y = topRightV;
                vertices[topRightIndex].Color = global::Microsoft.Xna.Framework.Color.White;
                vertexIndex += 4;
            }
            this.fillBatch.AppendQuads(vertices);
            this.fillBatch.Texture = texture;
            global::Geometry.Guard.NotNull(texture);
            // CompareByKey orders entries by descending flatness, which TryGetRandomPoint depends
            // on to cut off the candidates with a single scan.
            entries.Sort(global::Lander.TerrainDecal.CompareByKey);
            this.sortedSegments = entries.ToArray();
        }
        private void BuildEdge(global::App.Input.BatchContext context)
        {
            global::System.Collections.Generic.List<global::FarseerPhysics.Common.Vertices> segments = this.terrainBody.GetGenerator().Polygons;
            global::System.Int32 count = segments.Count;
            // Separate pools keep edge batches, which use no depth test and non-premultiplied
            // blending, apart from fill batches, which use the default depth state.
            if (global::Lander.TerrainDecal.EdgeBatchPool.Count > 0)
            {
                this.edgeBatch = global::Lander.TerrainDecal.EdgeBatchPool[global::Lander.TerrainDecal.EdgeBatchPool.Count - 1];
                global::Lander.TerrainDecal.EdgeBatchPool.RemoveAt(global::Lander.TerrainDecal.EdgeBatchPool.Count - 1);
                this.edgeBatch.Resize(context.GraphicsDevice, count * 2);
            }
            else
            {
                this.edgeBatch = new global::App.Input.TexturedSpriteBatch(context, count * 2);
                ((global::App.Input.RenderableBase)this.edgeBatch).Sampler = global::Microsoft.Xna.Framework.Graphics.SamplerState.LinearWrap;
                ((global::App.Input.RenderableBase)this.edgeBatch).DepthState = global::Microsoft.Xna.Framework.Graphics.DepthStencilState.None;
                ((global::App.Input.RenderableBase)this.edgeBatch).Blend = global::Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied;
            }
            global::Microsoft.Xna.Framework.Vector2 origin = this.terrainBody.GetOrigin();
            global::Microsoft.Xna.Framework.Matrix world = global::Microsoft.Xna.Framework.Matrix.CreateTranslation(new global::Microsoft.Xna.Framework.Vector3(origin, global::Lander.TerrainDecal.DepthOffset));
            ((global::App.Input.RenderableBase)this.edgeBatch).SetWorld(ref world);
            // Each quad spans from EdgeOffset above the surface down to EdgeWidth below that, so
            // from 0.4 above to 2.6 below along the offset direction.
            global::Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] vertices = new global::Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[count * 4];
            global::System.Int32 vertexIndex = 0;
            global::System.Single textureScale = 0.03f;
            for (global::System.Int32 segmentIndex = 0; segmentIndex < segments.Count; segmentIndex++)
            {
                global::FarseerPhysics.Common.Vertices segment = segments[segmentIndex];
                global::Microsoft.Xna.Framework.Vector2 topLeft;
                global::Microsoft.Xna.Framework.Vector2 bottomLeft;
                global::Microsoft.Xna.Framework.Vector2 topRight;
                global::Microsoft.Xna.Framework.Vector2 bottomRight;
                global::Microsoft.Xna.Framework.Vector2 direction;
                // The first segment's left end has no neighbour, so its offset is straight up.
                if (segmentIndex == 0)
                {
                    direction = global::Microsoft.Xna.Framework.Vector2.Normalize(segment[3] - segment[0]);
                    topLeft = new global::Microsoft.Xna.Framework.Vector2(segment[0].X, segment[0].Y + global::Lander.TerrainDecal.EdgeOffset);
                    bottomLeft = new global::Microsoft.Xna.Framework.Vector2(topLeft.X, topLeft.Y - global::Lander.TerrainDecal.EdgeWidth);
                }
                else
                {
                    global::FarseerPhysics.Common.Vertices previous = segments[segmentIndex - 1];
                    global::Microsoft.Xna.Framework.Vector2 back = previous[0] - segment[0];
                    direction = segment[3] - segment[0];
                    back.Normalize();
                    direction.Normalize();
                    // Adding the backward and forward unit vectors gives the bisector of the
                    // corner. If the previous polygon's point 3 equals this polygon's point 0, the
                    // result is the same vector the previous segment computes for its right
                    // corner, so the two strips share corner points.
                    global::Microsoft.Xna.Framework.Vector2 bisector = back + direction;
                    // A zero sum means the two edges are collinear and point in opposite
                    // directions from the joint, for example (-1, 0) and (1, 0). The offset then
                    // falls back to straight up.
                    if (bisector.X == 0f && bisector.Y == 0f)
                    {
                        bisector.Y = 1f;
                    }
                    else
                    {
                        // Flipping a downward bisector keeps the strip above the surface at both
                        // convex and concave joints. Example: back (-1, 0) and direction (0.6,
                        // 0.8) sum to (-0.4, 0.8), which normalizes to about (-0.447, 0.894).
                        if (bisector.Y < 0f)
                        {
                            bisector = -bisector;
                        }
                        bisector.Normalize();
                    }
                    topLeft = segment[0] + bisector * global::Lander.TerrainDecal.EdgeOffset;
                    bottomLeft = topLeft - bisector * global::Lander.TerrainDecal.EdgeWidth;
                }
                // The last segment's right end has no neighbour, so it mirrors the first segment's
                // vertical offset.
                if (segmentIndex + 1 == segments.Count)
                {
                    topRight = new global::Microsoft.Xna.Framework.Vector2(segment[3].X, segment[3].Y + global::Lander.TerrainDecal.EdgeOffset);
                    bottomRight = new global::Microsoft.Xna.Framework.Vector2(topRight.X, topRight.Y - global::Lander.TerrainDecal.EdgeWidth);
                }
                else
                {
                    global::FarseerPhysics.Common.Vertices next = segments[segmentIndex + 1];
                    global::Microsoft.Xna.Framework.Vector2 forward = next[3] - segment[3];
                    forward.Normalize();
                    // forward minus this segment's direction is the same bisector construction as
                    // the left corner, seen from the other side of the joint.
                    global::Microsoft.Xna.Framework.Vector2 bisector = forward - direction;
                    if (bisector.X == 0f && bisector.Y == 0f)
                    {
                        bisector.Y = 1f;
                    }
                    else
                    {
                        if (bisector.Y < 0f)
                        {
                            bisector = -bisector;
                        }
                        bisector.Normalize();
                    }
                    topRight = segment[3] + bisector * global::Lander.TerrainDecal.EdgeOffset;
                    bottomRight = topRight - bisector * global::Lander.TerrainDecal.EdgeWidth;
                }
                global::Microsoft.Xna.Framework.Vector2 scaledStart = segment[0] * textureScale;
                // U advances only with the horizontal span times 0.03, so a sloped segment is
                // stretched by the same amount as a level one of the same width.
                global::System.Single scaledLength = (segment[3].X - segment[0].X) * textureScale;
                global::Microsoft.Xna.Framework.Vector2 textureBase = new global::Microsoft.Xna.Framework.Vector2((global::System.Single)global::System.Math.Floor(scaledStart.X), (global::System.Single)global::System.Math.Floor(scaledStart.Y));
                global::System.Single startU = scaledStart.X - textureBase.X;
                global::System.Single endU = startU + scaledLength;
                global::System.Int32 topLeftIndex = vertexIndex;
                global::System.Int32 bottomLeftIndex = vertexIndex + 1;
                global::System.Int32 bottomRightIndex = vertexIndex + 3;
                global::System.Int32 topRightIndex = vertexIndex + 2;
                vertices[topLeftIndex].Position = new global::Microsoft.Xna.Framework.Vector3(topLeft, 0f);
                vertices[topLeftIndex].TextureCoordinate.X = startU;
                vertices[topLeftIndex].TextureCoordinate.Y = 0f;
                // Alpha goes from 255 on the top vertices to 0 on the bottom ones. With the
                // non-premultiplied blend state this fades the strip out as it goes down, while V
                // runs from 0 at the top to 1 at the bottom.
                vertices[topLeftIndex].Color = new global::Microsoft.Xna.Framework.Color(255, 255, 255, 255);
                vertices[bottomLeftIndex].Position = new global::Microsoft.Xna.Framework.Vector3(bottomLeft, 0f);
                vertices[bottomLeftIndex].TextureCoordinate.X = startU;
                vertices[bottomLeftIndex].TextureCoordinate.Y = 1f;
                vertices[bottomLeftIndex].Color = new global::Microsoft.Xna.Framework.Color(255, 255, 255, 0);
                vertices[bottomRightIndex].Position = new global::Microsoft.Xna.Framework.Vector3(bottomRight, 0f);
                vertices[bottomRightIndex].TextureCoordinate.X = endU;
                vertices[bottomRightIndex].TextureCoordinate.Y = 1f;
                vertices[bottomRightIndex].Color = new global::Microsoft.Xna.Framework.Color(255, 255, 255, 0);
                vertices[topRightIndex].Position = new global::Microsoft.Xna.Framework.Vector3(topRight, 0f);
                vertices[topRightIndex].TextureCoordinate.X = endU;
                vertices[topRightIndex].TextureCoordinate.Y = 0f;
                vertices[topRightIndex].Color = new global::Microsoft.Xna.Framework.Color(255, 255, 255, 255);
                vertexIndex += 4;
            }
            this.edgeBatch.AppendQuads(vertices);
            global::Geometry.Guard.NotNull(GameSession.Instance.GetSurfaceTexture());
            // The edge uses the session's surface texture, not the texture passed to the
            // constructor, which only the fill batch uses.
            this.edgeBatch.Texture = GameSession.Instance.GetSurfaceTexture();
        }
        /// <summary>
        /// Orders by descending key: a larger key sorts first, and equal keys return 0.
        /// </summary>
        private static global::System.Int32 CompareByKey(global::Lander.TerrainDecal.SortEntry first, global::Lander.TerrainDecal.SortEntry second)
        {
            if (first.Key == second.Key)
            {
                return 0;
            }
            if (first.Key < second.Key)
            {
                return 1;
            }
            return -1;
        }
        /// <summary>
        /// Z translation given to both batches' world matrices.
        /// </summary>
        private static global::System.Single DepthOffset = 0.1f;
        /// <summary>
        /// Shared by every TerrainDecal instance. Dispose adds to these pools and BuildFill and
        /// BuildEdge take from them.
        /// </summary>
        private static global::System.Collections.Generic.List<global::App.Input.TexturedSpriteBatch> FillBatchPool = new global::System.Collections.Generic.List<global::App.Input.TexturedSpriteBatch>();
        private static global::System.Collections.Generic.List<global::App.Input.TexturedSpriteBatch> EdgeBatchPool = new global::System.Collections.Generic.List<global::App.Input.TexturedSpriteBatch>();
        /// <summary>
        /// Created in the constructor and disposed in Dispose.
        /// </summary>
        private global::Lander.TerrainBody terrainBody;
        private global::App.Input.TexturedSpriteBatch fillBatch;
        private global::App.Input.TexturedSpriteBatch edgeBatch;
        private static global::System.Single EdgeOffset = 0.4f;
        private static global::System.Single EdgeWidth = 3f;
        /// <summary>
        /// Null until BuildFill runs; after that it holds one entry per polygon, flattest first.
        /// </summary>
        private global::Lander.TerrainDecal.SortEntry[] sortedSegments;
        public global::System.Boolean IsBuilt;
        public global::System.Boolean IsEnabled;
        /// <summary>
        /// Pairs a polygon index in the generator's Polygons list with that polygon's flatness,
        /// which serves as the sort key.
        /// </summary>
        private struct SortEntry
        {
            public SortEntry(global::System.Int32 index, global::System.Single key)
            {
                Index = index;
                Key = key;
            }
            public global::System.Int32 Index;
            public global::System.Single Key;
        }
        /// <summary>
        /// Carries the batch context and fill texture from the constructor to the scheduler
        /// callback. Its Dispose does nothing.
        /// </summary>
        private sealed class DecalRequest : global::Geometry.CallbackArgs, global::System.IDisposable
        {
            public global::App.Input.BatchContext Body;
            public global::Microsoft.Xna.Framework.Graphics.Texture2D Texture;
            public DecalRequest()
                : base()
            {
            }
            public void Dispose()
            {
            }
        }
    }
}
