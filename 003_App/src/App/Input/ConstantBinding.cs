/*
 * Binding whose value is always the fixed Text, ignoring context and player.
 */
using Microsoft.Xna.Framework;
namespace App.Input
{
    public sealed class ConstantBinding : InputBinding
    {
        public string Text;
        public override string GetValue(object context, PlayerIndex playerIndex)
        {
            return Text;
        }
    }
}
