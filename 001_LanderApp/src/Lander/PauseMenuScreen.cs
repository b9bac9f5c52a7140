/*
 * Provides two screens: a popup pause menu that passes the player's choice back to the paused game
 * screen, and an animated menu backdrop in which a ship flies random thrust patterns inside its
 * own zero-gravity physics world. Each pause-menu handler plays a feedback sound, exits the popup,
 * and then calls the matching method on the stored screen. The backdrop listens to the session's
 * phase tracker. Entering the loading phase restarts the ship and camera and starts menu music,
 * and leaving it disposes the ship. Its Draw renders the star field, ship and particles through
 * the primary target, then a HUD sprite through the secondary target.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.DemoBaseXNA.Screens;
using FarseerPhysics.DemoBaseXNA;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using System.Collections.Generic;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;

namespace Lander
{
	sealed class PauseMenuScreen : MenuScreen
	{
		/// <summary>
		/// Pixel Y of the first menu entry; later entries stack below it by each entry's height.
		/// </summary>
		private const float MenuTop = 250f;
		private IPausableScreen gameScreen;
		/// <summary>
		/// The "Try Again" entry is added only when the paused screen reports it can retry, so the
		/// menu has two or three entries in that order. Zero transition times make the popup appear
		/// and vanish at once.
		/// </summary>
		public PauseMenuScreen (IPausableScreen screen) : base("Game Paused")
		{
			this.gameScreen = screen;
			this.IsMenuCentered = true;
			this.AddMenuEntry("Resume", this.OnResumeSelected);
			if (screen.CanTryAgain()) {
				this.AddMenuEntry("Try Again", this.OnTryAgainSelected);
			}
			this.AddMenuEntry("Quit", this.OnQuitSelected);
			this.IsPopup = true;
			this.TransitionOffTime = TimeSpan.Zero;
			this.TransitionOnTime = TimeSpan.Zero;
		}
		/// <summary>
		/// Wraps the handler's Invoke in an EventHandler so it can be subscribed to the entry's
		/// Selected event. Entries keep the order in which they are added.
		/// </summary>
		private void AddMenuEntry (string text, Action<object, PlayerIndexEventArgs> handler)
		{
			var entry = new MenuEntry(text);
			entry.Selected += new EventHandler<PlayerIndexEventArgs>(handler.Invoke);
			this.MenuEntries.Add(entry);
		}
		/// <summary>
		/// Like the other handlers, this exits the popup before notifying the game screen.
		/// </summary>
		private void OnTryAgainSelected (object sender, PlayerIndexEventArgs args)
		{
			GameSession.Instance.GetAudioManager().PlayFeedbackOne();
			base.ExitScreen();
			this.gameScreen.TryAgain();
		}
		private void OnResumeSelected (object sender, PlayerIndexEventArgs args)
		{
			GameSession.Instance.GetAudioManager().PlayFeedbackOne();
			base.ExitScreen();
			this.gameScreen.Resume();
		}
		private void OnQuitSelected (object sender, PlayerIndexEventArgs args)
		{
			GameSession.Instance.GetAudioManager().PlayFeedbackTwo();
			base.ExitScreen();
			this.gameScreen.Quit();
		}
		public override void Update (GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}
		/// <summary>
		/// Cancel input closes the menu like Resume does, but plays the second feedback sound and
		/// calls CancelPause rather than Resume.
		/// </summary>
		protected override void OnCancel (PlayerIndex playerIndex)
		{
			GameSession.Instance.GetAudioManager().PlayFeedbackTwo();
			base.OnCancel(playerIndex);
			base.ExitScreen();
			this.gameScreen.CancelPause();
		}
		/// <summary>
		/// Squaring TransitionPosition eases the slide. During TransitionOn, entries shift left by
		/// up to 256 pixels; in any other state they shift right by up to 512. For example, a
		/// position of 0.5 gives 0.25, so during TransitionOn a centered entry sits 64 pixels left
		/// of the viewport center.
		/// </summary>
		protected override void UpdateMenuEntryLocations ()
		{
			float transition = (float)Math.Pow((double)this.TransitionPosition, 2d);
			var position = new Vector2(0f, MenuTop);
			float left;
			if (this.IsMenuCentered) {
				left = this.ScreenManager.GraphicsDevice.Viewport.Width / 2f;
			} else {
				left = this.LeftBorder;
			}
			int index = 0;
			MenuEntry entry;
			while (index < this.MenuEntries.Count) {
				entry = this.MenuEntries[index];
				position.X = left;
				if (this.ScreenState == ScreenState.TransitionOn) {
					position.X = position.X - transition * 256f;
				} else {
					position.X = position.X + transition * 512f;
				}
				entry.Position = position;
				// Advancing Y by each entry's own height stacks the entries without overlap.
				position.Y = position.Y + entry.GetHeight(this);
				index++;
			}
		}
		public override void Draw (GameTime gameTime)
		{
			// Dims whatever is beneath to two thirds of the transition alpha before the menu is
			// drawn over it.
			base.ScreenManager.FadeBackBufferToBlack(this.TransitionAlpha * 2f / 3f);
			// Positions are recomputed every draw so the entries follow the current transition
			// state.
			this.UpdateMenuEntryLocations();
			var device = this.ScreenManager.GraphicsDevice;
			SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
			SpriteFont font = this.ScreenManager.SpriteFonts.MenuSpriteFont;
			spriteBatch.Begin();
			int index = 0;
			MenuEntry entry;
			bool isSelected;
			while (index < this.MenuEntries.Count) {
				entry = this.MenuEntries[index];
				// An entry is highlighted only if it is selected and this screen is active.
				isSelected = this.IsActive && index == this.SelectedEntry;
				entry.Draw(this, isSelected, gameTime);
				index++;
			}
			// The title is centered on (viewport center, 150), using half its measured size as
			// origin. It rises by up to 100 pixels as the squared transition grows, and is drawn
			// at 0.9 scale.
			float titleTransition = (float)Math.Pow((double)this.TransitionPosition, 2d);
			var titlePosition = new Vector2((float)device.Viewport.Width / 2f, 150f);
			Vector2 titleOrigin = font.MeasureString(this.MenuTitle) / 2f;
			titlePosition.Y = titlePosition.Y - titleTransition * 100f;
			spriteBatch.DrawString(font, this.MenuTitle, titlePosition, Color.White, 0f, titleOrigin, 0.9f, SpriteEffects.None, 0f);
			spriteBatch.End();
		}
	}
	sealed class MenuBackgroundScreen : GameScreen
	{
		private const int FrameRate = 60;
		private World world;
		private Vector2 gravity;
		private ParticleGrid particleGrid;
		private UpdateContext updateContext;
		private SpriteRenderer spriteRenderer;
		private ObjectCollection objects;
		/// <summary>
		/// Created in LoadContent; it is used by the phase handler, Update and Draw.
		/// </summary>
		private ShipController ship;
		private LanderSpriteAtlas hudScreen;
		private Random random;
		private int currentPattern;
		private int patternTimer;
		private int idleFrames;
		/// <summary>
		/// Each vector gives thruster 0 input (X), thruster 1 input (Y) and thrust balance (Z).
		/// Entry 0 is all zero and serves as the idle pattern.
		/// </summary>
		private List<Vector3> thrustPatterns;
		private float cameraTolerance;
		private VertexPositionColorTexture[] hudVertices;
		private int frameCount;
		public MenuBackgroundScreen ()
		{
			this.gravity = new Vector2(0.5f, -1f);
			this.random = new Random();
			List<Vector3> e = new List<Vector3>(10);
			e.Add(new Vector3(0f, 0f, 0f));
			e.Add(new Vector3(0.5f, 0.5f, 0f));
			e.Add(new Vector3(0.7f, 0.7f, 0f));
			e.Add(new Vector3(1f, 1f, -0.5f));
			e.Add(new Vector3(1f, 1f, 0.5f));
			e.Add(new Vector3(0.5f, 0f, 0f));
			e.Add(new Vector3(0f, 0.5f, 0f));
			e.Add(new Vector3(1f, 1f, 0f));
			e.Add(new Vector3(1f, 0.7f, 0f));
			e.Add(new Vector3(0.7f, 1f, 0f));
			this.thrustPatterns = e;
			this.cameraTolerance = 1f;
			// Sized for the six vertices of the one HUD quad written in DrawHud.
			this.hudVertices = new VertexPositionColorTexture[6];
			// A zero gravity vector keeps the backdrop world free of gravity.
			this.world = new World(default(Vector2));
			GameSession.Instance.Phases.PhaseChanged += this.OnPhaseChanged;
			base.TransitionOffTime = default(TimeSpan);
			base.TransitionOnTime = default(TimeSpan);
		}
		/// <summary>
		/// Only a change into Loading from another phase resets the ship, main burn, camera and
		/// music. Any change out of Loading disposes the ship.
		/// </summary>
		private void OnPhaseChanged (PhaseTracker.Phase previous, PhaseTracker.Phase current)
		{
			if (previous != PhaseTracker.Phase.Loading && current == PhaseTracker.Phase.Loading) {
				this.ship.Restart();
				this.ship.mainBurnRate = 0f;
				this.ResetCamera();
				base.ScreenManager.Camera.Position = this.ship.ShipPosition;
				MusicPlayer.Play("mainmenu_song1", true);
				return ;
			}
			if (previous == PhaseTracker.Phase.Loading) {
				this.ship.Dispose();
			}
		}
		/// <summary>
		/// Takes the shared renderer, update context, star field and lander atlas from the session.
		/// It then builds a ship that ignores gravity, with its main burn zeroed, so it moves only
		/// under the pattern thrusters.
		/// </summary>
		public override void LoadContent ()
		{
			base.LoadContent();
			GameSession session = GameSession.Instance;
			this.spriteRenderer = session.GetRenderContext();
			this.updateContext = session.GetUpdateContext();
			this.particleGrid = session.GetStarField();
			this.hudScreen = session.GetLanderAtlas();
			this.ship = new ShipController(this.world, this.hudScreen);
			this.ship.ShipIgnoreGravity = true;
			this.objects = new ObjectCollection();
			this.ship.Restart();
			this.ship.mainBurnRate = 0f;
			this.ResetCamera();
		}
		/// <summary>
		/// Zoom is limited to 0.25–3 and starts at 1. Bounds of ±10000 keep the camera effectively
		/// unconstrained, and zero tolerance means any offset from the target is followed.
		/// </summary>
		private void ResetCamera ()
		{
			float minZoom = 0.25f;
			float maxZoom = 3f;
			base.ScreenManager.Camera.MinZoom = minZoom;
			base.ScreenManager.Camera.MaxZoom = maxZoom;
			base.ScreenManager.Camera.Zoom = 1f;
			base.ScreenManager.Camera.MoveRate = new Vector2(5f, 5f);
			base.ScreenManager.Camera.MinPosition = new Vector2(-10000f, -10000f);
			base.ScreenManager.Camera.MaxPosition = new Vector2(10000f, 10000f);
			base.ScreenManager.Camera.TargetPositionTolerance = new Vector2(0f, 0f);
			base.ScreenManager.Camera.SmoothingSpeed = 0.5f;
		}
		/// <summary>
		/// Simulation runs only while no other screen covers this one. Each such frame re-asserts
		/// the Loading phase and aims the camera 8 units left of the ship. At zoom 1.5, the
		/// tolerance is 1 / 1.5 ≈ 0.67 units on each axis.
		/// </summary>
		public override void Update (GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			if (!coveredByOtherScreen) {
				GameSession.Instance.Phases.CurrentPhase = PhaseTracker.Phase.Loading;
				base.ScreenManager.Camera.MinPosition = new Vector2(-10000f, -10000f);
				base.ScreenManager.Camera.MaxPosition = new Vector2(10000f, 10000f);
				this.particleGrid.Push(base.ScreenManager.Camera.Position);
				base.ScreenManager.Camera.Zoom = 1.5f;
				base.ScreenManager.Camera.TargetPosition = this.ship.ShipPosition + new Vector2(-8f, 0f);
				base.ScreenManager.Camera.TargetPositionTolerance = new Vector2(this.cameraTolerance / base.ScreenManager.Camera.Zoom, this.cameraTolerance / base.ScreenManager.Camera.Zoom);
				// The post-decrement tests the old value, so a timer of N triggers after about N +
				// 2 frames. An idle stretch switches to a random pattern for 50–99 frames, and any
				// active pattern returns to idle for 10–19. Next can pick index 0 again, which
				// extends the idle stretch.
				if (this.patternTimer-- < 0) {
					if (this.currentPattern == 0) {
						this.patternTimer = (int)(this.random.NextDouble() * 50d + 50d);
						this.currentPattern = this.random.Next(this.thrustPatterns.Count);
					} else {
						this.patternTimer = (int)(this.random.NextDouble() * 10d + 10d);
						this.currentPattern = 0;
					}
				}
				Vector3 pattern = this.thrustPatterns[this.currentPattern];
				this.ship.SetThrusterInput(0, pattern.X);
				this.ship.SetThrusterInput(1, pattern.Y);
				this.ship.thrustBalance = pattern.Z;
				this.ship.Step();
				this.ship.UpdateThrusterSounds();
				// The world advances a fixed 1/60 second per update, whatever the real elapsed
				// time.
				this.world.Step(1f / FrameRate);
			}
			// The base update is told the screen is covered when another screen covers it and also
			// whenever the session is active.
			base.Update(gameTime, false, coveredByOtherScreen || GameSession.Instance.IsActive);
		}
		/// <summary>
		/// The orthographic projection maps pixels with Y pointing down (top 0, bottom viewport
		/// height). One quad for UI sprite 5 is written at (640, 112) into hudVertices, then drawn
		/// normal-mapped.
		/// </summary>
		private void DrawHud (GameTime gameTime)
		{
			GameSession session = GameSession.Instance;
			RenderContext camera = (RenderContext)session.GetSecondaryTarget().GetCamera();
			camera.Projection = Matrix.CreateOrthographicOffCenter(0f, (float)base.ScreenManager.GraphicsDevice.Viewport.Width, (float)base.ScreenManager.GraphicsDevice.Viewport.Height, 0f, 0f, 1f);
			camera.View = Matrix.Identity;
			camera.Apply();
			Matrix transform = Matrix.Identity;
			Daldevio.Engine.Resources.SpriteMapResource map = session.GetUiAtlas().get_MapResource();
			Daldevio.Engine.Resources.SpriteItemResource item = session.GetUiAtlas().get_Drawer().GetSpriteItem(5);
			Matrix placement = Matrix.CreateTranslation(640f, 112f, 0f);
			Color color = Color.White;
			SpriteRenderer.WriteQuad(map.SpriteMap, item, 0, 0, 0, ref placement, color, 0, this.hudVertices);
			session.GetRenderContext().Begin(camera, ref transform);
			session.GetUiAtlas().DrawNormalMapped(session.GetRenderContext(), this.hudVertices);
			session.GetRenderContext().End();
		}
		/// <summary>
		/// Order matters: the star field is drawn first, then the base screen. Next the ship and
		/// particles are drawn through the sprite renderer, whose transform flips Y (M22 = -1). The
		/// HUD is drawn last, so it lies on top.
		/// </summary>
		public override void Draw (GameTime gameTime)
		{
			GameSession session = GameSession.Instance;
			RenderContext camera = (RenderContext)session.GetPrimaryTarget().GetCamera();
			camera.Projection = Camera2D.Projection;
			camera.View = Camera2D.View;
			camera.Apply();
			camera.Time = gameTime;
			this.updateContext.Time = gameTime;
			this.objects.AddChild(this.updateContext);
			this.particleGrid.Draw();
			session.GetRenderContext().End();
			base.Draw(gameTime);
			this.frameCount++;
			Matrix transform = Matrix.Identity;
			transform.M11 = 1f;
			transform.M22 = -1f;
			transform.M33 = 1f;
			this.spriteRenderer.Begin(camera, ref transform);
			this.ship.AddChild(this.updateContext);
			EffectsManager.DrawParticles(session.GetPrimaryTarget());
			this.spriteRenderer.End();
			this.DrawHud(gameTime);
		}
	}
}
