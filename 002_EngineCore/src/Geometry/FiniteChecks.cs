/*
 * Tests numeric values and XNA geometry types for NaN and infinity. The composite overloads reduce
 * to the float and double checks one component at a time. Each failed scalar check builds an
 * ArgumentException, hands it to OnInvalidValue and then returns false, so callers get a boolean
 * rather than a thrown exception.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry {
    public static class FiniteChecks {
        /// <summary>
        /// Receives the exception from a failed scalar check, because the checks only create it and
        /// then return false instead of throwing it.
        /// </summary>
        private static void OnInvalidValue(Exception exception) {
        }
        /// <summary>
        ///     Checks the double to validate that it is a number and not NaN, infinity.
        /// </summary>
        public static bool IsFinite(double value) {
            // Finite means anything except NaN and the two infinities, so Double.MaxValue and
            // negative zero both pass.
            if (Double.IsNaN(value) ||
                Double.IsNegativeInfinity(value) ||
                Double.IsPositiveInfinity(value)) {
                OnInvalidValue(new ArgumentException());
                return false;
            }

            return true;
        }
        /// <summary>
        ///     Checks the float value to validate that it is not NaN or infinity.
        /// </summary>
        public static bool IsFinite(float value) {
            // Same rule as the double overload, using the Single tests, so float.MaxValue passes
            // while float.NaN fails.
            if (Single.IsNaN(value) ||
                Single.IsNegativeInfinity(value) ||
                Single.IsPositiveInfinity(value)) {
                OnInvalidValue(new ArgumentException());
                return false;
            }

            return true;
        }
        /// <summary>
        /// Point components are ints, and an int converted to float is never NaN or infinite, so
        /// this overload returns true for every point.
        /// </summary>
        public static bool IsFinite(Point point) {
            // Validate a point
            if (IsFinite((float)point.X)
                && IsFinite((float)point.Y))
                return true;

            // It is not OK
            return false;
        }
        public static bool IsFinite(Vector2 vector) {
            return IsFinite(vector.X) &&
                   IsFinite(vector.Y);
        }
        public static bool IsFinite(Vector3 vector) {
            // Validate a vector3
            if (IsFinite(vector.X)
                && IsFinite(vector.Y)
                && IsFinite(vector.Z))
                return true;

            // It is not valid
            return false;
        }
        public static bool IsFinite(Quaternion quaternion) {
            // The && chain stops at the first non-finite component, so for a quaternion whose W
            // and X are both NaN only W is checked and OnInvalidValue runs once.
            if (IsFinite(quaternion.W)
                && IsFinite(quaternion.X)
                && IsFinite(quaternion.Y)
                && IsFinite(quaternion.Z))
                return true;

            // It is invalid
            return false;
        }
        public static bool IsFinite(Matrix matrix) {
            // All sixteen elements are checked row by row from M11 to M44, and as with the other
            // composites evaluation stops at the first failure.
            if (IsFinite(matrix.M11)
                && IsFinite(matrix.M12)
                && IsFinite(matrix.M13)
                && IsFinite(matrix.M14)
                && IsFinite(matrix.M21)
                && IsFinite(matrix.M22)
                && IsFinite(matrix.M23)
                && IsFinite(matrix.M24)
                && IsFinite(matrix.M31)
                && IsFinite(matrix.M32)
                && IsFinite(matrix.M33)
                && IsFinite(matrix.M34)
                && IsFinite(matrix.M41)
                && IsFinite(matrix.M42)
                && IsFinite(matrix.M43)
                && IsFinite(matrix.M44))
                return true;

            // It is invalid
            return false;
        }
    }
}
