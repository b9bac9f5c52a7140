/*
 * Keeps a fixed-size pool of beams and draws all active beams with one textured BasicEffect under
 * additive blending. LoadContent must run before any beam call: it loads the named BeamSettings,
 * sizes the pool, the release queue and the vertex arrays from MaxActive, and then builds the
 * effect. AddBeam hands out a UInt16 handle, fills the pooled slot with endpoints and settings
 * values, and later calls change that slot's alignment stage through the handle. DrawBeams takes
 * its matrices from the camera, builds vertices, draws six triangles per active beam and then
 * frees queued handles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Daldevio;
using Daldevio.Engine;
using Daldevio.Engine.UI;
using Daldevio.Engine.UI.Effects.Beam;
using Geometry;
namespace App.Input
{
	public sealed partial class BeamRenderer : DrawableGameComponent
	{
		private System.String settingsName;

		private BeamSettings settings;

		private ContentManager content;

		private BasicEffect effect;

		private EffectParameter viewParameter;

		private EffectParameter projectionParameter;

		private EffectParameter viewportHeightParameter;

		private EffectParameter currentTimeParameter;

		/// <summary>
		/// Per-beam state addressed by UInt16 handle; its Count is the number of active beams that
		/// DrawBeams renders.
		/// </summary>
		private ValueHandleTable<VertexData> pool;

		/// <summary>
		/// Handles queued for release, freed together in FlushReleases after a draw; the array
		/// holds up to MaxActive entries.
		/// </summary>
		private UInt16 pendingReleaseCount;

		private UInt16[] pendingReleases;

		private DynamicVertexBuffer vertexBuffer;

		private VertexPositionColorTexture[] vertices;

		/// <summary>
		/// Seconds accumulated across all Update calls; elapsedTime holds only the latest frame's
		/// delta.
		/// </summary>
		private Single currentTime;

		private Single elapsedTime;

		public BeamRenderer(Game game, ContentManager content, String settingsName) : base(game)
		{
			this.content = content;
			this.settingsName = settingsName;
		}

		private static System.Random random = new System.Random();

		/// <summary>
		/// The slot is pinned with fixed so that fields can be written through a pointer; the end
		/// point is stored in Normal, matching AddBeam.
		/// </summary>
		public unsafe void SetEndpoints(UInt16 index, ref Vector3 start, ref Vector3 end)
		{
			fixed (VertexData* beam = &((HandleTable<VertexData>)this.pool).items[(Int32)index])
			{
				(*beam).Position = start;
				(*beam).Normal = end;
			}
		}

		protected override void LoadContent()
		{
			// Settings must load first, because the pool size, vertex counts, texture name and
			// DrawOrder below all come from them.
			this.settings = this.content.Load<BeamSettings>("Beams/" + this.settingsName);
			this.pool = new ValueHandleTable<VertexData>(this.settings.MaxActive);
			this.pendingReleases = new UInt16[(Int32)this.settings.MaxActive];
			// Each beam uses 18 vertices, which is 6 triangles; MaxActive 10 gives 180 vertices.
			Int32 length = (Int32)(this.settings.MaxActive * 18);
			this.vertices = new VertexPositionColorTexture[length];
			this.InitializeEffect();
			this.vertexBuffer = new DynamicVertexBuffer(base.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, length, BufferUsage.WriteOnly);
		}

		private unsafe void InitializeEffect()
		{
			this.effect = new BasicEffect(base.GraphicsDevice);
			EffectParameterCollection parameters = ((Effect)this.effect).Parameters;
			this.viewParameter = parameters["View"];
			this.projectionParameter = parameters["Projection"];
			this.viewportHeightParameter = parameters["ViewportHeight"];
			this.currentTimeParameter = parameters["CurrentTime"];
			this.effect.TextureEnabled = true;
			this.effect.VertexColorEnabled = true;
			Texture2D texture = this.content.Load<Texture2D>("Beams/" + this.settings.TextureName);
			this.effect.Texture = texture;
			this.DrawOrder = this.settings.DrawOrder;
		}

		public override void Update(GameTime gameTime)
		{
			this.elapsedTime = (Single)gameTime.ElapsedGameTime.TotalSeconds;
			this.currentTime += (Single)gameTime.ElapsedGameTime.TotalSeconds;
		}

		public void DrawBeams(Camera camera)
		{
			// With no active beams there is nothing to draw, and queued releases also wait until a
			// later draw.
			Int32 activeCount = ((HandleAllocator)this.pool).Count;
			if (activeCount == 0)
			{
				return;
			}
			this.effect.Projection = camera.Projection;
			this.effect.View = camera.View;
			this.effect.World = Matrix.Identity;
			this.BuildVertices(camera);
			this.SetRenderStates();
			// Six triangles per active beam, so 3 beams draw 18 triangles from the first 54
			// vertices.
			Int32 primitiveCount = activeCount * 6;
			using (EffectPassCollection.Enumerator passEnumerator = ((Effect)this.effect).CurrentTechnique.Passes.GetEnumerator())
			{
				while (passEnumerator.MoveNext())
				{
					passEnumerator.Current.Apply();
					base.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, this.vertices, 0, primitiveCount);
				}
			}
			// Releases run after drawing, so the queued handles are still drawn during this frame.
			this.FlushReleases();
		}

		private void FlushReleases()
		{
			if (this.pendingReleaseCount > 0)
			{
				for (Int32 index = 0; index < (Int32)this.pendingReleaseCount; index++)
				{
					((HandleAllocator)this.pool).Release(this.pendingReleases[index]);
				}
				this.pendingReleaseCount = 0;
			}
		}

		private void SetRenderStates()
		{
			// Additive blending makes overlapping beams order-independent, and depth-read means
			// beams are hidden by scene geometry without writing depth themselves.
			base.GraphicsDevice.BlendState = BlendState.Additive;
			base.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
		}

		/// <summary>
		/// DrawBeams overwrites both matrices from its camera, so these values last only until the
		/// next DrawBeams call.
		/// </summary>
		public void SetMatrices(ref Matrix view, ref Matrix projection)
		{
			this.effect.View = view;
			this.effect.Projection = projection;
		}

		public unsafe UInt16 AddBeam(ref Vector3 start, ref Vector3 end)
		{
			UInt16 index = ((HandleAllocator)this.pool).Allocate();
			// The value 65535 marks a full pool; it is passed back unchanged, and RemoveBeam
			// ignores it.
			if (index == 65535)
			{
				return index;
			}
			// Each channel comes from Random.Next(255), so it lies in 0 to 254.
			Color tint = new Color((Int32)((Byte)BeamRenderer.random.Next(255)), (Int32)((Byte)BeamRenderer.random.Next(255)), (Int32)((Byte)BeamRenderer.random.Next(255)), (Int32)((Byte)BeamRenderer.random.Next(255)));
			fixed (VertexData* beam = &((HandleTable<VertexData>)this.pool).items[(Int32)index])
			{
				(*beam).Tint = tint;
				(*beam).Align = VertexData.Alignment.Start;
				(*beam).Position = start;
				(*beam).Normal = end;
				(*beam).Scale = 0f;
				(*beam).Width = this.settings.T0;
				(*beam).Height = this.settings.T1;
				(*beam).Depth = this.settings.T2;
				(*beam).Rotation = this.settings.T3;
				(*beam).Opacity = this.settings.S0;
				(*beam).Speed = this.settings.S1;
				(*beam).Weight = this.settings.S2;
				(*beam).Friction = this.settings.S3;
			}
			return index;
		}

		public void RemoveBeam(UInt16 index)
		{
			if (index != 65535)
			{
				((HandleAllocator)this.pool).Release(index);
			}
		}

		/// <summary>
		/// Moves the beam to its Middle stage; the handle is not range-checked.
		/// </summary>
		public void StartFade(UInt16 index)
		{
			((HandleTable<VertexData>)this.pool).items[(Int32)index].Align = VertexData.Alignment.Middle;
		}

		/// <summary>
		/// Sets the End stage and resets Scale to 0, the same Scale value that AddBeam starts from.
		/// </summary>
		public unsafe void ClearBeam(UInt16 index)
		{
			fixed (VertexData* beam = &((HandleTable<VertexData>)this.pool).items[(Int32)index])
			{
				(*beam).Align = VertexData.Alignment.End;
				(*beam).Scale = 0f;
			}
		}
	}
}
