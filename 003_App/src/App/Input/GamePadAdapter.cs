/*
 * Implements IInputSource mostly as stubs. The state getters return null, the count and mapping
 * methods return -1, and the setters and readers leave their arguments untouched. Only two kinds
 * of member do real work: ButtonPressedAt forwards the press to Manager's TryMoveFocus, and both
 * batch getters return Manager itself as the ISpriteBatch. Manager must therefore be assigned
 * before those members are used.
 */
namespace App.Input
{
    public sealed class GamePadAdapter : IInputSource
    {
        /// <summary>
        /// Public and unset by this class; a null Manager makes ButtonPressedAt throw
        /// NullReferenceException.
        /// </summary>
        public MenuBase Manager;
        public InputElement GetPadState(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            // InputElement is a reference type, since it accepts null below, so this returns null
            // for every player.
            return default(InputElement);
        }
        public void ButtonPressedAt(Microsoft.Xna.Framework.PlayerIndex playerIndex, float x, float y, Microsoft.Xna.Framework.Input.Buttons button)
        {
            // Starts null; TryMoveFocus may fill it through the ref argument.
            InputElement focused = null;
            bool moved = Manager.TryMoveFocus(playerIndex, x, y, button, ref focused);
        }
        public void ButtonReleasedAt(Microsoft.Xna.Framework.PlayerIndex playerIndex, float x, float y, Microsoft.Xna.Framework.Input.Buttons button)
        {
        }
        public void Bind(StickInput input)
        {
        }
        public ISpriteBatch GetBatch(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            // The same Manager object serves every player index, and it is also what
            // GetPrimaryBatch returns.
            return Manager;
        }
        public ISpriteBatch GetPrimaryBatch(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            return Manager;
        }
        public void SetSensitivity(Microsoft.Xna.Framework.PlayerIndex playerIndex, float x, float y)
        {
        }
        public int MapIndex(int index)
        {
            // Returns -1 for any index, whatever is passed.
            return -1;
        }
        public InputElement GetStatus(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            return default(InputElement);
        }
        /// <summary>
        /// Both ref vectors come back exactly as the caller passed them.
        /// </summary>
        public void ReadStick(Microsoft.Xna.Framework.PlayerIndex playerIndex, ref Microsoft.Xna.Framework.Vector2 left, ref Microsoft.Xna.Framework.Vector2 right)
        {
        }
        public void Reset(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
        }
        public void ReadAxis(Microsoft.Xna.Framework.PlayerIndex playerIndex, int axis, ref Microsoft.Xna.Framework.Vector2 value)
        {
        }
        public void ReadSticks(Microsoft.Xna.Framework.PlayerIndex playerIndex, ref Microsoft.Xna.Framework.Vector2 left, ref Microsoft.Xna.Framework.Vector2 right)
        {
        }
        public InputElement GetCurrent(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            return default(InputElement);
        }
        public void SetPad(Microsoft.Xna.Framework.PlayerIndex playerIndex, InputElement element)
        {
        }
        public int CountButtons(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
            return -1;
        }
    }
}
