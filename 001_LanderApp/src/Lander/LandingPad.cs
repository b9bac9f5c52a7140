/*
 * Represents a landing pad as a static Farseer body built from the "LandingPad_C" polygon set,
 * with the pad stored in the body's UserData, and draws it through the lander sprite atlas. Each
 * AddChild call draws the pad sprite. When the camera centre is within 250 units, it also draws an
 * indicator where the camera-to-pad segment meets a box 70% of the camera's extents. Serialize
 * writes the position and then the pad id, the order LandingPadType.Deserialize reads them back.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Common;
using FarseerPhysics.Factories;

using FarseerPhysics.Collision.Shapes;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Daldevio.Engine.Hidef;

using Daldevio.Engine.Resources;
using Daldevio.Framework;
using Geometry;
#pragma warning disable 1591

namespace Lander
{
	sealed class LandingPad : IGameObject, ISceneNode, IDisposable
	{
        private LanderSpriteAtlas screen;
        /// <summary>
        /// Sprite item index resolved once in the constructor and used for every pad draw.
        /// </summary>
        private Int32 spriteIndex;
		/// <summary>
		/// Every member reads the pad's body through fixtures[0].Body.
		/// </summary>
		private List<Fixture> fixtures;

		/// <summary>
		/// Counts AddChild calls and drives which frame argument the pad sprite gets.
		/// </summary>
		private Int32 frameCounter;
		private Int32 padId;

		private NodeLink<ISceneNode> nodeLink = NodeLink<ISceneNode>.Create();
		/// <summary>
		/// Scratch buffer of six vertices that each draw call fills and DrawNormalMapped consumes
		/// at once, so the pad and indicator draws reuse it in turn.
		/// </summary>
		private VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[ 6 ];

		public LandingPad( World world, LanderSpriteAtlas screen,
			Vector2 position, Int32 padId )
		{
			this.screen = screen;
			this.padId = padId;

			spriteIndex = this.screen.get_Drawer().GetSpriteIndex( (Int32)LanderSpriteAtlas.SpriteTypes.LandingPad );

			fixtures = FixtureFactory.CreateCompoundPolygon( world,
				this.screen.get_MapResource().GetRigidBody( "LandingPad_C" ).VertexLists, 1 );

			// The body is made static, positioned and tagged with this pad after creation, so the
			// pad can be recovered from the body.
			fixtures[ 0 ].Body.BodyType = BodyType.Static;
			fixtures[ 0 ].Body.Position = position;
			fixtures[ 0 ].Body.UserData = this;
		 }

		public NodeLink<ISceneNode> GetNodeLink()
		{
			return nodeLink;
		}

		public Int32 PadId()
		{
			return padId; 
		}

		public void AddChild( UpdateContext context )
		{
			SpriteItemResource item = screen.get_MapResource().SpriteItems[ spriteIndex ];
			// Maps the sprite's source width to 10.5 world units; for example, a 210-pixel-wide
			// sprite gives a scale of 0.05.
			Single scale = 10.5f / item.SourceWidth;

			Matrix transform = Matrix.CreateScale( scale );

			Vector2 position = fixtures[ 0 ].Body.Position;
			// Y is negated between the physics position and the draw transform.
			transform.Translation = new Vector3( position.X, -position.Y, 0 );

			++frameCounter;
			// The second argument is 1 on every tenth call and 0 otherwise.
			screen.DrawTransformed( spriteIndex, frameCounter % 10 == 0 ? 1 : 0, 0, 0, ref transform, Color.White, 0, vertices );
			screen.DrawNormalMapped( context.RenderState, vertices );

			AABox2 camera = GameSession.Instance.Camera;
			Vector2 offset = position - camera.Center;
			Single distance = offset.Length();

			// Beyond 250 units no indicator is drawn.
			if (distance > 250f)
				return;

			// Size is 0.015 of the camera's X extent times a factor of 0.2 plus 0.8 times the
			// eased value; an eased value of 0.5 gives a factor of 0.6.
			Single size = 0.015f * camera.Extents.X * (0.2f + 0.8f * Easing.EaseInOut( ScalarMath.InverseLerp( distance, 300f, 100f ) ));

			Single alpha = 1f;
			Vector2 cameraPosition = camera.Center;

			Vector2 nearest = default( Vector2 );
			Vector2 farthest = default( Vector2 );

			// The segment is tested against a box with 70% of the camera's extents.
			camera.Extents = camera.Extents * 0.7f;

			// Only a Quality.High result draws the indicator.
			switch ( Intersection.ClassifySegment( ref cameraPosition, ref position, ref camera, ref nearest, ref farthest ) )
			{
				case Quality.High:
					{
						SpriteItemResource lineItem = screen.get_Drawer().GetSpriteItem( (Int32)LanderSpriteAtlas.SpriteTypes.PadIndicator );

						scale = 0.1f * size;
						Matrix lineTransform = Matrix.Identity;

						offset.Normalize();
						// The upper 2x2 block forms a rotation from the normalized offset, scaled
						// by 0.1 times size, which turns the indicator toward the pad.
						lineTransform.M21 = -offset.X * scale;
						lineTransform.M22 = offset.Y * scale;
						lineTransform.M11 = offset.Y * scale;
						lineTransform.M12 = offset.X * scale;

						// Placed at the nearest intersection point, with Y negated as for the pad
						// and a Z of 0.01.
						lineTransform.M41 = nearest.X;
						lineTransform.M42 = -nearest.Y;
						lineTransform.M43 = 0.01f;

						Color color = Color.White;
						// alpha stays at 1, so A is 255.
						color.A = ( Byte )( 255 * alpha );

						SpriteRenderer.WriteQuad( screen.get_MapResource().SpriteMap, lineItem, 0, 0, 0, ref lineTransform, color, 0, vertices );
						screen.DrawNormalMapped( context.RenderState, vertices );
						break;
					}
			}
		}

		public void RemoveChild( UpdateContext context )
		{
		}

		public void Clear()
		{
		}

		public void Dispose()
		{
			fixtures[ 0 ].Dispose();
			// After this, any call that reads fixtures[0] throws a NullReferenceException, so
			// Dispose must come last.
			fixtures = null;
		}

		public Guid TypeId()
		{
			return LandingPadType.TypeGuid;
		}

		public void Serialize( Stream stream )
		{
			// Position is written first, then the pad id, the order LandingPadType.Deserialize
			// reads them.
			StreamVectorExtensions.WriteVector2( stream, fixtures[ 0 ].Body.Position );
			IntSerializer.Serialize( stream, padId );
		}

		public void Register()
		{
			// Adds the pad to the session's object list.
			GameSession.Instance.GetObjects().Add( this );
		}
	}
}
