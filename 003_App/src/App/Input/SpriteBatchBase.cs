using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace App.Input
{
	/// <summary>
	/// Represents a painter which prepares 2D geometry from quads.
	/// </summary>
	public class SpriteBatchBase : RenderableBase
	{
		/// <summary>
		/// A <see cref="System.Boolean"/> that specifies whether writing wraps around when the buffer is full.
		/// </summary>
		protected bool CanWrap;

		/// <summary>
		/// A <see cref="VertexPositionColorTexture[]"/> array that stores the vertex data.
		/// </summary>
		protected VertexPositionColorTexture[] Vertices;

		/// <summary>
		/// Initializes a new <see cref="SpriteBatchBase"/> instance.
		/// </summary>
		/// <param name="manager">
		/// A <see cref="BatchContext"/> that the painter draws with.
		/// </param>
		/// <param name="capacity">
		/// A <see cref="System.Int32"/> that specifies the initial triangle capacity.
		/// </param>
		protected SpriteBatchBase(BatchContext manager, int capacity) : base(manager, capacity)
		{
			// Each triangle takes three vertices, so a capacity of 100 triangles holds 300
			// vertices, which is room for 50 quads.
			int maxVertices = capacity * 3;
			Vertices = new VertexPositionColorTexture[maxVertices];
		}

		/// <summary>
		/// Resizes internal arrays to match the specified capacity.
		/// </summary>
		/// <param name="capacity">
		/// A <see cref="System.Int32"/> that specifies the new triangle capacity.
		/// </param>
		protected override void SetSegmentCount(int capacity)
		{
			// A new array starts empty, so it is reallocated only when the count changes. An
			// unchanged count keeps the vertices already written.
			if (capacity != SegmentCount)
			{
				int maxVertices = capacity * 3;
				Vertices = new VertexPositionColorTexture[maxVertices];
			}

			base.SetSegmentCount(capacity);
		}

		/// <summary>
		/// Draws a quad.
		/// </summary>
		/// <param name="outerBounds">
		/// A <see cref="Rectangle"/> that specifies the boundaries of the quad.
		/// </param>
		/// <param name="innerBounds">
		/// A <see cref="Rectangle"/> that specifies the boundaries of the texture to draw.
		/// </param>
		/// <param name="color">
		/// A <see cref="Color"/> that specifies the color to draw.
		/// </param>
		/// <param name="z">
		/// A <see cref="System.Single"/> that specifies the depth offset.
		/// </param>
		private void AppendQuad(ref Rectangle outerBounds, ref Rectangle innerBounds, Color color, float z)
		{
			float left = outerBounds.Left;
			float bottom = outerBounds.Bottom;
			float right = outerBounds.Right;
			float top = outerBounds.Top;
			// The cast forces float division; integer division would truncate every coordinate to
			// 0 or 1. Height and Depth hold the texture's width and height, so a left edge of 32
			// on a 128-wide texture gives u1 = 0.25.
			float u1 = (float)innerBounds.Left / Height;
			float u2 = (float)innerBounds.Right / Height;
			float v1 = (float)innerBounds.Top / Depth;
			float v2 = (float)innerBounds.Bottom / Depth;
			float elevation = Scroll + RenderableBase.ScrollStep * z;
			// Rings counts the triangles written so far, and each triangle takes three slots in
			// Vertices.
			int writeOffset = Rings * 3;

			// Corners are written bottom-left, top-left, bottom-right, top-right. The last two
			// slots repeat bottom-right and top-left, giving triangles (0,1,2) and (3,2,1) that
			// share the diagonal.
			ref VertexPositionColorTexture vertex0 = ref Vertices[writeOffset];
			vertex0 = new VertexPositionColorTexture
			{
				Position = new Vector3(left, bottom, elevation),
				Color = color,
				TextureCoordinate = new Vector2(u1, v2)
			};

			ref VertexPositionColorTexture vertex1 = ref Vertices[writeOffset + 1];
			vertex1 = new VertexPositionColorTexture
			{
				Position = new Vector3(left, top, elevation),
				Color = color,
				TextureCoordinate = new Vector2(u1, v1)
			};

			ref VertexPositionColorTexture vertex2 = ref Vertices[writeOffset + 2];
			vertex2 = new VertexPositionColorTexture
			{
				Position = new Vector3(right, bottom, elevation),
				Color = color,
				TextureCoordinate = new Vector2(u2, v2)
			};

			ref VertexPositionColorTexture vertex3 = ref Vertices[writeOffset + 3];
			vertex3 = new VertexPositionColorTexture
			{
				Position = new Vector3(right, top, elevation),
				Color = color,
				TextureCoordinate = new Vector2(u2, v1)
			};

			ref VertexPositionColorTexture vertex4 = ref Vertices[writeOffset + 4];
			vertex4 = vertex2;

			ref VertexPositionColorTexture vertex5 = ref Vertices[writeOffset + 5];
			vertex5 = vertex1;
			
			// A quad is two triangles, so the count advances by two after six vertices.
			Rings += 2;

			DepthBufferOverflowCheck();
		}
		
		/// <summary>
		/// Draws a quad.
		/// </summary>
		/// <param name="outerBounds">
		/// A <see cref="Rectangle"/> that specifies the boundaries of the quad.
		/// </param>
		/// <param name="innerBounds">
		/// A <see cref="Rectangle"/> that specifies the boundaries of the texture to draw.
		/// </param>
		/// <param name="color">
		/// A <see cref="Color"/> that specifies the color to draw.
		/// </param>
		/// <param name="z">
		/// A <see cref="System.Single"/> that specifies the depth offset.
		/// </param>
		public void AppendQuad(Rectangle outerBounds, Rectangle innerBounds, Color color, float z)
		{
			AppendQuad(ref outerBounds, ref innerBounds, color, z);
		}

		/// <summary>
		/// Draws a series of unit quads.
		/// </summary>
		/// <param name="data">
		/// A <see cref="VertexPositionColorTexture[]"/> array that specifies the quad vertex data.
		/// </param>
		public void AppendQuads(VertexPositionColorTexture[] data)
		{
			// Integer division drops trailing vertices that do not form a full quad, so 10
			// vertices give 2 quads.
			AppendQuads(data, 0, data.Length / 4);
		}

		/// <summary>
		/// Draws a series of unit quads.
		/// </summary>
		/// <param name="data">
		/// A <see cref="VertexPositionColorTexture[]"/> array that specifies the quad vertex data.
		/// </param>
		/// <param name="offset">
		/// A <see cref="System.Int32"/> that specifies the index of the first vertex.
		/// </param>
		/// <param name="quadCount">
		/// A <see cref="System.Int32"/> that specifies the quad count.
		/// </param>
		public void AppendQuads(VertexPositionColorTexture[] data, int offset, int quadCount)
		{
			int end = offset + quadCount * 4;

			// Each source quad supplies four corners in the same order AppendQuad writes them.
			// Corners 2 and 1 are repeated to close the second triangle.
			for (int index = offset; index < end; index += 4)
			{
				int writeOffset = Rings * 3;

				ref VertexPositionColorTexture vertex0 = ref Vertices[writeOffset];
				vertex0 = data[index];

				ref VertexPositionColorTexture vertex1 = ref Vertices[writeOffset + 1];
				vertex1 = data[index + 1];

				ref VertexPositionColorTexture vertex2 = ref Vertices[writeOffset + 2];
				vertex2 = data[index + 2];

				ref VertexPositionColorTexture vertex3 = ref Vertices[writeOffset + 3];
				vertex3 = data[index + 3];

				ref VertexPositionColorTexture vertex4 = ref Vertices[writeOffset + 4];
				vertex4 = data[index + 2];

				ref VertexPositionColorTexture vertex5 = ref Vertices[writeOffset + 5];
				vertex5 = data[index + 1];

				Rings += 2;

				DepthBufferOverflowCheck();
			}
		}

		/// <summary>
		/// Checks whether the vertex data has reached the capacity, wrapping around when allowed and failing when exceeded.
		/// </summary>
		private void DepthBufferOverflowCheck()
		{
			// Writing continues while fewer triangles than SegmentCount have been written.
			if (Rings < SegmentCount)
			{
				return;
			}

			// With wrapping, writing restarts at slot zero and overwrites the oldest triangles.
			if (CanWrap)
			{
				Rings = 0;
				return;
			}

			if (Rings > SegmentCount)
			{
				throw new Exception();
			}
		}

		/// <summary>
		/// Draws an unindexed sequence of triangles.
		/// </summary>
		/// <param name="primitives">
		/// A <see cref="VertexPositionColorTexture[]"/> array that specifies the vertex data.
		/// </param>
		public void AppendTriangles(VertexPositionColorTexture[] primitives)
		{
			AppendTriangles(primitives, 0, primitives.Length);
		}
		
		/// <summary>
		/// Draws an unindexed sequence of triangles.
		/// </summary>
		/// <param name="primitives">
		/// A <see cref="VertexPositionColorTexture[]"/> array that specifies the triangle vertex data.
		/// </param>
		/// <param name="offset">
		/// A <see cref="System.Int32"/> that specifies the index of the first vertex.
		/// </param>
		/// <param name="count">
		/// A <see cref="System.Int32"/> that specifies the number of vertices.
		/// </param>
		public void AppendTriangles(VertexPositionColorTexture[] primitives, int offset, int count)
		{
			int end = offset + count;
			
			// Each step reads three vertices up to index + 2, so count is expected to be a
			// multiple of three.
			for (int index = offset; index < end; index += 3)
			{
				int writeOffset = Rings * 3;

				ref VertexPositionColorTexture vertex0 = ref Vertices[writeOffset];
				vertex0 = primitives[index];

				ref VertexPositionColorTexture vertex1 = ref Vertices[writeOffset + 1];
				vertex1 = primitives[index + 1];

				ref VertexPositionColorTexture vertex2 = ref Vertices[writeOffset + 2];
				vertex2 = primitives[index + 2];

				Rings += 1;

				DepthBufferOverflowCheck();
			}
		}
	}
}
