using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace App.Input
{
    /// <summary>
    /// One key of a chord (<see cref="KeyCombo"/>): a keyboard key, or no key at all.
    /// </summary>
    public struct InputKey
    {
        private Keys key;
        private bool isSet;

        public bool IsSet()
        {
            return isSet;
        }

        /// <summary>
        /// True when both keys are set and name the same key; an empty key matches nothing.
        /// </summary>
        public bool Matches(InputKey other)
        {
            return isSet && other.isSet && key == other.key;
        }

        public void Reset()
        {
            key = Keys.None;
            isSet = false;
        }

        public override string ToString()
        {
            return isSet ? key.ToString() : "None";
        }

        public static explicit operator InputKey(Keys key)
        {
            InputKey result;
            result.key = key;
            result.isSet = true;
            return result;
        }
    }

    /// <summary>
    /// A key change as the command router reads it: the key and the cursor position at that moment.
    /// </summary>
    public sealed class CommandEventArgs : EventArgs
    {
        private readonly InputKey key;
        private readonly Vector2 context;

        public CommandEventArgs(InputKey key, Vector2 context)
        {
            this.key = key;
            this.context = context;
        }

        public InputKey GetKey()
        {
            return key;
        }

        public Vector2 GetContext()
        {
            return context;
        }
    }

    /// <summary>
    /// The arguments of the keyboard tracker's events (<see cref="DataEventHandler"/>).
    /// </summary>
    public sealed class InputEventArgs : EventArgs
    {
        private readonly CommandEventArgs commandArgs;

        public InputEventArgs(CommandEventArgs commandArgs)
        {
            this.commandArgs = commandArgs;
        }

        public CommandEventArgs GetCommandArgs()
        {
            return commandArgs;
        }
    }

    public delegate void InputCallback(KeyEventArgs args);

    /// <summary>
    /// Named channels of callbacks, each kept with its sender (none: any sender), higher priority first, then in the order given.
    /// </summary>
    public sealed class EventBus
    {
        private sealed class Subscription
        {
            public string Channel;
            public InputCallback Callback;
            public object Sender;
            public int Order;
            public Priority Priority;
        }

        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public void Subscribe(string channel, InputCallback callback, object sender, int order, Priority priority)
        {
            lock (subscriptions)
            {
                Subscription subscription = new Subscription { Channel = channel, Callback = callback, Sender = sender, Order = order, Priority = priority };
                int index = 0;
                while (index < subscriptions.Count && (subscriptions[index].Priority > priority || (subscriptions[index].Priority == priority && subscriptions[index].Order <= order)))
                {
                    index++;
                }

                subscriptions.Insert(index, subscription);
            }
        }

        /// <summary>
        /// Drops every subscription.
        /// </summary>
        public void Shutdown()
        {
            lock (subscriptions)
            {
                subscriptions.Clear();
            }
        }
    }
}
