/*
 * Rebuilds a LandingPad by reading its position and pad id in the order LandingPad.Serialize
 * writes them, then creating it in the session's world with the lander atlas; TypeGuid is also
 * what LandingPad.TypeId returns.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Geometry;

#pragma warning disable 1591

namespace Lander
{
	public sealed class LandingPadType : GameObjectType
	{
		public static Guid TypeGuid = new Guid( "{1CCF9500-C1A7-4335-9479-BC52C176CCEC}" );

		public Guid TypeId()
		{
			return TypeGuid;
		}

		public IGameObject Deserialize( Stream stream )
		{
			Vector2 position = default( Vector2 );
			StreamVectorExtensions.ReadVector2( stream, out position );

			Int32 padId;
			IntSerializer.Deserialize( stream, out padId );

			LandingPad pad = new LandingPad( GameSession.Instance.GetWorld(), GameSession.Instance.GetLanderAtlas(), position, padId );
			return pad;
		}
	}
}
