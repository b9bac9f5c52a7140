using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    /// <summary>
    /// Checks that throw when a condition the code relies on does not hold.
    /// They always run: some callers pass expressions with side effects.
    /// </summary>
    public static class Guard
    {
        public static void Assert(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException("Assertion failed.");
        }

        public static void AssertTrue(bool condition)
        {
            Assert(condition);
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
                throw new ArgumentException(message);
        }

        /// <summary>
        /// Throws when an operation is still pending.
        /// </summary>
        public static void ErrorChecking(bool pending)
        {
            if (pending)
                throw new InvalidOperationException("An operation is already pending.");
        }

        public static void NotNull(object value)
        {
            if (value == null)
                throw new ArgumentNullException();
        }

        public static void NotNull(object value, string message)
        {
            if (value == null)
                throw new ArgumentNullException(null, message);
        }

        public static void AssertNull(object value)
        {
            Assert(value == null);
        }

        public static void AssertNotNull(object value)
        {
            Assert(value != null);
        }

        public static void NonNegative(float value)
        {
            if (!(value >= 0f))
                throw new ArgumentOutOfRangeException("value", value, "Must not be negative.");
        }

        public static void AssertFinite(float value)
        {
            Assert(FiniteChecks.IsFinite(value));
        }

        public static void AssertValid(Vector3 value)
        {
            Assert(FiniteChecks.IsFinite(value));
        }
    }
}
