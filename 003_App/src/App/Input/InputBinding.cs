/*
 * Base for bindings that pair a source slot, optional modifier and condition with a string value.
 */
using System;
namespace App.Input
{
    public abstract class InputBinding
    {
        public SlotId Source;
        public SlotId Modifier;
        public Func<object, Microsoft.Xna.Framework.PlayerIndex, bool> Condition;
        public abstract string GetValue(object context, Microsoft.Xna.Framework.PlayerIndex playerIndex);
    }
}
