/*
 * Abstracts input for each player. Almost every member takes a PlayerIndex; Bind and MapIndex do
 * not. The members read pad state, stick and axis vectors, record button presses and releases at
 * screen coordinates, set sensitivity and hand out sprite batches.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


namespace App.Input
{
    public interface IInputSource
    {
        InputElement GetPadState(PlayerIndex player);

        /// <summary>
        /// XNA's Buttons is a flags enum, so one call can report several buttons at once.
        /// </summary>
        void ButtonPressedAt(PlayerIndex player, float x, float y, Buttons buttons);

        void ButtonReleasedAt(PlayerIndex player, float x, float y, Buttons buttons);

        void Bind(StickInput input);

        ISpriteBatch GetBatch(PlayerIndex player);

        ISpriteBatch GetPrimaryBatch(PlayerIndex player);

        void SetSensitivity(PlayerIndex player, float horizontal, float vertical);

        int MapIndex(int index);

        InputElement GetStatus(PlayerIndex player);

        /// <summary>
        /// The stick readings are written into vectors that the caller owns, through ref, instead
        /// of being returned.
        /// </summary>
        void ReadStick(PlayerIndex player, ref Vector2 left, ref Vector2 right);

        void Reset(PlayerIndex player);

        void ReadAxis(PlayerIndex player, int axis, ref Vector2 value);

        void ReadSticks(PlayerIndex player, ref Vector2 left, ref Vector2 right);

        InputElement GetCurrent(PlayerIndex player);

        void SetPad(PlayerIndex player, InputElement element);

        int CountButtons(PlayerIndex player);
    }
}
