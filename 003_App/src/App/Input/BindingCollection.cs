/*
 * Collects display bindings for input slots, each either a fixed text or a resolver function. The
 * overloads differ only in which optional parts they set. A binding built without a modifier keeps
 * the default SlotId, and one built without a condition keeps a null Condition. Callers read the
 * public Bindings list directly, in insertion order, and duplicates are kept.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace App.Input
{
    public sealed class BindingCollection
    {
        public readonly List<InputBinding> Bindings = new List<InputBinding>();
        public void Add(SlotId source, string text)
        {
            Bindings.Add(new ConstantBinding { Source = source, Text = text, });
        }

        public void Add(SlotId source, string text, Func<object, PlayerIndex, bool> condition)
        {
            Bindings.Add(new ConstantBinding { Source = source, Text = text, Condition = condition, });
        }

        public void Add(SlotId source, SlotId modifier, string text, Func<object, PlayerIndex, bool> condition)
        {
            Bindings.Add(new ConstantBinding { Source = source, Modifier = modifier, Text = text, Condition = condition, });
        }

        public void Add(SlotId source, SlotId modifier, string text)
        {
            Bindings.Add(new ConstantBinding { Source = source, Modifier = modifier, Text = text, });
        }

        public void Add(SlotId source, Func<object, PlayerIndex, string> resolver)
        {
            Bindings.Add(new FunctionBinding { Source = source, Resolver = resolver, });
        }

        public void Add(SlotId source, Func<object, PlayerIndex, string> resolver, Func<object, PlayerIndex, bool> condition)
        {
            Bindings.Add(new FunctionBinding { Source = source, Resolver = resolver, Condition = condition, });
        }
    }
}
