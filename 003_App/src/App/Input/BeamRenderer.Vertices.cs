using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Geometry;
namespace App.Input
{
	public sealed partial class BeamRenderer
	{
		/// <summary>
		/// Writes 18 vertices (three camera-facing quads: start cap, body, end cap) for every active beam.
		/// A beam's Scale is its age. Its width follows the curve through (Width, Opacity), (Height, Speed),
		/// (Depth, Weight), (Rotation, Friction), the settings' T0..T3 and S0..S3. A live beam (Start) holds at
		/// the third key; a fading one (Middle, after StartFade) runs on to the last key and is then released,
		/// as is a cleared one (End). Beams not drawn get empty vertices.
		/// </summary>
		private void BuildVertices(Camera camera)
		{
			Vector3 eye = Matrix.Invert(camera.View).Translation;
			HandleAllocator allocator = this.pool;
			VertexData[] beams = ((HandleTable<VertexData>)this.pool).items;
			Int32 activeCount = allocator.Count;
			for (Int32 k = 0; k < activeCount; k++)
			{
				UInt16 index = allocator.ActiveHandles[k];
				Int32 offset = k * 18;
				bool visible = true;
				switch (beams[index].Align)
				{
					case VertexData.Alignment.Start:
						beams[index].Scale = Math.Min(beams[index].Scale + this.elapsedTime, beams[index].Depth);
						break;
					case VertexData.Alignment.Middle:
						beams[index].Scale += this.elapsedTime;
						if (beams[index].Scale >= beams[index].Rotation)
						{
							this.pendingReleases[this.pendingReleaseCount++] = index;
							visible = false;
						}
						break;
					default:
						if (beams[index].Align == VertexData.Alignment.End)
						{
							this.pendingReleases[this.pendingReleaseCount++] = index;
						}
						visible = false;
						break;
				}
				if (!visible)
				{
					Array.Clear(this.vertices, offset, 18);
					continue;
				}
				WriteBeam(ref beams[index], ref eye, offset);
			}
		}

		private static float SizeAt(ref VertexData beam)
		{
			float age = beam.Scale;
			if (age <= beam.Width) return beam.Opacity;
			if (age <= beam.Height) return MathHelper.Lerp(beam.Opacity, beam.Speed, (age - beam.Width) / Math.Max(beam.Height - beam.Width, 1e-6f));
			if (age <= beam.Depth) return MathHelper.Lerp(beam.Speed, beam.Weight, (age - beam.Height) / Math.Max(beam.Depth - beam.Height, 1e-6f));
			if (age <= beam.Rotation) return MathHelper.Lerp(beam.Weight, beam.Friction, (age - beam.Depth) / Math.Max(beam.Rotation - beam.Depth, 1e-6f));
			return beam.Friction;
		}

		private void WriteBeam(ref VertexData beam, ref Vector3 eye, Int32 offset)
		{
			float halfWidth = 0.5f * SizeAt(ref beam);
			Vector3 start = beam.Position;
			Vector3 end = beam.Normal;
			Vector3 along = end - start;
			if (along.LengthSquared() > 0f) along.Normalize();
			Vector3 side = Vector3.Cross(eye - start, along);
			if (side.LengthSquared() > 0f) side.Normalize();
			side *= halfWidth;
			Vector3 cap = along * halfWidth;
			WriteQuad(offset, start - cap, start, ref side, 0f, 0.25f, beam.Tint);
			WriteQuad(offset + 6, start, end, ref side, 0.25f, 0.75f, beam.Tint);
			WriteQuad(offset + 12, end, end + cap, ref side, 0.75f, 1f, beam.Tint);
		}

		private void WriteQuad(Int32 offset, Vector3 from, Vector3 to, ref Vector3 side, float u0, float u1, Color color)
		{
			VertexPositionColorTexture a0 = new VertexPositionColorTexture(from - side, color, new Vector2(u0, 0f));
			VertexPositionColorTexture a1 = new VertexPositionColorTexture(from + side, color, new Vector2(u0, 1f));
			VertexPositionColorTexture b0 = new VertexPositionColorTexture(to - side, color, new Vector2(u1, 0f));
			VertexPositionColorTexture b1 = new VertexPositionColorTexture(to + side, color, new Vector2(u1, 1f));
			this.vertices[offset] = a0;
			this.vertices[offset + 1] = a1;
			this.vertices[offset + 2] = b0;
			this.vertices[offset + 3] = b0;
			this.vertices[offset + 4] = a1;
			this.vertices[offset + 5] = b1;
		}
	}
}
