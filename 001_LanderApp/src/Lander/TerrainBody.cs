/*
 * Builds static terrain from a seeded midpoint-displacement height profile. TerrainGenerator turns
 * settings and a seed into a row of thin quad polygons, and the same seed and settings always give
 * the same shape. TerrainBody adds those polygons to a Farseer world, either as one compound body
 * or as one static body per polygon. Setting a segment index moves the bodies to index × Width
 * along X from the settings origin, so segments tile side by side, and recomputes Bounds. A step
 * counter allows fewer than ten CanStep successes per reset.
 */
using System.Collections.Generic;
using Daldevio.LanderApp;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Geometry;

namespace Lander
{
    public sealed class TerrainBody : System.IDisposable
    {
        private const int MaxSteps = 10;

        /// <summary>
        /// Read once per construction and copied into useCompound, so a later change does not alter
        /// how an existing terrain is moved or disposed.
        /// </summary>
        public static bool UseCompound;

        private bool useCompound;

        public AABox2 Bounds;

        private TerrainGenerator generator;

        /// <summary>
        /// In compound mode, the fixtures share one body, reached through Fixtures[0].Body.
        /// </summary>
        public List<Fixture> Fixtures;

        private int segmentIndex;

        private int stepCount;

        public TerrainBody(World world, TerrainSettings settings, int seed, object userData, int segmentIndex)
        {
            this.useCompound = UseCompound;
            this.generator = new TerrainGenerator(settings, seed);
            if (UseCompound)
            {
                this.Fixtures = FixtureFactory.CreateCompoundPolygon(world, this.generator.Polygons, 1, userData);
                this.Fixtures[0].Body.BodyType = BodyType.Static;
            }
            else
            {
                this.Fixtures = new List<Fixture>();
                foreach (Vertices polygon in this.generator.Polygons)
                {
                    Fixture fixture = FixtureFactory.CreatePolygon(world, polygon, 1, userData);
                    fixture.Body.BodyType = BodyType.Static;
                    this.Fixtures.Add(fixture);
                }
            }
            this.SetSegmentIndex(segmentIndex);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public TerrainGenerator GetGenerator()
        {
            return this.generator;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetSegmentIndex()
        {
            return this.segmentIndex;
        }

        /// <summary>
        /// For example, with Width 200, Origin.X -100 and index 3, the bodies move to X 500. Bounds
        /// then spans Width to the right and the generator's maximum height upward from that
        /// origin.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetSegmentIndex(int index)
        {
            this.segmentIndex = index;
            Vector2 origin = this.GetOrigin();
            if (this.useCompound)
            {
                this.Fixtures[0].Body.Position = origin;
            }
            else
            {
                foreach (Fixture fixture in this.Fixtures)
                {
                    fixture.Body.Position = origin;
                }
            }
            TerrainSettings settings = this.generator.GetSettings();
            this.Bounds = AABox2.FromMinMax(this.GetOrigin(), new Vector2(this.GetOrigin().X + settings.Width, this.GetOrigin().Y + this.generator.GetMaxHeight()));
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Vector2 GetOrigin()
        {
            TerrainSettings settings = this.generator.GetSettings();
            return new Vector2((float)this.GetSegmentIndex() * settings.Width + settings.Origin.X, settings.Origin.Y);
        }

        internal void ResetStepCount()
        {
            this.stepCount = 0;
        }

        /// <summary>
        /// The counter increments before the test, so the first nine calls after ResetStepCount
        /// return true and the tenth and later return false.
        /// </summary>
        internal bool CanStep()
        {
            this.stepCount++;
            if (this.stepCount < MaxSteps)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Setting Fixtures to null makes any further call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.Fixtures != null)
            {
                if (this.useCompound)
                {
                    this.Fixtures[0].Dispose();
                }
                else
                {
                    foreach (Fixture fixture in this.Fixtures)
                    {
                        fixture.Dispose();
                    }
                }
                this.Fixtures = null;
            }
        }
    }

    public sealed class TerrainSettings
    {
        public Vector2 Origin;

        /// <summary>
        /// Chains × (Segments + 1) gives the number of terrain quads; the defaults give 4 × 7 = 28.
        /// </summary>
        public int Chains = 4;

        public int Segments = 6;

        public float StartHeight = 1f;

        public float Roughness = 100f;

        public float Decay = 0.2f;

        public float Scale = 1f;

        public float Depth = 100f;

        public float Width = 200f;

        public float Thickness = 50f;
    }

    public sealed class TerrainGenerator
    {
        private TerrainSettings settings;
        private int seed;
        public List<Vertices> Polygons;
        private float maxHeight;

        public TerrainGenerator(TerrainSettings settings, int seed)
        {
            this.Initialize(settings, seed);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public TerrainSettings GetSettings()
        {
            return this.settings;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public float GetMaxHeight()
        {
            return this.maxHeight;
        }

        public void Initialize(TerrainSettings settings, int seed)
        {
            this.settings = settings;
            this.seed = seed;
            this.Generate();
        }

        /// <summary>
        /// Fills pointCount + 1 heights. The first point, the last point and chain 0's start are at
        /// StartHeight, and every other chain start is StartHeight plus a random amount up to
        /// Roughness. A stack of pending segments then sets each midpoint to the average of its
        /// ends plus a random rise up to Spread. Both halves are pushed back with Spread × 0.5 ×
        /// Decay until they are one step wide. With the defaults, a chain's spread is 100 × 0.5 ×
        /// 0.2 = 10, and its halves get 1. Rises are never negative, so displacement only lifts the
        /// profile.
        /// </summary>
        private void Generate()
        {
            this.Polygons = new List<Vertices>();
            int segments = this.settings.Segments;
            int pointCount = this.settings.Chains * (segments + 1);
            float[] heights = new float[pointCount + 1];
            System.Random random = new System.Random(this.seed);
            Segment[] pending = new Segment[pointCount];
            int chainLength = segments + 1;
            int top = this.settings.Chains;
            heights[0] = this.settings.StartHeight;

            for (int chain = 0; chain < this.settings.Chains; chain++)
            {
                int start = chainLength * chain;
                Segment segment = pending[chain];
                segment.Start = start;
                segment.End = start + chainLength;
                segment.Spread = this.settings.Roughness * 0.5f * this.settings.Decay;
                pending[chain] = segment;
                if (chain > 0 && chain + 1 < pointCount)
                {
                    heights[start] = this.settings.StartHeight + (float)random.NextDouble() * this.settings.Roughness;
                }
                else
                {
                    heights[start] = this.settings.StartHeight;
                }
            }
            heights[pointCount] = this.settings.StartHeight;

            while (top > 0)
            {
                top--;
                Segment current = pending[top];
                float startHeight = heights[current.Start];
                float endHeight = heights[current.End];
                int half = (current.End - current.Start) / 2;
                if (half <= 0)
                {
                    continue;
                }
                int middle = current.Start + half;
                heights[middle] = (startHeight + endHeight) * 0.5f + (float)random.NextDouble() * current.Spread;
                if (half > 1)
                {
                    float spread = current.Spread * 0.5f * this.settings.Decay;
                    Segment left = pending[top];
                    left.Start = current.Start;
                    left.End = middle;
                    left.Spread = spread;
                    pending[top] = left;
                    top++;
                    Segment right = pending[top];
                    right.Start = middle;
                    right.End = current.End;
                    right.Spread = spread;
                    pending[top] = right;
                    top++;
                }
                else if ((current.End - current.Start) % 2 == 1)
                {
                    heights[middle + 1] = (startHeight + endHeight) * 0.5f + (float)random.NextDouble() * current.Spread;
                }
            }

            // Each quad spans Width / pointCount along X (200 / 28 ≈ 7.14 by default). Its top
            // edge runs between neighboring heights, and the bottom edge lies 1 unit lower.
            // maxHeight considers only left heights and starts from the field's default of 0.
            float step = this.settings.Width / (float)pointCount;
            for (int index = 0; index < pointCount; index++)
            {
                float left = (float)index * step;
                float right = (float)(index + 1) * step;
                float leftHeight = heights[index];
                float rightHeight = heights[index + 1];
                if (leftHeight > this.maxHeight)
                {
                    this.maxHeight = leftHeight;
                }
                Vertices polygon = new Vertices();
                polygon.Add(new Vector2(left, leftHeight));
                polygon.Add(new Vector2(left, leftHeight - 1f));
                polygon.Add(new Vector2(right, rightHeight - 1f));
                polygon.Add(new Vector2(right, rightHeight));
                this.Polygons.Add(polygon);
            }
        }

        /// <summary>
        /// Start and End index into the heights array; Spread is the largest random rise added at
        /// the midpoint.
        /// </summary>
        private struct Segment
        {
            public int Start;
            public int End;
            public float Spread;
        }
    }
}
