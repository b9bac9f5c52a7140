using System;
using Microsoft.Xna.Framework;

namespace Lander
{
    /// <summary>
    /// Shaping curves of the game's controls, sounds and tweens (each takes its input clamped to [0, 1]), and the star field's range test.
    /// </summary>
    static class Easing
    {
        private const float TriggerDeadZone = 0.1f;

        /// <summary>
        /// Ease in: slow at first, full at 1.
        /// </summary>
        public static float Ease(float value)
        {
            value = MathHelper.Clamp(value, 0f, 1f);
            return value * value;
        }

        /// <summary>
        /// Ease in and out: slow at both ends.
        /// </summary>
        public static float EaseInOut(float value)
        {
            return MathHelper.SmoothStep(0f, 1f, value);
        }

        /// <summary>
        /// A trigger's travel with the rest position's play taken out, spread again over [0, 1].
        /// </summary>
        public static float FilterTrigger(float value)
        {
            return MathHelper.Clamp((value - TriggerDeadZone) / (1f - TriggerDeadZone), 0f, 1f);
        }

        /// <summary>
        /// Where value lies between start and end, on a half sine wave: 0 at start, 1 at end.
        /// </summary>
        public static float SineStep(float value, float start, float end)
        {
            float t = MathHelper.Clamp((value - start) / (end - start), 0f, 1f);
            return 0.5f - 0.5f * (float)Math.Cos(t * MathHelper.Pi);
        }

        /// <summary>
        /// Whether value lies nearer max than min (a star tile moves on by a grid once the camera is nearer where it would go).
        /// </summary>
        public static bool WithInRangeMax(float value, float min, float max)
        {
            return Math.Abs(max - value) < Math.Abs(min - value);
        }
    }
}
