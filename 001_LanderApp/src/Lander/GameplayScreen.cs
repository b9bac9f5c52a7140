/*
 * Base class for gameplay screens, owning a layered world built on the session's render context.
 * While the screen is active, Update shifts the camera target, feeds the camera position to the
 * star field, and then updates the world. Draw renders the star field through the primary target's
 * camera using Camera2D matrices. It then switches to a pixel-space camera on the secondary target
 * and draws the world layers and the base screen between Begin and End on the render context. Back
 * or Escape removes the screen, and a left-click release is routed to the world as a focus move.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.DemoBaseXNA;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Daldevio.LanderApp;
using App.Input;
using Geometry;

namespace Lander
{
	internal class GameplayScreen : GameScreen
	{
		protected TransformMenu world;

		protected GameplayScreen(SpriteMapRenderer physics)
		{
			world = new TransformMenu(GameSession.Instance.GetRenderContext(), 1, physics);
		}

		protected GameplayScreen(SpriteMapRenderer physics, int layerCount)
		{
			// A world needs at least one layer.
			Guard.Assert(layerCount > 0);
			world = new TransformMenu(GameSession.Instance.GetRenderContext(), layerCount, physics);
		}

		/// <summary>
		/// Static, so it is shared by every gameplay screen and holds the camera position from the
		/// latest active update.
		/// </summary>
		protected static Vector2 LastCameraPosition;

		/// <summary>
		/// Added to the camera target on every active update, so ten updates move the target by (0,
		/// -4).
		/// </summary>
		protected static Vector2 CameraOffset = new Vector2(0f, -0.4f);

		/// <summary>
		/// Always places the sprite on layer 0.
		/// </summary>
		protected Sprite CreateBody(int type)
		{
			Sprite result = new Sprite((MenuBase)world, 0, type);
			return result;
		}

		protected Sprite CreateBody(int type, int layer)
		{
			// Valid layers are 0 to LayerCount-1; with three layers, 0, 1 and 2 pass, while 3 or
			// -1 fail the assertion.
			if (layer >= 0)
			{
				bool condition = layer < ((MenuBase)world).LayerCount;
				Guard.Assert(condition);
			}
			else
			{
				Guard.Assert(false);
			}
			Sprite result = new Sprite((MenuBase)world, layer, type);
			return result;
		}

		private void UpdateCamera()
		{
			GameSession session = GameSession.Instance;
			// Without a star field, the camera is left untouched.
			if (session.GetStarField() == null)
			{
				return;
			}
			ScreenManager.Camera.MinPosition = new Vector2(-10000f, -10000f);
			ScreenManager.Camera.MaxPosition = new Vector2(10000f, 10000f);
			ScreenManager.Camera.TargetPosition += CameraOffset;
			LastCameraPosition = ScreenManager.Camera.Position;
			session.GetStarField().Push(LastCameraPosition);
		}

		public override void Draw(GameTime gameTime)
		{
			GameSession session = GameSession.Instance;
			RenderContext modelViewMatrix = (RenderContext)session.GetPrimaryTarget().GetCamera();
			modelViewMatrix.Projection = Camera2D.Projection;
			modelViewMatrix.View = Camera2D.View;
			modelViewMatrix.Apply();
			modelViewMatrix.Time = gameTime;
			session.GetUpdateContext().Time = gameTime;
			if (session.GetStarField() != null)
			{
				session.GetStarField().Draw();
			}
			modelViewMatrix = (RenderContext)session.GetSecondaryTarget().GetCamera();
			// Maps the viewport in pixels with y pointing down; on a 1280x720 viewport, (0,0) is
			// the top-left and (1280,720) the bottom-right.
			modelViewMatrix.Projection = Matrix.CreateOrthographicOffCenter(0f, ((DrawableGameComponent)ScreenManager).GraphicsDevice.Viewport.Width, (float)((DrawableGameComponent)ScreenManager).GraphicsDevice.Viewport.Height, 0f, 0f, 1f);
			modelViewMatrix.View = Matrix.Identity;
			modelViewMatrix.Apply();
			Matrix transform = Matrix.CreateScale(1f);
			// Everything up to End, including the layers and base.Draw, is drawn with this camera
			// and unit scale.
			session.GetRenderContext().Begin(modelViewMatrix, ref transform);
			int num = 0;
			// Layers are drawn in index order, starting with layer 0.
			while (num < ((MenuBase)world).LayerCount)
			{
				((MenuBase)world).DrawLayer(PlayerIndex.One, num, ((DrawableGameComponent)ScreenManager).GraphicsDevice, gameTime);
				num++;
			}
			((MenuBase)world).Bounds = new Rectangle(0, 0, 800, 480);
			base.Draw(gameTime);
			session.GetRenderContext().End();
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Camera and world advance only while this screen is active, but base.Update always
			// runs.
			if (base.IsActive)
			{
				UpdateCamera();
				((MenuBase)world).Update(gameTime);
			}
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		public override void HandleInput(InputHelper input)
		{
			if (input.IsNewButtonPress(Buttons.Back) || input.IsNewKeyPress(Keys.Escape))
			{
				base.ScreenManager.RemoveScreen(this);
			}
			// A click is detected when the button was pressed last frame and released now, using
			// last frame's mouse position.
			if (input.CurrentMouseState.LeftButton == ButtonState.Released && input.LastMouseState.LeftButton == ButtonState.Pressed)
			{
				InputElement cursor = null;
				float x = (float)input.LastMouseState.X;
				float y = (float)input.LastMouseState.Y;
				((MenuBase)world).TryMoveFocus(PlayerIndex.One, x, y, Buttons.A, ref cursor);
			}
			base.HandleInput(input);
		}
	}
}
