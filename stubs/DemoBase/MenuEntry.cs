// Stand-in for MenuEntry and PlayerIndexEventArgs of the Farseer Physics samples' screen system
// (FarseerPhysics.DemoBaseXNA.Screens), written from the game's calls.
using System;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FarseerPhysics.DemoBaseXNA.Screens
{
	public class PlayerIndexEventArgs : EventArgs
	{
		public PlayerIndexEventArgs(PlayerIndex playerIndex)
		{
			PlayerIndex = playerIndex;
		}

		public PlayerIndex PlayerIndex { get; private set; }
	}

	/// <summary>
	/// One line of a MenuScreen: a text with a Selected event, or a screen to open, or the exit item.
	/// </summary>
	public class MenuEntry
	{
		public MenuEntry(string text)
		{
			Text = text;
		}

		public MenuEntry(string text, GameScreen screen, bool isExitItem)
		{
			Text = text;
			Screen = screen;
			IsExitItem = isExitItem;
		}

		public string Text { get; set; }

		/// <summary>Top left of the text, or top centre on a centred menu; set by UpdateMenuEntryLocations.</summary>
		public Vector2 Position { get; set; }

		public GameScreen Screen { get; private set; }

		public bool IsExitItem { get; private set; }

		/// <summary>When true, Selected is raised as soon as the entry is highlighted, not only when chosen.</summary>
		public bool EnableSelection { get; set; }

		public event EventHandler<PlayerIndexEventArgs> Selected;

		internal void OnSelectEntry(PlayerIndex playerIndex)
		{
			if (Selected != null)
			{
				Selected(this, new PlayerIndexEventArgs(playerIndex));
			}
		}

		public int GetHeight(MenuScreen screen)
		{
			return screen.ScreenManager.SpriteFonts.MenuSpriteFont.LineSpacing;
		}

		/// <summary>Draws the text inside the caller's SpriteBatch.Begin/End; the selected entry is yellow and pulses.</summary>
		public virtual void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
		{
			SpriteFont font = screen.ScreenManager.SpriteFonts.MenuSpriteFont;
			Color color = (isSelected ? Color.Yellow : Color.White) * screen.TransitionAlpha;
			float scale = isSelected ? 1f + 0.05f * (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) : 1f;
			Vector2 origin = new Vector2(screen.IsMenuCentered ? font.MeasureString(Text).X / 2f : 0f, 0f);
			screen.ScreenManager.SpriteBatch.DrawString(font, Text, Position, color, 0f, origin, scale, SpriteEffects.None, 0f);
		}
	}
}
