/*
 * Wraps degree angles into [0, 360), in place or by value, and compares two angles after wrapping
 * both, so 370 equals 10.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public static class AngleMath
    {
        [CLSCompliant(false)]
        public static void NormalizeDegrees(ref double angle)
        {
            angle = angle % 360;
            if (angle < 0)
            {
                // C# % keeps the dividend's sign, so -30 % 360 is -30, which is shifted here to
                // 330.
                angle = angle + 360;
            }
        }

        [CLSCompliant(false)]
        public static double NormalizeDegrees(double angle)
        {
            NormalizeDegrees(ref angle);
            return angle;
        }

        public static bool AreAnglesEqual(double angle1, double angle2)
        {
            return (NormalizeDegrees(angle1) == NormalizeDegrees(angle2));
        }
    }
}
