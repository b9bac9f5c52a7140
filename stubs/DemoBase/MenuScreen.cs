// Stand-in for MenuScreen of the Farseer Physics samples' screen system (FarseerPhysics.DemoBaseXNA.Screens),
// written from the game's calls.
using System.Collections.Generic;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FarseerPhysics.DemoBaseXNA.Screens
{
	/// <summary>
	/// A titled list of entries: up and down (d-pad, left stick or arrow keys) move the selection,
	/// A or Enter chooses (OnSelectEntry), B, Back or Escape cancels (OnCancel).
	/// </summary>
	public abstract class MenuScreen : GameScreen
	{
		private readonly List<MenuEntry> menuEntries = new List<MenuEntry>();

		protected MenuScreen(string menuTitle)
		{
			MenuTitle = menuTitle;
		}

		protected IList<MenuEntry> MenuEntries
		{
			get { return menuEntries; }
		}

		public string MenuTitle { get; private set; }

		public bool IsMenuCentered { get; protected set; }

		public float LeftBorder { get; protected set; }

		public int SelectedEntry { get; private set; }

		public override void HandleInput(InputHelper input)
		{
			PlayerIndex playerIndex;
			if (IsNewPress(input, Buttons.DPadUp, Buttons.LeftThumbstickUp, Keys.Up, out playerIndex))
			{
				MoveSelection(-1, playerIndex);
			}
			if (IsNewPress(input, Buttons.DPadDown, Buttons.LeftThumbstickDown, Keys.Down, out playerIndex))
			{
				MoveSelection(1, playerIndex);
			}
			if (IsNewPress(input, Buttons.A, Buttons.A, Keys.Enter, out playerIndex) && SelectedEntry < menuEntries.Count)
			{
				OnSelectEntry(SelectedEntry, playerIndex);
			}
			else if (IsNewPress(input, Buttons.B, Buttons.Back, Keys.Escape, out playerIndex))
			{
				OnCancel(playerIndex);
			}
		}

		// A new press of either button by the exclusive player (anyone when none), or of the key.
		private static bool IsNewPress(InputHelper input, Buttons button, Buttons otherButton, Keys key, out PlayerIndex playerIndex)
		{
			if (input.IsNewButtonPress(button, input.ExclusivePlayerIndex, out playerIndex) ||
				input.IsNewButtonPress(otherButton, input.ExclusivePlayerIndex, out playerIndex))
			{
				return true;
			}
			playerIndex = input.ExclusivePlayerIndex ?? input.DefaultPlayerIndex;
			return input.IsNewKeyPress(key);
		}

		private void MoveSelection(int step, PlayerIndex playerIndex)
		{
			if (menuEntries.Count == 0)
			{
				return;
			}
			SelectedEntry = (SelectedEntry + step + menuEntries.Count) % menuEntries.Count;
			if (menuEntries[SelectedEntry].EnableSelection)
			{
				menuEntries[SelectedEntry].OnSelectEntry(playerIndex);
			}
		}

		/// <summary>Chooses an entry: raises its Selected, then opens its screen, or exits the game for the exit item.</summary>
		protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
		{
			MenuEntry entry = menuEntries[entryIndex];
			entry.OnSelectEntry(playerIndex);
			if (entry.IsExitItem)
			{
				ScreenManager.Game.Exit();
			}
			else if (entry.Screen != null)
			{
				ScreenManager.AddScreen(entry.Screen, playerIndex);
			}
		}

		/// <summary>
		/// Called on B, Back or Escape. The menu stays: a menu that closes on cancel closes itself here
		/// (as the game's menus do), and one that doesn't override it, like a main menu, stays open.
		/// </summary>
		protected virtual void OnCancel(PlayerIndex playerIndex)
		{
		}

		/// <summary>Stacks the entries from a fixed top, at the centre or at LeftBorder, sliding in and out with the transition.</summary>
		protected virtual void UpdateMenuEntryLocations()
		{
			float transitionOffset = TransitionPosition * TransitionPosition * 256f;
			Vector2 position = new Vector2(0f, 175f);
			foreach (MenuEntry entry in menuEntries)
			{
				position.X = (IsMenuCentered ? ScreenManager.GraphicsDevice.Viewport.Width / 2f : LeftBorder) - transitionOffset;
				entry.Position = position;
				position.Y += entry.GetHeight(this);
			}
		}
	}
}
