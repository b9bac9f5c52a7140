/*
 * Pairs a gamepad player index with one gamepad button as a plain value.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace App.Input
{
    public struct ButtonBinding
    {
        public PlayerIndex Player;

        public Buttons Button;
        public ButtonBinding(PlayerIndex e, Buttons f)
        {
            Player = e;
            Button = f;
        }
    }
}
