/*
 * Dispatches per-frame gamepad and keyboard state to callbacks registered through BindButton,
 * BindButtonRepeat and BindKey. The public ProcessInput unpacks an InputSnapshot into the private
 * overload, which compares current and previous states to find edges. Buttons fire on the press
 * edge or when a repeat countdown expires, a direction is suppressed while a crossing DPad
 * direction is held, and release callbacks fire on the release edge. Keys fire only on the press
 * edge. The snapshot must be updated once per frame before this runs, or edges are missed or
 * repeated.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace App.Input
{
    internal class InputHandler
    {
        public Action<float> LeftTriggerChanged;
        public BindingCollection Bindings;
        /// <summary>
        /// Triggers are checked in binding order, and several may share one button.
        /// </summary>
        private readonly List<ActionTrigger<Buttons>> buttonTriggers = new List<ActionTrigger<Buttons>>();
        private sealed class ActionTrigger<TKey>
        {
            public TKey Key;
            public Action Callback;
            public Action ReleaseCallback;
            public int InitialDelay;
            public int RepeatDelay;
            /// <summary>
            /// Milliseconds left before a held button repeats; it stays 0 for bindings without
            /// delays, so they never repeat.
            /// </summary>
            public int RemainingDelay;
            public ActionTrigger(TKey key, Action callback)
            {
                this.Key = key;
                this.Callback = callback;
            }

            public ActionTrigger(TKey key, Action callback, Action releaseCallback)
            {
                this.Key = key;
                this.Callback = callback;
                this.ReleaseCallback = releaseCallback;
            }
        }

        public void BindButton(Buttons button, Action callback)
        {
            ActionTrigger<Buttons> trigger = new ActionTrigger<Buttons>(button, callback);
            this.buttonTriggers.Add(trigger);
        }

        public void BindButton(Buttons button, Action callback, Action releaseCallback)
        {
            ActionTrigger<Buttons> trigger = new ActionTrigger<Buttons>(button, callback, releaseCallback);
            this.buttonTriggers.Add(trigger);
        }

        /// <summary>
        /// Press fires at once, then after 500 ms held, then every 200 ms while the button stays
        /// down.
        /// </summary>
        public void BindButtonRepeat(Buttons button, Action callback)
        {
            ActionTrigger<Buttons> trigger = new ActionTrigger<Buttons>(button, callback);
            this.buttonTriggers.Add(trigger);
            trigger.InitialDelay = 500;
            trigger.RepeatDelay = 200;
        }

        private List<ActionTrigger<Keys>> keyTriggers = new List<ActionTrigger<Keys>>();
        public void BindKey(Keys key, Action callback)
        {
            keyTriggers.Add(new ActionTrigger<Keys>(key, callback));
        }

        private void ProcessInput(GameTime gameTime, ref GamePadState current, ref GamePadState previous, ref KeyboardState currentKeyboard, ref KeyboardState previousKeyboard)
        {
            for (int index = 0; index < buttonTriggers.Count; index++)
            {
                bool repeat = false;
                ActionTrigger<Buttons> trigger = buttonTriggers[index];
                // Countdown example at 16 ms frames: 500 drops to 0 or below after 32 frames,
                // marking a repeat; if the button was released meanwhile no callback fires and the
                // countdown stops because it is no longer positive.
                if (trigger.RemainingDelay > 0)
                {
                    trigger.RemainingDelay -= gameTime.ElapsedGameTime.Milliseconds;
                    if (trigger.RemainingDelay <= 0)
                    {
                        repeat = true;
                    }
                }

                // A callback fires on a fresh press, or on a repeat while still held; a held
                // button whose countdown has not expired does nothing.
                if (current.IsButtonDown(trigger.Key) && (repeat || previous.IsButtonUp(trigger.Key)))
                {
                    switch (trigger.Key)
                    {
                        // Only the DPad buttons count as the crossing direction, even for
                        // thumbstick triggers. A suppressed trigger leaves RemainingDelay
                        // unchanged, so an expired repeat is not rearmed and the trigger waits for
                        // a new press.
                        case Buttons.DPadUp:
                        case Buttons.LeftThumbstickUp:
                        if (current.IsButtonDown(Buttons.DPadLeft) || current.IsButtonDown(Buttons.DPadRight))
                        {
                            continue;
                        }

                        break;
                        case Buttons.DPadDown:
                        case Buttons.LeftThumbstickDown:
                        if (current.IsButtonDown(Buttons.DPadLeft) || current.IsButtonDown(Buttons.DPadRight))
                        {
                            continue;
                        }

                        break;
                        case Buttons.DPadLeft:
                        case Buttons.LeftThumbstickLeft:
                        if (current.IsButtonDown(Buttons.DPadUp) || current.IsButtonDown(Buttons.DPadDown))
                        {
                            continue;
                        }

                        break;
                        case Buttons.DPadRight:
                        case Buttons.LeftThumbstickRight:
                        if (current.IsButtonDown(Buttons.DPadUp) || current.IsButtonDown(Buttons.DPadDown))
                        {
                            continue;
                        }

                        break;
                    }

                    // A fresh press arms InitialDelay and a repeat arms RepeatDelay, so with both
                    // zero the countdown never starts.
                    trigger.RemainingDelay = repeat ? trigger.RepeatDelay : trigger.InitialDelay;
                    trigger.Callback();
                }

                // Release is checked for every trigger with a release callback, whether or not its
                // press fired this frame.
                if (trigger.ReleaseCallback != null && previous.IsButtonDown(trigger.Key) && current.IsButtonUp(trigger.Key))
                {
                    trigger.ReleaseCallback();
                }
            }

            for (int keyIndex = 0; keyIndex < keyTriggers.Count; keyIndex++)
            {
                ActionTrigger<Keys> keyTrigger = keyTriggers[keyIndex];
                // Keys have no repeat, so holding a key calls its callback once.
                if (currentKeyboard.IsKeyDown(keyTrigger.Key))
                {
                    if (previousKeyboard.IsKeyUp(keyTrigger.Key))
                    {
                        keyTrigger.Callback();
                    }
                }
            }

            // Called on every invocation, not only when the value changes, with the left trigger
            // from 0 to 1.
            if (this.LeftTriggerChanged != null)
            {
                this.LeftTriggerChanged(current.Triggers.Left);
            }
        }

        public virtual void ProcessInput(GameTime gameTime, ref InputSnapshot input)
        {
            ProcessInput(gameTime, ref input.GamePad, ref input.PreviousGamePad, ref input.Keyboard, ref input.PreviousKeyboard);
        }
    }
}
