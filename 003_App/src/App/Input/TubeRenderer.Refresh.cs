using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace App.Input
{
    public sealed partial class TubeRenderer
    {
        /// <summary>
        /// Tessellates a tube: its ring i goes round point i + 1, facing the way from point i,
        /// with a radius of Radius times the tube's width. Each ring is joined to the tube's next ring;
        /// the last ring's faces are emptied. Texture u goes round the ring, v along the tube
        /// from the tube's start ratio. The rings are marked for upload into both buffers.
        /// </summary>
        void Refresh(HostRing tube)
        {
            Vector3[] points = tube.Vertices;
            int[] rings = tube.Segments;
            float radius = Radius * tube.MinRadius;
            for (int i = 0; i < rings.Length; i++)
            {
                int ringIndex = rings[i];
                Vector3 center = points[i + 1];
                Vector3 axis = Vector3.Normalize(center - points[i]);
                Vector3 reference = Math.Abs(axis.Y) < 0.99f ? Vector3.UnitY : Vector3.UnitX;
                Vector3 side = Vector3.Normalize(Vector3.Cross(axis, reference));
                Vector3 up = Vector3.Cross(side, axis);
                float v = tube.MaxRadius + (float)i / maxNumberOfSegmentsInTube;
                int vertexStart = ringIndex * NumberOfVerticesInRing;
                for (int ringVertex = 0; ringVertex < NumberOfVerticesInRing; ringVertex++)
                {
                    Vector3 spoke = UnitYUnitXRingVertices[ringVertex];
                    Vector3 normal = side * spoke.X + up * spoke.Y;
                    Vertices[vertexStart + ringVertex] = new VertexPositionNormalTexture(
                        center + normal * radius,
                        normal,
                        new Vector2((float)ringVertex / (NumberOfVerticesInRing - 1), v));
                }

                if (i + 1 < rings.Length)
                {
                    SetUpIndicesFor2Rings(ringIndex, rings[i + 1]);
                }
                else
                {
                    Array.Clear(trianglesIndices, ringIndex * NumberOfIndicesInRing, NumberOfIndicesInRing);
                }

                for (int buffer = 0; buffer < 2; buffer++)
                {
                    DirtyState[buffer].Set(ringIndex, true);
                    ChangedRings[buffer].Add(ringIndex);
                }
            }
        }
    }
}
