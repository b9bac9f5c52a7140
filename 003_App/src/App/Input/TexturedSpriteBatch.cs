using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace App.Input
{
	/// <summary>
	/// Represents a painter which prepares and draws 2D geometry from vertex data with texture positions.
	/// </summary>
	public sealed class TexturedSpriteBatch : SpriteBatchBase, IDisposable
	{
		/// <summary>
		/// A <see cref="VertexBuffer"/> that stores vertex data.
		/// </summary>
		private VertexBuffer vertexBuffer;
		
		/// <summary>
		/// A <see cref="Texture2D"/> that contains the texture the painter uses.
		/// </summary>
		private Texture2D texture;
		
		/// <summary>
		/// A <see cref="BasicEffect"/> that handles rendering operations.
		/// </summary>
		private BasicEffect effect;

		/// <summary>
		/// An <see cref="EffectParameter"/> that stores the view matrix.
		/// </summary>
		private EffectParameter viewParameter;

		/// <summary>
		/// An <see cref="EffectParameter"/> that stores the projection matrix.
		/// </summary>
		private EffectParameter projectionParameter;

		/// <summary>
		/// Initializes a new <see cref="TexturedSpriteBatch"/> instance.
		/// </summary>
		/// <param name="manager">
		/// A <see cref="BatchContext"/> that provides the graphics device for the painter.
		/// </param>
		/// <param name="capacity">
		/// A <see cref="System.Int32"/> that specifies the initial capacity of the painter.
		/// </param>
		public TexturedSpriteBatch(BatchContext manager, int capacity) : base(manager, capacity)
		{
			CreateEffect(manager.GraphicsDevice);

			// This is sized from Vertices, which the base constructor has already allocated, so
			// the GPU buffer holds exactly as many vertices as the array.
			vertexBuffer = new VertexBuffer(
				manager.GraphicsDevice, 
				VertexPositionColorTexture.VertexDeclaration,
				Vertices.Length, 
				BufferUsage.WriteOnly
			);
		}

		private void CreateEffect(GraphicsDevice device)
		{
			// Create basic agnostic effect.
			effect = new BasicEffect(device);

			// Retrieve cached effect parameters.
			EffectParameterCollection parameters = effect.Parameters;
			viewParameter = parameters["View"];
			projectionParameter = parameters["Projection"];

			// Configure basic agnostic effect.
			effect.TextureEnabled = true;
			effect.VertexColorEnabled = true;
			effect.EmissiveColor = new Vector3(0, 0, 0);
			effect.AmbientLightColor = new Vector3(0, 0, 0);
			effect.LightingEnabled = false;
		}

		/// <summary>
		/// Resizes the painter.
		/// </summary>
		/// <param name="device">
		/// A <see cref="GraphicsDevice"/> that is used to fit internal buffers to the specified capacity.
		/// </param>
		/// <param name="capacity">
		/// A <see cref="System.Int32"/> that specifies the new capacity of the painter.
		/// </param>
		public void Resize(GraphicsDevice device, int capacity)
		{
			// Both counters are cleared because the vertex array may be replaced below, which
			// invalidates pending and uploaded triangles alike.
			Sides = Rings = 0;

			// This is taken before the base call so the comparison uses the capacity in effect
			// before resizing.
			bool resized = capacity != SegmentCount;

			// Call base method to recreate vertex data buffer.
			base.SetSegmentCount(capacity);

			if (resized)
			{
				// The GPU buffer is recreated to match the new array length. An unchanged capacity
				// keeps the existing buffer.
				vertexBuffer = new VertexBuffer(device, VertexPositionColorTexture.VertexDeclaration, Vertices.Length, BufferUsage.WriteOnly);
			}
		}
		
		/// <summary>
		/// Works with the <see cref="VertexBuffer"/> object to update GPU data.
		/// </summary>
		public void Flush()
		{
			// Sides marks how many triangles are already on the GPU, and only triangles from Sides
			// up to Rings are uploaded. With Sides 10 and Rings 14, 12 vertices starting at index
			// 30 go to byte offset 30 * stride.
			if (Sides != Rings)
			{
				int vertexStride = vertexBuffer.VertexDeclaration.VertexStride;

				// Only one vertex buffer update required.
				vertexBuffer.SetData(
					offsetInBytes: 3 * Sides * vertexStride, 
					data: Vertices,
					startIndex: 3 * Sides,
					elementCount: 3 * (Rings - Sides),
					vertexStride: vertexStride
				);
				
				// Marking these triangles as uploaded keeps the next Flush from sending them
				// again.
				Sides = Rings;
			}

			if (Rings > 0)
			{
				// Update matrices.
				effect.Projection = Context.GetCamera().Projection;
				effect.View = Context.GetCamera().View;
				effect.World = Transform;
				
				// Set device state.
				GraphicsDevice device = vertexBuffer.GraphicsDevice;

				device.BlendState = this.Blend;
				device.DepthStencilState = this.DepthState;
				// Culling is off, so triangle winding never hides a quad.
				device.RasterizerState = RasterizerState.CullNone;
				device.SamplerStates[0] = this.Sampler;

				// Setup the vertex buffer.
				device.SetVertexBuffer(vertexBuffer);

				// Render vertices.
				foreach (EffectPass pass in effect.CurrentTechnique.Passes)
				{
					pass.Apply();
					// The whole written range is drawn from vertex zero each time, not only the
					// newly uploaded triangles.
					device.DrawPrimitives(PrimitiveType.TriangleList, 0, Rings);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the texture.
		/// </summary>
		/// <returns>
		/// A <see cref="Texture2D"/> that specifies the texture.
		/// </returns>
		public Texture2D Texture
		{
			get
			{
				return texture;
			}

			set
			{
				if (texture == value)
				{
					return;
				}
				
				texture = value;
				effect.Texture = value;
				
				// AppendQuad divides texture bounds by these values to get texture coordinates, so
				// the texture must be set before quads are appended.
				Height = value.Width;
				Depth = value.Height;
			}
		}

		/// <summary>
		/// Disposes the painter.
		/// </summary>
		public void Dispose()
		{
			// Only the reference is dropped here. The texture is not disposed, so its owner stays
			// responsible for it.
			texture = null;

			effect.Dispose();
			vertexBuffer.Dispose();
			vertexBuffer = null;
		}
	}
}
