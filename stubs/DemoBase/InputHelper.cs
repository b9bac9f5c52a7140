// Stand-in for InputHelper of the Farseer Physics samples' screen system (FarseerPhysics.DemoBaseXNA.ScreenSystem),
// written from the game's calls. The game reads the pad only; where player one has no pad, the keyboard serves
// it (README.md, "Keys").
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FarseerPhysics.DemoBaseXNA.ScreenSystem
{
	/// <summary>
	/// This frame's and last frame's keyboard, mouse and pad states, and the presses between them.
	/// </summary>
	public class InputHelper
	{
		private const int MaxInputs = 4;

		private readonly GamePadState[] currentGamePadStates = new GamePadState[MaxInputs];
		private readonly GamePadState[] lastGamePadStates = new GamePadState[MaxInputs];
		private KeyboardState currentKeyboardState;
		private KeyboardState lastKeyboardState;

		/// <summary>Whether each pad (by player index) was connected at the last update.</summary>
		public readonly bool[] GamePadWasConnected = new bool[MaxInputs];

		public MouseState CurrentMouseState { get; private set; }

		public MouseState LastMouseState { get; private set; }

		/// <summary>The player whose pad CurrentGamePadState shows when no player is exclusive.</summary>
		public PlayerIndex DefaultPlayerIndex { get; set; }

		/// <summary>When set, only this player's presses count for IsNewButtonPress(button).</summary>
		public PlayerIndex? ExclusivePlayerIndex { get; set; }

		public GamePadState CurrentGamePadState
		{
			get { return currentGamePadStates[(int)(ExclusivePlayerIndex ?? DefaultPlayerIndex)]; }
		}

		/// <summary>Reads the devices.</summary>
		public void Update()
		{
			GamePadState[] pads = new GamePadState[MaxInputs];
			for (int i = 0; i < MaxInputs; i++)
			{
				pads[i] = GamePad.GetState((PlayerIndex)i);
			}
			Update(Keyboard.GetState(), Mouse.GetState(), pads);
		}

		/// <summary>Takes these states as this frame's; player one's pad comes from the keyboard when not connected.</summary>
		public void Update(KeyboardState keyboard, MouseState mouse, GamePadState[] pads)
		{
			lastKeyboardState = currentKeyboardState;
			currentKeyboardState = keyboard;
			LastMouseState = CurrentMouseState;
			CurrentMouseState = mouse;
			for (int i = 0; i < MaxInputs; i++)
			{
				lastGamePadStates[i] = currentGamePadStates[i];
				currentGamePadStates[i] = pads[i];
			}
			if (!currentGamePadStates[0].IsConnected)
			{
				currentGamePadStates[0] = PadFromKeyboard(keyboard);
			}
			for (int i = 0; i < MaxInputs; i++)
			{
				GamePadWasConnected[i] = currentGamePadStates[i].IsConnected;
			}
		}

		// Arrows: left stick and d-pad; Enter: Start and A; Escape: Back and B;
		// Z and X: left and right trigger; Q and E: left and right shoulder.
		private static GamePadState PadFromKeyboard(KeyboardState keyboard)
		{
			bool up = keyboard.IsKeyDown(Keys.Up);
			bool down = keyboard.IsKeyDown(Keys.Down);
			bool left = keyboard.IsKeyDown(Keys.Left);
			bool right = keyboard.IsKeyDown(Keys.Right);
			Vector2 stick = new Vector2((right ? 1f : 0f) - (left ? 1f : 0f), (up ? 1f : 0f) - (down ? 1f : 0f));
			Buttons buttons = 0;
			if (keyboard.IsKeyDown(Keys.Enter))
			{
				buttons |= Buttons.Start | Buttons.A;
			}
			if (keyboard.IsKeyDown(Keys.Escape))
			{
				buttons |= Buttons.Back | Buttons.B;
			}
			if (keyboard.IsKeyDown(Keys.Q))
			{
				buttons |= Buttons.LeftShoulder;
			}
			if (keyboard.IsKeyDown(Keys.E))
			{
				buttons |= Buttons.RightShoulder;
			}
			GamePadTriggers triggers = new GamePadTriggers(keyboard.IsKeyDown(Keys.Z) ? 1f : 0f, keyboard.IsKeyDown(Keys.X) ? 1f : 0f);
			GamePadDPad dpad = new GamePadDPad(
				up ? ButtonState.Pressed : ButtonState.Released,
				down ? ButtonState.Pressed : ButtonState.Released,
				left ? ButtonState.Pressed : ButtonState.Released,
				right ? ButtonState.Pressed : ButtonState.Released);
			return new GamePadState(new GamePadThumbSticks(stick, Vector2.Zero), triggers, new GamePadButtons(buttons), dpad);
		}

		public bool IsNewKeyPress(Keys key)
		{
			return currentKeyboardState.IsKeyDown(key) && lastKeyboardState.IsKeyUp(key);
		}

		/// <summary>A press by the exclusive player, or by anyone when none is exclusive.</summary>
		public bool IsNewButtonPress(Buttons button)
		{
			PlayerIndex playerIndex;
			return IsNewButtonPress(button, ExclusivePlayerIndex, out playerIndex);
		}

		/// <summary>A press by the given player, or by anyone when null; playerIndex tells who pressed.</summary>
		public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
		{
			if (controllingPlayer.HasValue)
			{
				playerIndex = controllingPlayer.Value;
				int i = (int)playerIndex;
				return currentGamePadStates[i].IsButtonDown(button) && lastGamePadStates[i].IsButtonUp(button);
			}
			for (int i = 0; i < MaxInputs; i++)
			{
				if (IsNewButtonPress(button, (PlayerIndex)i, out playerIndex))
				{
					return true;
				}
			}
			playerIndex = DefaultPlayerIndex;
			return false;
		}
	}
}
