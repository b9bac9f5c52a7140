// Stand-in for ScreenManager of the Farseer Physics samples' screen system (FarseerPhysics.DemoBaseXNA.ScreenSystem),
// written from the game's calls. GameScreenManager is the name under which the game creates it (AppGame).
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FarseerPhysics.DemoBaseXNA.ScreenSystem
{
	/// <summary>
	/// A stack of screens: each frame every screen is updated from the top down, told whether a screen above
	/// has the focus and whether a full (non-popup) screen covers it; input goes to the topmost active screen
	/// only; drawing goes from the bottom up onto a cleared back buffer.
	/// </summary>
	public class ScreenManager : DrawableGameComponent
	{
		internal readonly List<GameScreen> screens = new List<GameScreen>();
		private readonly List<GameScreen> screensToUpdate = new List<GameScreen>();
		private readonly InputHelper input = new InputHelper();
		private Texture2D blankTexture;
		private bool isInitialized;

		protected ScreenManager(Game game) : base(game)
		{
			Camera = new Camera2D();
		}

		public Camera2D Camera { get; private set; }

		public SpriteBatch SpriteBatch { get; private set; }

		public SpriteFonts SpriteFonts { get; private set; }

		public override void Initialize()
		{
			base.Initialize();
			isInitialized = true;
		}

		protected override void LoadContent()
		{
			SpriteBatch = new SpriteBatch(GraphicsDevice);
			SpriteFonts = new SpriteFonts(Game.Content);
			blankTexture = new Texture2D(GraphicsDevice, 1, 1);
			blankTexture.SetData(new[] { Color.White });
			Camera.Update(0f, GraphicsDevice.Viewport.AspectRatio);
			foreach (GameScreen screen in screens)
			{
				screen.LoadContent();
			}
		}

		public override void Update(GameTime gameTime)
		{
			input.Update();
			screensToUpdate.Clear();
			screensToUpdate.AddRange(screens);
			bool otherScreenHasFocus = !Game.IsActive;
			bool coveredByOtherScreen = false;
			for (int i = screensToUpdate.Count - 1; i >= 0; i--)
			{
				GameScreen screen = screensToUpdate[i];
				screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
				if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
				{
					if (!otherScreenHasFocus)
					{
						screen.HandleInput(input);
						otherScreenHasFocus = true;
					}
					if (!screen.IsPopup)
					{
						coveredByOtherScreen = true;
					}
				}
			}
			Camera.Update((float)gameTime.ElapsedGameTime.TotalSeconds, GraphicsDevice.Viewport.AspectRatio);
		}

		public override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.Black);
			screensToUpdate.Clear();
			screensToUpdate.AddRange(screens);
			foreach (GameScreen screen in screensToUpdate)
			{
				if (screen.ScreenState != ScreenState.Hidden)
				{
					screen.Draw(gameTime);
				}
			}
		}

		/// <summary>
		/// Puts a screen on top; it loads its content now, or when the manager loads its own. Whose input a screen
		/// takes is up to InputHelper.ExclusivePlayerIndex, which the screens set.
		/// </summary>
		public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
		{
			screen.ScreenManager = this;
			screen.IsExiting = false;
			if (isInitialized)
			{
				screen.LoadContent();
			}
			screens.Add(screen);
		}

		/// <summary>Takes a screen off at once (no transition); removing one that is not there does nothing.</summary>
		public void RemoveScreen(GameScreen screen)
		{
			screens.Remove(screen);
		}

		/// <summary>Darkens everything drawn so far; alpha 0 leaves it, 1 makes it black.</summary>
		public void FadeBackBufferToBlack(float alpha)
		{
			Viewport viewport = GraphicsDevice.Viewport;
			SpriteBatch.Begin();
			SpriteBatch.Draw(blankTexture, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * alpha);
			SpriteBatch.End();
		}
	}

	/// <summary>The screen manager as the game creates it.</summary>
	public class GameScreenManager : ScreenManager
	{
		public GameScreenManager(Game game) : base(game)
		{
		}
	}
}
