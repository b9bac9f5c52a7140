/*
 * Computes the angle in degrees between two 2D directions and builds random 2D vectors.
 */
namespace Geometry
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    public static class VectorHelper
    {
        public static float AngleBetween(Vector2 first, Vector2 second)
        {
            first.Normalize();
            second.Normalize();
            float dot;
            Vector2.Dot(ref first, ref second, out dot);
            // Clamping keeps rounding from pushing the dot product past ±1, where Acos returns
            // NaN. For example, (1, 0) and (0, 1) give 90.
            float radians = (float)Math.Acos((double)MathHelper.Clamp(dot, -1f, 1f));
            return ((radians * 180f) / 3.1415927f);
        }

        public static Vector2 RandomVector2(Random random, float min, float max)
        {
            // Each component is drawn separately in [min, max).
            return new Vector2() { X = (((float) random.NextDouble()) * (max - min)) + min, Y = (((float) random.NextDouble()) * (max - min)) + min };
        }
    }
}
