/*
 * Holds the current and previous gamepad and keyboard states for one player so that callers can
 * detect edges. Update shifts each current state into its previous slot before polling, so it must
 * run exactly once per frame for IsPressed and IsReleased to report single-frame transitions.
 * Before the first Update all states are default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace App.Input
{
    public struct InputSnapshot
    {
        public GamePadState PreviousGamePad;
        public GamePadState GamePad;
        public KeyboardState Keyboard;
        public KeyboardState PreviousKeyboard;
        public void Update(PlayerIndex playerIndex)
        {
            PreviousKeyboard = Keyboard;
            PreviousGamePad = GamePad;
            GamePad = Microsoft.Xna.Framework.Input.GamePad.GetState(playerIndex);
            Keyboard = Microsoft.Xna.Framework.Input.Keyboard.GetState(playerIndex);
        }

        /// <summary>
        /// True only on the frame the button goes down; holding it returns false afterwards.
        /// </summary>
        public bool IsPressed(Buttons button)
        {
            return GamePad.IsButtonDown(button) && PreviousGamePad.IsButtonUp(button);
        }

        public bool IsReleased(Buttons button)
        {
            return GamePad.IsButtonUp(button) && PreviousGamePad.IsButtonDown(button);
        }
    }
}
