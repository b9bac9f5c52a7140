/*
 * Provides two sprite atlases that load a sprite-map resource and build a sheet whose sprite names
 * come from their enum, so each enum value's integer is its sprite index. Static helpers build a
 * four-vertex quad for a lander sprite, either at a pixel offset or through a scaled translation
 * matrix. These helpers read the atlas from the game session, so that atlas's LoadContent must
 * have run before they are called.
 */
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework.Graphics;
using App.Input;
namespace Lander {
	public sealed class LanderSpriteAtlas :
		SpriteMapRenderer {
		public static string[] SpriteTypeNames;
		public enum SpriteTypes {
			AirLabel,
			AirTick,
			OverdriveLabel,
			OverdriveReady,
			OverdriveTick,
			DockLabel,
			DockTick,
			FuelLabel,
			FuelTick,
			GameOver,
			ShipIcon,
			LandingPad,
			NewHigh,
			PadIndicator,
			Ship,
			rings,
			RotateLeft,
			RotateRight,
			Tap,
			thrustcontrol,
			Yes,
			No,
			OK,
			zoomindicator,
			zoomrange,
		}//SpriteTypes
		/// <summary>
		/// This count must equal the number of SpriteTypes members (25). If it were larger,
		/// ToString on the extra indexes would give digits instead of names.
		/// </summary>
		const int SpriteCount = 25;
		static LanderSpriteAtlas() {
			SpriteTypeNames =
				new string[SpriteCount];
			for (int index = 0; index < SpriteCount; index++) {
				SpriteTypeNames[index] =
					((SpriteTypes) index).ToString();
			}
		}
		enum ToggleState {
			Off,
			On,
		}//ToggleState
		public LanderSpriteAtlas() {
		}
		public override void LoadContent(GraphicsDevice device,
			Microsoft.Xna.Framework.Content.ContentManager content) {
			// The sheet is built after the resource is loaded, pairing the resource with the names
			// in enum order.
			spriteMapResource =
				content.Load<SpriteMapResource>("LanderAtlas");
			spriteSheet = new
			SpriteSheet(
				get_MapResource(),
				SpriteTypeNames
			);
		}
		public static Microsoft.Xna.Framework.Graphics.
			VertexPositionColorTexture[] BuildSpriteVertices(
			int x,
			int y,
			SpriteTypes spriteType) {
			Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] vertices =
				new Microsoft.Xna.Framework.Graphics.
				VertexPositionColorTexture[4];
			var transform = Microsoft.Xna.Framework.Matrix.Identity;
			var texture = GameSession.Instance.GetLanderAtlas().
				get_MapResource().SpriteMap;
			Daldevio.Engine.Resources.SpriteItemResource item =
				GameSession.Instance.GetLanderAtlas().
				get_Drawer().GetSpriteItem(
				(int) spriteType);
			// The transform is the identity, so the position comes only from the x and y
			// arguments.
			SpriteRenderer.WriteQuad(texture, item,
				0, x, y, ref transform, Microsoft.Xna.Framework.Color.White, 0, vertices);
			return vertices;
		}
		public static Microsoft.Xna.Framework.Graphics.
			VertexPositionColorTexture[] BuildSpriteVertices(
			int x,
			int y,
			SpriteTypes spriteType,
			float scale) {
			Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[] vertices =
				new Microsoft.Xna.Framework.Graphics.
				VertexPositionColorTexture[4];
			// The scale is applied about the sprite origin and then M41/M42 translate it, so the
			// pixel offsets passed below are 0. For example, scale 2 at (100, 50) moves a corner
			// at (10, 0) to (120, 50).
			var transform = Microsoft.Xna.Framework.Matrix.CreateScale(scale);
			transform.M41 = x;
			transform.M42 = y;
			var texture = GameSession.Instance.GetLanderAtlas().
				get_MapResource().SpriteMap;
			Daldevio.Engine.Resources.SpriteItemResource item =
				GameSession.Instance.GetLanderAtlas().
				get_Drawer().GetSpriteItem(
				(int) spriteType);
			SpriteRenderer.WriteQuad(texture, item,
				0, 0, 0, ref transform, Microsoft.Xna.Framework.Color.White, 0, vertices);
			return vertices;
		}
	}//LanderSpriteAtlas
	public sealed class HelpSpriteAtlas :
		SpriteMapRenderer {
		public static string[] HelpSpriteNames;
		public enum SpriteTypes {
			MenuB,
			Objective,
			HowToFly,
			Landing,
			FuelAir,
		}//SpriteTypes
		/// <summary>
		/// This count must equal the number of HelpSpriteAtlas.SpriteTypes members (5).
		/// </summary>
		const int SpriteCount = 5;
		static HelpSpriteAtlas() {
			HelpSpriteNames =
				new string[SpriteCount];
			for (int index = 0; index < SpriteCount; index++) {
				HelpSpriteNames[index] =
					((SpriteTypes) index).ToString();
			}
		}
		public HelpSpriteAtlas() {
		}
		public override void LoadContent(GraphicsDevice device,
			Microsoft.Xna.Framework.Content.ContentManager content) {
			spriteMapResource =
				content.Load<SpriteMapResource>("Images/HelpAtlas");
			spriteSheet = new
			SpriteSheet(
				get_MapResource(),
				HelpSpriteNames
			);
		}
	}//HelpSpriteAtlas
}//Lander
