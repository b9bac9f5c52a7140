/*
 * Defines the high-score table layout, a menu screen that slides its entries and title with the
 * screen transition, and a game menu screen that draws a star-field backdrop and a sprite layer
 * behind those entries. In GameMenuScreen, Update moves the camera target a little every frame and
 * passes the camera position to the star field. Draw then sets the cameras of both render targets,
 * draws the Layer, and lets the base class draw the entries and title, all inside one
 * render-context Begin/End pair. Entries can be toggles whose text follows a condition, or confirm
 * entries that open a message box and run an action when the box raises Played. Sprites made by
 * CreateSprite belong to the Layer built in the constructor and start hidden.
 */
using System;
using System.Collections.Generic;
namespace Daldevio.LanderApp {
	[System.Reflection.Obfuscation(Exclude = true)]
	public class HighScoreData {
		/// <summary>
		/// HighScores stays null until this runs, because the constructor does not set it;
		/// afterwards indexes 0 to 3 each hold an empty list.
		/// </summary>
		internal void Initialize() {
			HighScores =
				new List<System.Collections.Generic.List<Lander.HighScoreEntry>>(
				);
			for (int index = 0; index < 4; index++) {
				HighScores.Add(new List<Lander.HighScoreEntry>());
			}
		}
		public List<System.Collections.Generic.List<Lander.HighScoreEntry>>
			HighScores;
		public HighScoreData() {
		}
	}//HighScoreData
}//Daldevio.LanderApp
namespace Lander {
	public class TitledMenuScreen :
		FarseerPhysics.DemoBaseXNA.Screens.MenuScreen {
		public TitledMenuScreen(string title) : base(title) {
		}
		protected override void UpdateMenuEntryLocations() {
			// Squaring TransitionPosition makes the slide ease in: at 0.5 the entries are moved
			// only 0.25 of the full distance.
			float transition = (float) Math.Pow(TransitionPosition, 2);
			// Entries start at y 222, and each one is placed below the previous one by that
			// entry's own height.
			var position = new Microsoft.Xna.Framework.Vector2(0, 222);
			float left = IsMenuCentered
				? ScreenManager.GraphicsDevice.Viewport.Width / 2f
				: 128;
			for (int index = 0; index < MenuEntries.Count; index++) {
				var entry = MenuEntries[index];
				position.X = left;
				// While the screen is turning on, entries come in from the left by up to 256
				// pixels; in any other state they shift right by up to 512. For example,
				// TransitionPosition 0.5 while turning on gives -0.25 * 256 = -64 pixels.
				position.X += ScreenState == FarseerPhysics.DemoBaseXNA.ScreenSystem.
					ScreenState.TransitionOn
					? -transition * 256
					: transition * 512;
				entry.Position = position;
				position.Y += entry.GetHeight(this);
			}
		}
		public override void Draw(Microsoft.Xna.Framework.GameTime gameTime) {
			// Positions are worked out again just before drawing, so the entries match the current
			// TransitionPosition.
			UpdateMenuEntryLocations();
			var device = ScreenManager.GraphicsDevice;
			var spriteBatch = ScreenManager.SpriteBatch;
			var font = ScreenManager.SpriteFonts.MenuSpriteFont;
			spriteBatch.Begin();
			for (int index = 0; index < MenuEntries.Count; index++) {
				var entry = MenuEntries[index];
				// An entry is drawn as selected only while this screen is active.
				bool isSelected = IsActive && (index == SelectedEntry);
				entry.Draw(this, isSelected, gameTime);
			}
			float titleTransition = (float) Math.Pow(TransitionPosition, 2);
			var titlePosition = new Microsoft.Xna.Framework.Vector2(device.Viewport.Width / 2f,
				90);
			// Using half the measured text size as the origin centres the title on the point
			// (viewport middle, 90).
			var titleOrigin = font.MeasureString(MenuTitle)/2;
			// The title rises by up to 100 pixels as the transition moves to 1.
			titlePosition.Y -= titleTransition * 100;
			spriteBatch.DrawString(font, MenuTitle, titlePosition, Microsoft.Xna.Framework.Color.White,
				0f, titleOrigin, 0.9f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
				0f);
			spriteBatch.End();
		}
	}//TitledMenuScreen
	public class GameMenuScreen :
		Lander.TitledMenuScreen {
		/// <summary>
		/// This field is static, so every GameMenuScreen shares it, and the camera drift carries on
		/// from one menu to the next.
		/// </summary>
		protected static Microsoft.Xna.Framework.Vector2 CameraPosition;
		/// <summary>
		/// This offset is added to the camera target on each update that is not Closing, which is
		/// 0.1 units on Y per frame.
		/// </summary>
		protected static Microsoft.Xna.Framework.Vector2
			CameraOffset =
			new Microsoft.Xna.Framework.Vector2(0, 0.1f);
		protected
			App.Input.MenuBase Layer;
		/// <summary>
		/// With both transition times zero, the screen appears and disappears at once.
		/// IsMenuCentered is false, so entries are anchored at x 128.
		/// </summary>
		protected GameMenuScreen(string title) : base(title) {
			TransitionOffTime = default(System.TimeSpan);
			TransitionOnTime = default(System.TimeSpan);
			IsMenuCentered = false;
			LeftBorder = 20;
			Layer = new
			App.Input.TransformMenu(
				GameSession.Instance.GetRenderContext(
				),
				1,
				GameSession.Instance.GetUiAtlas(
				)
			);
		}
		protected Lander.Sprite CreateSprite(
			UiSpriteAtlas.SpriteTypes spriteType,
			int x,
			int y) {
			return CreateSprite((int) spriteType, x, y);
		}
		protected void AddDynamicEntry(string trueText,
			string falseText,
			Action onSelect,
			Func<bool> condition) {
			// The handler keeps both texts and both callbacks, so the entry's text can be built
			// again after each selection.
			var handler = new DynamicEntryHandler();
			handler.TrueText = trueText;
			handler.FalseText = falseText;
			handler.OnSelect = onSelect;
			handler.Condition = condition;
			handler.TextGetter = handler.GetCurrentText;
			handler.Entry =
				new FarseerPhysics.DemoBaseXNA.Screens.MenuEntry(handler.TextGetter(
					));
			handler.Entry.Selected += handler.OnEntrySelected;
			MenuEntries.Add(handler.Entry);
		}
		sealed class DynamicEntryHandler {
			public Func<string> TextGetter;
			public FarseerPhysics.DemoBaseXNA.Screens.MenuEntry
				Entry;
			public string TrueText;
			public string FalseText;
			public Action OnSelect;
			public Func<bool> Condition;
			public string GetCurrentText() {
				return Condition()
					? TrueText
					: FalseText;
			}
			public void OnEntrySelected(object sender,
				FarseerPhysics.DemoBaseXNA.Screens.PlayerIndexEventArgs args) {
				// OnSelect runs before the text is read again, so the new text reflects any state
				// that OnSelect changed. For example, if the condition goes from true to false,
				// the entry now shows FalseText.
				OnSelect();
				Entry.Text = TextGetter
					();
			}
		}//DynamicEntryHandler
		protected void AddEntry(string text,
			string title,
			Action onConfirm) {
			FarseerPhysics.DemoBaseXNA.Screens.MenuEntry entry;
			var handler = new ScreenLaunchHandler();
			handler.Title = title;
			handler.OnConfirm = onConfirm;
			handler.Owner = this;
			entry = new FarseerPhysics.DemoBaseXNA.Screens.MenuEntry(text);
			// Selecting this entry does not run onConfirm directly; it first opens a confirmation
			// box.
			entry.Selected += handler.OpenConfirmation;
			MenuEntries.Add(entry);
		}
		sealed class ScreenLaunchHandler
		{
			public GameMenuScreen Owner;
			public string Title;
			public Action OnConfirm;
			public void OpenConfirmation(object sender,
				FarseerPhysics.DemoBaseXNA.Screens.PlayerIndexEventArgs args) {
				var screen = new
				MessageBoxScreen(Title
					);
				screen.CreateMenuButtons();
				Owner.ScreenManager.AddScreen(screen,
					GameSession.Instance.optionalPlayer);
				// OnConfirm runs only when the message box raises Played.
				screen.Played += NotifyClosed;
			}
			public void NotifyClosed(object sender,
				FarseerPhysics.DemoBaseXNA.Screens.PlayerIndexEventArgs args) {
				OnConfirm();
			}
		}//ScreenLaunchHandler
		protected Lander.Sprite CreateSprite(int spriteId,
			int x,
			int y) {
			// The sprite is placed on Layer and stays hidden until a caller sets IsVisible.
			var sprite = new Lander.Sprite(Layer, 0, spriteId);
			sprite.SetX(x);
			sprite.SetY(y);
			((App.Input.Element) sprite).IsVisible = false;
			return sprite;
		}
		public override void Draw(Microsoft.Xna.Framework.GameTime gameTime) {
			var session = GameSession.Instance;
			// The primary target's camera takes Camera2D's projection and view, so the star field
			// is drawn in world coordinates.
			var context = (RenderContext)session.GetPrimaryTarget().GetCamera(
				);
			context.Projection =
				FarseerPhysics.DemoBaseXNA.ScreenSystem.Camera2D.Projection;
			context.View =
				FarseerPhysics.DemoBaseXNA.ScreenSystem.Camera2D.View;
			context.Apply();
			context.Time = gameTime;
			session.GetUpdateContext().Time =
				gameTime;
			session.GetStarField().Draw(
				);
			context = (RenderContext)session.GetSecondaryTarget().GetCamera(
				);
			// The secondary target uses a pixel-space orthographic projection with the origin at
			// the top left and y pointing down.
			context.Projection =
				Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(0,
					ScreenManager.GraphicsDevice.Viewport.Width,
					ScreenManager.GraphicsDevice.Viewport.Height, 0, 0, 1);
			context.View = Microsoft.Xna.Framework.Matrix.Identity;
			context.Apply();
			var scale = Microsoft.Xna.Framework.Matrix.CreateScale(1);
			// Layer drawing and base.Draw both happen between this Begin and the End below;
			// base.Draw also opens its own SpriteBatch Begin/End.
			session.GetRenderContext().Begin(context,
				ref scale);
			Layer.DrawLayer(
				Microsoft.Xna.Framework.PlayerIndex.One, 0,
				ScreenManager.GraphicsDevice, gameTime);
			// Bounds is set after DrawLayer, so it is fixed at 800x480 from the next frame on.
			Layer.Bounds = new
			Microsoft.Xna.Framework.Rectangle(0, 0, 800, 480);
			base.Draw(gameTime);
			session.GetRenderContext().End(
				);
		}
		public override void Update(Microsoft.Xna.Framework.GameTime gameTime,
			bool otherScreenHasFocus,
			bool coveredByOtherScreen) {
			var session = GameSession.Instance;
			// The Layer is updated only while this screen is active, and each active frame also
			// sets the phase to Idle.
			if (IsActive) {
				Layer.Update(
					gameTime);
				session.Phases.CurrentPhase =
					PhaseTracker.Phase.Idle;
			}
			if (session.Phases.CurrentPhase != Lander.PhaseTracker.Phase.Closing) {
				ScreenManager.Camera.MinPosition =
					new Microsoft.Xna.Framework.Vector2(-10000, -10000);
				ScreenManager.Camera.MaxPosition =
					new Microsoft.Xna.Framework.Vector2(10000, 10000);
				// The camera target moves by CameraOffset on every such update, so after 100
				// updates it has moved 10 units on Y.
				ScreenManager.Camera.TargetPosition += CameraOffset;
				CameraPosition = ScreenManager.Camera.Position;
				session.GetStarField().Push(
					CameraPosition);
			}
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}
		public override void HandleInput(FarseerPhysics.DemoBaseXNA.ScreenSystem.InputHelper
			input) {
			// Clearing the exclusive player lets any controller drive this menu.
			input.ExclusivePlayerIndex = null;
			if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.B) ||
			input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Back) ||
			input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Escape)) {
				// B, Back or Escape removes the screen, and base.HandleInput still runs
				// afterwards.
				ScreenManager.RemoveScreen(this);
			}
			// A click counts when the button is released, meaning it is up now and was down last
			// frame, and the position is taken from last frame's mouse state.
			if (input.CurrentMouseState.LeftButton ==
				Microsoft.Xna.Framework.Input.ButtonState.Released &&
			input.LastMouseState.LeftButton ==
				Microsoft.Xna.Framework.Input.ButtonState.Pressed) {
				App.Input.InputElement result = null;
				float x = input.LastMouseState.X;
				float y = input.LastMouseState.Y;
				// The click is handed to the Layer as an A-button press at that point.
				bool
					handled = Layer.TryMoveFocus(
					Microsoft.Xna.Framework.PlayerIndex.One, x, y,
					Microsoft.Xna.Framework.Input.Buttons.A, ref result);
			}
			base.HandleInput(input);
		}
		protected override void OnSelectEntry(int entryIndex,
			Microsoft.Xna.Framework.PlayerIndex playerIndex) {
			base.OnSelectEntry(entryIndex, playerIndex);
			// The feedback sound plays after the base class has handled the selection.
			GameSession.Instance.
				GetAudioManager().PlayFeedbackOne(
				);
		}
		protected override void OnCancel(Microsoft.Xna.Framework.PlayerIndex
			playerIndex) {
			base.OnCancel(playerIndex);
			GameSession.Instance.
				GetAudioManager().PlayFeedbackTwo(
				);
		}
	}//GameMenuScreen
	public sealed class HighScoreEntry {
		public int Score;
		public string PlayerName;
	}//HighScoreEntry
}//Lander
