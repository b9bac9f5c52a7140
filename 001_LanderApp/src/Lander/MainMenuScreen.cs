/*
 * Builds the main menu as a popup with instant transitions, where each entry either pushes a
 * prepared screen, fires its own Selected handler, or quits the game. OnSelectEntry routes the
 * choices, and the Buy and Mode entries use handlers that show message boxes or cycle the session
 * difficulty. Update runs every frame to drop the Buy entry once the trial ends. It also rewrites
 * the Mode label from GameSession.Instance.Mode, so the session value, not modeIndex, decides what
 * is shown.
 */
using System;
using System.Collections.Generic;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Common;
using FarseerPhysics.DemoBaseXNA;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using FarseerPhysics.DemoBaseXNA.Screens;
using Daldevio.LanderApp;
using Microsoft.Xna.Framework.GamerServices;
namespace Lander
{
	internal sealed class MainMenuScreen : TitledMenuScreen
	{
		public MainMenuScreen() : base(string.Empty)
		{
			// The trial flag is captured once here so that Update can catch the moment
			// Guide.IsTrialMode turns false and react only once.
			isTrial = Guide.IsTrialMode;
			LeftBorder = 128f;
			IsPopup = true;
			TransitionOffTime = new TimeSpan(0L);
			TransitionOnTime = new TimeSpan(0L);
			IsMenuCentered = false;
			LanderScreen landerScreen = GameSession.Instance.GetPlayScreen();
			HighScoreScreen highScoreScreen = GameSession.Instance.GetHighScoreScreen();
			OptionsScreen optionsScreen = new OptionsScreen();
			// Entry order sets menu order. Each screen is built once here, and that same instance
			// is pushed every time its entry is chosen.
			AddEntry(landerScreen.GetTitle(), landerScreen);
			if (isTrial)
			{
				buyEntry = new MenuEntry("Buy!");
				buyEntry.Selected += new EventHandler<PlayerIndexEventArgs>(OnBuySelected);
				AddEntry(buyEntry);
			}
			modeEntry = new MenuEntry("Mode: Easy");
			modeEntry.Selected += new EventHandler<PlayerIndexEventArgs>(OnModeSelected);
			AddEntry(modeEntry);
			AddEntry("High Scores", highScoreScreen);
			AddEntry("Options", optionsScreen);
			AddEntry("Help", new HelpScreen());
			AddEntry("About", new AboutScreen());
			// The Exit entry has no screen, and its flag makes OnSelectEntry quit the game instead
			// of pushing anything.
			AddEntry("Exit", null, true);
		}

		private void OnBuySelected(object sender, PlayerIndexEventArgs args)
		{
			App.Input.GamerStorageManager license = GameSession.Instance.GetDelayedAction().GetSlot(GameSession.Instance.optionalPlayer.Value);
			// Players who cannot purchase get a sign-in message instead. Any exception from
			// opening the marketplace is caught and ignored.
			if (license.CanPurchaseContent)
			{
				try
				{
					Guide.ShowMarketplace(GameSession.Instance.optionalPlayer.Value);
				}
				catch (Exception)
				{
				}
			}
			else
			{
				MessageBoxScreen message = new MessageBoxScreen("Please sign in with an account that is able to buy marketplace content\nand try again. Thanks!");
				message.CreateStartButton();
				ScreenManager.AddScreen(message, GameSession.Instance.optionalPlayer.Value);
			}
		}

		protected override void OnSelectEntry(int entryIndex, PlayerIndex index)
		{
			GameSession.Instance.GetAudioManager().PlayFeedbackOne();
			GameSession.Instance.activePlayer = index;
			// Exit is checked before the camera reset, so quitting skips the reset.
			if (MenuEntries[entryIndex].IsExitItem)
			{
				((GameComponent)ScreenManager).Game.Exit();
				return;
			}
			ScreenManager.Camera.SmoothResetCamera();
			MenuEntry menuEntry = MenuEntries[entryIndex];
			GameScreen screen = menuEntry.Screen;
			if (screen != null)
			{
				ScreenManager.AddScreen(screen, GameSession.Instance.optionalPlayer);
				return;
			}
			// Entries with no screen, such as Buy and Mode, are passed to the base menu handling.
			base.OnSelectEntry(entryIndex, index);
		}

		public void AddEntry(string text, GameScreen screen)
		{
			AddEntry(text, screen, false);
		}

		public void AddEntry(string text, GameScreen screen, bool isExitItem)
		{
			MenuEntries.Add(new MenuEntry(text, screen, isExitItem));
		}

		public void AddEntry(MenuEntry entry)
		{
			MenuEntries.Add(entry);
		}

		private void OnModeSelected(object sender, PlayerIndexEventArgs args)
		{
			if (Guide.IsTrialMode)
			{
				MessageBoxScreen message = new MessageBoxScreen("Thank you for trying out MoonLander!\nThe trial version only supports Easy mode.");
				message.CreateStartButton();
				ScreenManager.AddScreen(message, GameSession.Instance.optionalPlayer);
				return;
			}
			// Cycles Easy, Hard, Expert, Practice and wraps around: from Practice, 3 + 1 = 4
			// reaches modeNames.Length, so the index returns to 0. The cast relies on the
			// GameModes values following modeNames order.
			modeIndex++;
			if (modeIndex >= modeNames.Length)
			{
				modeIndex = 0;
			}
			GameSession.Instance.Mode = (GameModes)modeIndex;
			modeEntry.Text = "Mode: " + modeNames[modeIndex];
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Runs only once after a purchase, because clearing isTrial stops the Buy entry
			// removal and the thanks message from repeating.
			if (isTrial && !Guide.IsTrialMode)
			{
				isTrial = false;
				MenuEntries.Remove(buyEntry);
				MessageBoxScreen message = new MessageBoxScreen("Thanks very much!\nWe hope you have fun!");
				message.CreateStartButton();
				ScreenManager.AddScreen(message, GameSession.Instance.optionalPlayer.Value);
			}
			// Re-reading the session mode each frame keeps the label right if the mode changes
			// elsewhere. Its integer value must be 0 to 3 to index modeNames.
			modeIndex = (int)GameSession.Instance.Mode;
			modeEntry.Text = "Mode: " + modeNames[modeIndex];
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
		}

		private MenuEntry modeEntry;

		private int modeIndex;

		private static string[] modeNames = new string[]
		{
			"Easy",
			"Hard",
			"Expert",
			"Practice"
		};
		private MenuEntry buyEntry;
		private bool isTrial;
	}
}
