/*
 * Binding whose value is computed on every GetValue call by passing context and player index to
 * Resolver.
 */
using System;
using Microsoft.Xna.Framework;
namespace App.Input
{
    public sealed class FunctionBinding : InputBinding
    {
        public Func<object, PlayerIndex, string> Resolver;
        public override string GetValue(object context, PlayerIndex playerIndex)
        {
            return Resolver(context, playerIndex);
        }
    }
}
