using System;
using Microsoft.Xna.Framework;

namespace Geometry {
    /// <summary>
    /// Helper methods for working with angles.
    /// </summary>
    public static class AngleConverter
    {
        /// <summary>
        /// Converts degress into radians.
        /// </summary>
        /// <param name="degrees">The angle in degrees.</param>
        /// <returns>The angle in radians.</returns>
        [System.CLSCompliantAttribute(false)]
        public static float ToRadians(float degrees) { return degrees * 3.1415927f / 180f; }
        /// <summary>
        /// Converts degress into radians.
        /// </summary>
        /// <param name="degrees">The angle in degrees.</param>
        [System.CLSCompliantAttribute(false)]
        public static void ToRadians(ref float degrees) { degrees = degrees * 0.017453292f; }
        /// <summary>
        /// Converts radians into degrees.
        /// </summary>
        /// <param name="radians">The angle in radians.</param>
        /// <returns>The angle in degrees.</returns>
        public static float ToDegrees(float radians) { return radians * 180f / 3.1415927f; }
        /// <summary>
        /// Converts radians into degrees.
        /// </summary>
        /// <param name="radians">The angle in radians.</param>
        public static void ToDegrees(ref float radians) { radians = radians * 57.295776f; }
    }
}
