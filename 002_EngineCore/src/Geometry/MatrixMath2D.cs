/*
 * Static helpers for the 2D AffineMatrix: tolerance comparison, validity checks, row
 * normalization, rounding, factory methods, wrapping the translation into a box, and reducing a 3D
 * Matrix. Factory methods fill the linear entries and offsets through the constructor and, where a
 * rotation is wanted, call Rotate on the result, so the order of construction and rotation decides
 * whether Rotate sees the offsets. Normalize ends in RoundAll, which calls RoundLinear, so all
 * three share the same Math.Round behaviour.
 */
using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public static class MatrixMath2D
    {
        #region Methods

        #region Static Methods

        /// <summary>
        /// Tests whether two matrices contain equal values within the given tolerances.
        /// </summary>
        /// <param name="value">The first matrix to test for equality.</param>
        /// <param name="value2">The second matrix to test for equality.</param>
        /// <param name="delta">The tolerance for the scale and rotation values.</param>
        /// <param name="offsetDelta">The tolerance for the translation values.</param>
        /// <returns>True if all values are within the tolerances; otherwise, false.</returns>
        public static bool Intersects(ref AffineMatrix value, ref AffineMatrix value2, float delta, float offsetDelta)
        {
            // Each difference value - value2 must lie within [-delta, delta] for M11, M12, M21 and
            // M22, and the first entry outside returns false. Example: M11 of 1.0 against 0.98
            // with delta 0.01 gives 0.02, above delta, so false.
            float num;
            float num3 = -delta;
            num = value.M11 - value2.M11;
            if (num < num3) return false;
            if (num > delta) return false;
            num = value.M12 - value2.M12;
            if (num < num3) return false;
            if (num > delta) return false;
            num = value.M21 - value2.M21;
            if (num < num3) return false;
            if (num > delta) return false;
            num = value.M22 - value2.M22;
            if (num < num3) return false;
            if (num > delta) return false;

            // Offsets are checked against the separate tolerance offsetDelta; the negated bound is
            // a double, so num is widened to double for the lower comparison.
            double num2 = -offsetDelta;
            num = value.OffsetX - value2.OffsetX;
            if (num < num2) return false;
            if (num > offsetDelta) return false;
            num = value.OffsetY - value2.OffsetY;
            if (num < num2) return false;
            if (num > offsetDelta) return false;


            return true;

        }

        /// <summary>
        /// Returns a value indicating whether the matrix has no zero row and contains no NaN values.
        /// </summary>
        public static bool IsValid(ref AffineMatrix value)
        {
            // Both rows of the linear part, (M11, M12) and then (M21, M22), must be non-zero; a
            // matrix with either row all zero returns false, which is the case Normalize can't
            // divide by.
            if (value.M11 != 0f || value.M12 != 0f)
            {
                if (value.M21 != 0f || value.M22 != 0f)
                {
                    // x == x is false only for NaN, so this rejects a NaN in any of the six
                    // entries; infinities still pass.
                    if (value.M11 == value.M11 && value.M12 == value.M12 && value.M21 == value.M21 && value.M22 == value.M22
                    && value.OffsetX == value.OffsetX)
                        return value.OffsetY == value.OffsetY;
                }
            }

            return false;
        }

        /// <summary>
        /// Normalizes both rows of the scale and rotation part, then rounds the matrix.
        /// </summary>
        public static void Normalize(ref AffineMatrix value)
        {
            // Each row is divided by its own length: a row (3, 4) has length 5, delta 0.2, and
            // becomes (0.6, 0.8). A zero row gives 1/0 = infinity and 0 * infinity = NaN, so check
            // IsValid first.
            float delta = 1f / (float)Math.Sqrt((value.M11 * value.M11) + (value.M12 * value.M12));
            value.M11 *= delta;
            value.M12 *= delta;
            delta = 1f / (float)Math.Sqrt((value.M21 * value.M21) + (value.M22 * value.M22));
            value.M21 *= delta;
            value.M22 *= delta;

            // Rounding to 7 places, and offsets to 6, strips float noise left by the division
            // before the cast back to float.
            RoundAll(ref value);
        }

        /// <summary>
        /// Rounds the scale and rotation part of the specified matrix to a specified number of decimal places;
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="decimalPlaces">The number of decimal places in the return value.</param>
        public static void RoundLinear(ref AffineMatrix value, int decimalPlaces)
        {
            // Math.Round(double, int) rounds midpoints to the even digit by default and throws
            // ArgumentOutOfRangeException unless decimalPlaces is 0 to 15; offsets are not touched
            // here.
            value.M11 = (float)Math.Round((double)value.M11, decimalPlaces);
            value.M12 = (float)Math.Round((double)value.M12, decimalPlaces);
            value.M21 = (float)Math.Round((double)value.M21, decimalPlaces);
            value.M22 = (float)Math.Round((double)value.M22, decimalPlaces);
        }

        /// <summary>
        /// Rounds the scale and rotation part of the specified matrix to 10 decimal places;
        /// </summary>
        /// <param name="value">The value.</param>
        public static void RoundLinear(ref AffineMatrix value)
        {
            RoundLinear(ref value, 10);
        }

        public static void RoundAll(ref AffineMatrix value, int decimalPlaces, int offsetDecimalPlaces)
        {
            RoundLinear(ref value, decimalPlaces);
            value.OffsetX = (float)Math.Round((double)value.OffsetX, offsetDecimalPlaces);
            value.OffsetY = (float)Math.Round((double)value.OffsetY, offsetDecimalPlaces);
        }

        /// <summary>
        /// Rounds the specified matrix to 7 decimal places and its translation to 6;
        /// </summary>
        /// <param name="value">The value.</param>
        public static void RoundAll(ref AffineMatrix value)
        {
            RoundAll(ref value, 7, 6);
        }

        /// <summary>
        /// Starting from Identity makes the result the rotation alone.
        /// </summary>
        public static void CreateRotation(out AffineMatrix result, float rotation)
        {
            result = AffineMatrix.Identity;
            result.Rotate(rotation);
        }

        public static float Transform(ref AffineMatrix value, float amount)
        {
            throw new Exception("MatrixMath2D.Transform has been deprecated. See code for details.");
        }

        public static void CreateTranslation(out AffineMatrix result, Vector2 position)
        {
            result = new AffineMatrix(1f, 0f, 0f, 1f, position.X, position.Y);
        }

        public static void CreateTranslation(out AffineMatrix result, float x, float y)
        {
            result = new AffineMatrix(1f, 0f, 0f, 1f, x, y);
        }

        public static void CreateTranslationX(out AffineMatrix result, float x)
        {
            result = new AffineMatrix(1f, 0f, 0f, 1f, x, 0f);
        }

        public static void CreateTranslationY(out AffineMatrix result, float y)
        {
            result = new AffineMatrix(1f, 0f, 0f, 1f, 0f, y);
        }

        public static void CreateScale(out AffineMatrix result, float scaleX, float scaleY)
        {
            result = new AffineMatrix(scaleX, 0f, 0f, scaleY, 0f, 0f);
        }

        public static void CreateScale(out AffineMatrix result, float scale)
        {
            result = new AffineMatrix(scale, 0f, 0f, scale, 0f, 0f);
        }

        /// <summary>
        /// Offsets are set before Rotate is called, so any effect Rotate has on offsets applies
        /// here; CreateRotatedTranslation assigns them after rotating instead.
        /// </summary>
        public static void CreateTranslationAndRotation(out AffineMatrix result, Vector2 position, float rotation)
        {
            CreateTranslation(out result, position);
            result.Rotate(rotation);
        }

        public static void CreateTranslationAndRotation(out AffineMatrix result, float x, float y, float rotation)
        {
            result = new AffineMatrix(1f, 0f, 0f, 1f, x, y);
            result.Rotate(rotation);
        }

        /// <summary>
        /// Scale and offsets are placed first and Rotate then runs on that combined matrix; the
        /// scaleX/scaleY overload does the same with separate axis scales.
        /// </summary>
        public static void CreateScaledTransform(out AffineMatrix result, float x, float y, float rotation, float scale)
        {
            result = new AffineMatrix(scale, 0f, 0f, scale, x, y);
            result.Rotate(rotation);
        }

        public static void CreateScaledTransform(out AffineMatrix result, float x, float y, float rotation, float scaleX, float scaleY)
        {
            result = new AffineMatrix(scaleX, 0f, 0f, scaleY, x, y);
            result.Rotate(rotation);
        }

        public static void CreateScaledTranslation(out AffineMatrix result, float x, float y, float scale)
        {
            result = new AffineMatrix(scale, 0f, 0f, scale, x, y);
        }

        public static void CreateScaledTranslation(out AffineMatrix result, float x, float y, float scaleX, float scaleY)
        {
            result = new AffineMatrix(scaleX, 0f, 0f, scaleY, x, y);
        }

        public static void CreateScaledRotation(out AffineMatrix result, float rotation, float scale)
        {
            result = new AffineMatrix(scale, 0f, 0f, scale, 0f, 0f);
            result.Rotate(rotation);
        }

        public static void CreateScaledRotation(out AffineMatrix result, float rotation, float scaleX, float scaleY)
        {
            result = new AffineMatrix(scaleX, 0f, 0f, scaleY, 0f, 0f);
            result.Rotate(rotation);
        }

        /// <summary>
        /// Rotates a pure identity and only then writes the offsets, so OffsetX and OffsetY end up
        /// exactly x and y whatever Rotate does to offsets.
        /// </summary>
        public static void CreateRotatedTranslation(out AffineMatrix result, float x, float y, float rotation)
        {
            result = new AffineMatrix(1f, 0f, 0f, 1f, 0f, 0f);
            result.Rotate(rotation);
            result.OffsetX = x;
            result.OffsetY = y;
        }

        public static void CreateFromBounds(out AffineMatrix result, ref AABox2 bounds)
        {
            // Width and height become the diagonal scale, Left and Bottom the offsets. For Left
            // 10, Bottom 20, Width 4, Height 2 the result is (4, 0, 0, 2, 10, 20), taking the unit
            // square onto the box.
            result = new AffineMatrix((float)bounds.Width, 0f, 0f, (float)bounds.Height, (float)bounds.Left, (float)bounds.Bottom);
        }

        /// <summary>
        /// Wraps the translation of the matrix into the given bounds.
        /// </summary>
        public static void WrapPosition(ref AffineMatrix value, AABox2 bounds)
        {
            // Offsets are made relative to the box's Left and Bottom so the modulo works from the
            // box origin.
            float x = value.OffsetX - (float)bounds.Left;
            float y = value.OffsetY - (float)bounds.Bottom;
            float width = (float)bounds.Width;
            // A zero or negative width pins X to Left rather than taking a float modulo by zero,
            // which gives NaN; height follows the same rule with Bottom.
            if (width <= 0f)
            {
                x = (float)bounds.Left;
            }
            else
            {
                // C# % keeps the sign of the dividend, so a negative remainder is moved up by one
                // width. With Left 0, Width 10: OffsetX -3 gives -3 % 10 = -3, plus 10 is 7;
                // OffsetX 23 gives 3.
                x %= width;
                if (x < 0f) x += width;
                x += (float)bounds.Left;
            }
            float height = (float)bounds.Height;
            if (height <= 0f)
            {
                y = (float)bounds.Bottom;
            }
            else
            {
                y %= height;
                if (y < 0f) y += height;
                y += (float)bounds.Bottom;
            }
            value.OffsetX = x;
            value.OffsetY = y;
        }

        public static void FromMatrix(ref Matrix value, out AffineMatrix result)
        {
            // Keeps only the X and Z rows and columns of the 4x4 matrix (M11, M13, M31, M33) and
            // the X and Z translation (M41, M43), projecting onto the XZ plane and dropping every
            // Y component.
            result = new AffineMatrix(value.M11, value.M13, value.M31, value.M33, value.M41, value.M43);
        }

        #endregion
        #endregion
    }
}
