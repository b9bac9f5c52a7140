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
		private const float MenuTop = 250f;
		private IPausableScreen gameScreen;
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
		private void AddMenuEntry (string text, Action<object, PlayerIndexEventArgs> handler)
		{
			var entry = new MenuEntry(text);
			entry.Selected += new EventHandler<PlayerIndexEventArgs>(handler.Invoke);
			this.MenuEntries.Add(entry);
		}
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
		protected override void OnCancel (PlayerIndex playerIndex)
		{
			GameSession.Instance.GetAudioManager().PlayFeedbackTwo();
			base.OnCancel(playerIndex);
			base.ExitScreen();
			this.gameScreen.CancelPause();
		}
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
				position.Y = position.Y + entry.GetHeight(this);
				index++;
			}
		}
		public override void Draw (GameTime gameTime)
		{
			base.ScreenManager.FadeBackBufferToBlack(this.TransitionAlpha * 2f / 3f);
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
				isSelected = this.IsActive && index == this.SelectedEntry;
				entry.Draw(this, isSelected, gameTime);
				index++;
			}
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
		private ShipController ship;
		private LanderSpriteAtlas hudScreen;
		private Random random;
		private int currentPattern;
		private int patternTimer;
		private int idleFrames;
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
			this.hudVertices = new VertexPositionColorTexture[6];
			this.world = new World(default(Vector2));
			GameSession.Instance.Phases.PhaseChanged += this.OnPhaseChanged;
			base.TransitionOffTime = default(TimeSpan);
			base.TransitionOnTime = default(TimeSpan);
		}
		private void OnPhaseChanged (PhaseTracker.Phase e, PhaseTracker.Phase f)
		{
			if (e != PhaseTracker.Phase.Loading && f == PhaseTracker.Phase.Loading) {
				this.ship.Restart();
				this.ship.mainBurnRate = 0f;
				this.ResetCamera();
				base.ScreenManager.Camera.Position = this.ship.ShipPosition;
				MusicPlayer.Play("mainmenu_song1", true);
				return ;
			}
			if (e == PhaseTracker.Phase.Loading) {
				this.ship.Dispose();
			}
		}
		public override void LoadContent ()
		{
			base.LoadContent();
			GameSession e = GameSession.Instance;
			this.spriteRenderer = e.GetRenderContext();
			this.updateContext = e.GetUpdateContext();
			this.particleGrid = e.GetStarField();
			this.hudScreen = e.GetLanderAtlas();
			this.ship = new ShipController(this.world, this.hudScreen);
			this.ship.ShipIgnoreGravity = true;
			this.objects = new ObjectCollection();
			this.ship.Restart();
			this.ship.mainBurnRate = 0f;
			this.ResetCamera();
		}
		private void ResetCamera ()
		{
			float e = 0.25f;
			float f = 3f;
			base.ScreenManager.Camera.MinZoom = e;
			base.ScreenManager.Camera.MaxZoom = f;
			base.ScreenManager.Camera.Zoom = 1f;
			base.ScreenManager.Camera.MoveRate = new Vector2(5f, 5f);
			base.ScreenManager.Camera.MinPosition = new Vector2(-10000f, -10000f);
			base.ScreenManager.Camera.MaxPosition = new Vector2(10000f, 10000f);
			base.ScreenManager.Camera.TargetPositionTolerance = new Vector2(0f, 0f);
			base.ScreenManager.Camera.SmoothingSpeed = 0.5f;
		}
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
				Vector3 e;
				int f;
				this.patternTimer = (f = this.patternTimer) - 1;
				if (f < 0) {
					if (this.currentPattern == 0) {
						this.patternTimer = (int)(this.random.NextDouble() * 50d + 50d);
						this.currentPattern = this.random.Next(this.thrustPatterns.Count);
					} else {
						this.patternTimer = (int)(this.random.NextDouble() * 10d + 10d);
						this.currentPattern = 0;
					}
				}
				e = this.thrustPatterns[this.currentPattern];
				this.ship.SetThrusterInput(0, e.X);
				this.ship.SetThrusterInput(1, e.Y);
				this.ship.thrustBalance = e.Z;
				this.ship.Step();
				this.ship.UpdateThrusterSounds();
				this.world.Step(1f / FrameRate);
			}
			base.Update(gameTime, false, coveredByOtherScreen || GameSession.Instance.IsActive);
		}
		private void DrawHud (GameTime e)
		{
			GameSession f = GameSession.Instance;
			RenderContext g = (RenderContext)f.GetSecondaryTarget().GetCamera();
			g.Projection = Matrix.CreateOrthographicOffCenter(0f, (float)base.ScreenManager.GraphicsDevice.Viewport.Width, (float)base.ScreenManager.GraphicsDevice.Viewport.Height, 0f, 0f, 1f);
			g.View = Matrix.Identity;
			g.Apply();
			Matrix h = Matrix.Identity;
			Daldevio.Engine.Resources.SpriteMapResource i = f.GetUiAtlas().get_MapResource();
			Daldevio.Engine.Resources.SpriteItemResource j = f.GetUiAtlas().get_Drawer().GetSpriteItem(5);
			Matrix k = Matrix.CreateTranslation(640f, 112f, 0f);
			Color l = Color.White;
			SpriteRenderer.WriteQuad(i.SpriteMap, j, 0, 0, 0, ref k, l, 0, this.hudVertices);
			f.GetRenderContext().Begin(g, ref h);
			f.GetUiAtlas().DrawNormalMapped(f.GetRenderContext(), this.hudVertices);
			f.GetRenderContext().End();
		}
		public override void Draw (GameTime gameTime)
		{
			GameSession e = GameSession.Instance;
			RenderContext f = (RenderContext)e.GetPrimaryTarget().GetCamera();
			f.Projection = Camera2D.Projection;
			f.View = Camera2D.View;
			f.Apply();
			f.Time = gameTime;
			this.updateContext.Time = gameTime;
			this.objects.AddChild(this.updateContext);
			this.particleGrid.Draw();
			e.GetRenderContext().End();
			base.Draw(gameTime);
			this.frameCount++;
			Matrix g = Matrix.Identity;
			g.M11 = 1f;
			g.M22 = -1f;
			g.M33 = 1f;
			this.spriteRenderer.Begin(f, ref g);
			this.ship.AddChild(this.updateContext);
			EffectsManager.DrawParticles(e.GetPrimaryTarget());
			this.spriteRenderer.End();
			this.DrawHud(gameTime);
		}
	}
}
