/*
 * Starts a 1280x720 window, builds the screen manager and game session, then loads renderers,
 * content, music, textures and effects on a thread-pool thread while the game loop keeps running.
 * The worker's isLoaded flag and titleScreen field are shared with Update, which keeps the title
 * screen up until loading is done and the session has a player. At that point Update swaps the
 * title for the menu background and main menu, plus the play screen if a restart is pending, and
 * then ticks the session every frame. Draw pumps the session's message bus and effects only while
 * the session is not active. The session is disposed on exit.
 */
using System;
using System.Diagnostics;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using FarseerPhysics.DemoBaseXNA;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using FarseerPhysics.DemoBaseXNA.Screens;
using Daldevio.LanderApp;

namespace Lander
{
	public class AppGame : Game
	{
		public AppGame()
		{
			Window.Title = "Moonlander";
			graphics = new GraphicsDeviceManager(this);
			graphics.SynchronizeWithVerticalRetrace = true;
			graphics.PreferMultiSampling = true;
			// MonoGame 3.8.3 asks OpenGL for 32 samples before the device exists (no GL context then); ask for its own GL maximum, 4.
			graphics.PreparingDeviceSettings += (sender, e) => e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = Math.Min(e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount, 4);
			// With a variable time step, Update and Draw run once per frame, paced by the vertical
			// retrace requested above.
			IsFixedTimeStep = false;
			graphics.PreferredBackBufferWidth = 1280;
			graphics.PreferredBackBufferHeight = 720;
			graphics.PreferredBackBufferWidth = 1280;
			graphics.PreferredBackBufferHeight = 720;
			// Content is replaced before anything is loaded, because LoadAsync passes this manager
			// to the music player and effects.
			Content = new Daldevio.Engine.Resources.XmlContentManager(Services);
			Content.RootDirectory = "Content";
			IsMouseVisible = true;
			ScreenManager = new GameScreenManager(this);
			// As a registered component, the screen manager's screens are updated and drawn by
			// base.Update and base.Draw.
			Components.Add(ScreenManager);
			Exiting += new EventHandler<EventArgs>(OnExiting);
			session = new GameSession();
		}

		private void OnExiting(object sender, EventArgs args)
		{
			// The field is cleared after disposal, so a second Exiting event does nothing.
			if (session != null)
			{
				session.Dispose();
				session = null;
			}
		}

		protected override void LoadContent()
		{
			base.LoadContent();
		}

		protected override void Initialize()
		{
			base.Initialize();
			// Full screen once the device has sized the window: without a window manager (Xvfb) SDL's full screen keeps the first 800x480 window.
			graphics.IsFullScreen = true;
			graphics.ApplyChanges();
			gamerServices = new GamerServicesComponent(this);
			Components.Add(gamerServices);
			gamerServices.Initialize();
			// Loading runs off the game thread so Update can keep showing the title screen;
			// isLoaded is the only completion signal.
			ThreadPool.QueueUserWorkItem(new WaitCallback(LoadAsync));
		}

		[Conditional("LOGTIMES")]
		private void LogTime(string message)
		{
			Geometry.TraceLog.Log(message);
		}

		/// <summary>
		/// Runs on the pool thread. The title screen is created early so Update can show it during
		/// the rest of the load, and the message bus is fetched only after the session has loaded.
		/// </summary>
		private void LoadAsync(object state)
		{
			session.InitializeRenderers(ScreenManager);
			titleScreen = new TitleScreen();
			session.LoadContent(ScreenManager);
			MusicPlayer.Initialize(Content);
			session.LoadTextures(ScreenManager);
			EffectsManager.Initialize(this, graphics, Content, session.GetMessageBus());
			GC.Collect();
			// This is set last, so Update never sees true before every step above has finished.
			isLoaded = true;
		}

		protected override void Update(GameTime gameTime)
		{
			// The title stays while loading, or after loading until optionalPlayer has a value.
			if (!isLoaded || !GameSession.Instance.optionalPlayer.HasValue)
			{
				if (titleScreen != null)
				{
					titleScreen.IsLoaded = isLoaded;
				}
				// A null ScreenManager means the title has not been added yet, so it is added
				// exactly once.
				if (titleScreen != null && titleScreen.ScreenManager == null)
				{
					ScreenManager.AddScreen(titleScreen, null);
				}
				if (!isLoaded)
				{
					// Sleeping 1 ms yields time to the loading thread.
					Thread.Sleep(1);
				}
			}
			else
			{
				// Because titleScreen is nulled below, this swap happens only once; later frames
				// only tick the session.
				if (GameSession.Instance.EnsureSettingsLoaded() && titleScreen != null && titleScreen.ScreenManager != null)
				{
					GameSession.Instance.EnsureSettingsLoaded();
					mainMenu = new MainMenuScreen();
					menuBackground = new MenuBackgroundScreen();
					ScreenManager.RemoveScreen(titleScreen);
					titleScreen = null;
					ScreenManager.AddScreen(menuBackground, GameSession.Instance.optionalPlayer);
					ScreenManager.AddScreen(mainMenu, GameSession.Instance.optionalPlayer);
					// On a pending restart the play screen goes on top of the menu and the session
					// is marked active.
					if (GameSession.Instance.GetPlayScreen().IsRestartPending)
					{
						ScreenManager.AddScreen(GameSession.Instance.GetPlayScreen(), GameSession.Instance.optionalPlayer);
						GameSession.Instance.IsActive = true;
					}
				}
				GameSession.Instance.Tick();
			}
			MusicPlayer.Update(gameTime);
			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			// While the session is active, the message bus and effects are not processed here.
			if (isLoaded && !session.IsActive)
			{
				session.GetMessageBus().Process();
				EffectsManager.Update(gameTime);
			}
			base.Draw(gameTime);
		}

		public ScreenManager ScreenManager
		{
			get
			{
				return screenManager;
			}
			set
			{
				screenManager = value;
			}
		}

		private GameSession session;

		private GraphicsDeviceManager graphics;

		private GamerServicesComponent gamerServices;

		private TitleScreen titleScreen;

		/// <summary>
		/// Written by the pool thread and read by Update and Draw.
		/// </summary>
		private bool isLoaded;

		private MainMenuScreen mainMenu;

		private MenuBackgroundScreen menuBackground;

		private ScreenManager screenManager;
	}
}
