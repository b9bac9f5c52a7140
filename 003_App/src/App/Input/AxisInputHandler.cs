/*
 * Turns fresh presses of the X, A, B and Y face buttons and the left shoulder into float callbacks
 * bound per Direction, after the base class has run its button, key and trigger dispatch. Each
 * button maps to one Direction, and each bound callback for that Direction gets a value taken from
 * a thumbstick axis at the moment of the press. All callbacks fire only on the frame a button goes
 * down, never while it is held.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace App.Input
{
    internal sealed class AxisInputHandler : InputHandler
    {
        /// <summary>
        /// Several triggers may share a Direction, and each of them is called in the order it was
        /// bound.
        /// </summary>
        private readonly List<AxisTrigger> axisTriggers = new List<AxisTrigger>();
        public void BindAxis(Direction axis, Action<float> callback)
        {
            axisTriggers.Add(new AxisTrigger(axis, callback));
        }
        private sealed class AxisTrigger
        {
            public Direction Axis;
            public Action<float> Callback;
            public AxisTrigger(Direction axis, Action<float> callback)
            {
                this.Axis = axis;
                this.Callback = callback;
            }
        }

        public override void ProcessInput(GameTime gameTime, ref InputSnapshot input)
        {
            base.ProcessInput(gameTime, ref input);
            GamePadState gpsCurrent = input.GamePad;
            bool xPressed = input.IsPressed(Buttons.X);
            // Thumbstick axes run from -1 to 1, so each value lies between 0 and 2; a centred
            // stick gives 1, and a right stick X of 0.5 gives xValue 0.5.
            float xValue = 1f - gpsCurrent.ThumbSticks.Right.X;
            bool aPressed = input.IsPressed(Buttons.A);
            float aValue = 1f + gpsCurrent.ThumbSticks.Right.Y;
            bool bPressed = input.IsPressed(Buttons.B);
            float bValue = 1f - gpsCurrent.ThumbSticks.Left.X;
            bool yPressed = input.IsPressed(Buttons.Y);
            float yValue = 1f + gpsCurrent.ThumbSticks.Left.Y;
            bool shoulderPressed = input.IsPressed(Buttons.LeftShoulder);
            // The shoulder has no stick axis behind it, so its callbacks always receive 1.
            float shoulderValue = 1f;
            // Skips walking the trigger list on frames with no new press.
            if (bPressed || yPressed || xPressed || aPressed || shoulderPressed)
            {
                for (int num = 0; num < axisTriggers.Count; num++)
                {
                    AxisTrigger trigger = axisTriggers[num];
                    // The continue statements mean each trigger is called at most once per frame,
                    // with the first matching check winning in the order X, A, B, Y, shoulder; X
                    // serves the Direction equal to default, the enum's zero value.
                    if (xPressed && trigger.Axis == default(Direction))
                    {
                        trigger.Callback(xValue);
                        continue;
                    }

                    if (aPressed && trigger.Axis == Direction.North)
                    {
                        trigger.Callback(aValue);
                        continue;
                    }

                    if (bPressed && trigger.Axis == Direction.East)
                    {
                        trigger.Callback(bValue);
                        continue;
                    }

                    if (yPressed && trigger.Axis == Direction.South)
                    {
                        trigger.Callback(yValue);
                        continue;
                    }

                    if (shoulderPressed && trigger.Axis == Direction.West)
                    {
                        trigger.Callback(shoulderValue);
                        continue;
                    }
                }
            }
        }
    }
}
