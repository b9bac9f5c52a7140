/*
 * Provides static matrix and vector helpers built on XNA's row-vector layout, where rows one to
 * three hold the basis and M41..M43 hold translation. Most methods fill a Matrix field by field
 * instead of composing library calls. Several come in by-value and by-ref overloads that give the
 * same result. The methods are independent of each other, except that CreateFromSpatialState
 * builds on CreateRotationFromVector and one CreateLookAt overload forwards to the other.
 */
namespace Geometry
{
    using Microsoft.Xna.Framework;
    using System;

    public static class MatrixHelper2
    {
        /// <summary>
        /// Returns false if any of the three basis rows has an all-zero 3x3 part. It then requires
        /// every field outside the fourth column to be non-NaN.
        /// </summary>
        public static bool IsValidTransform(ref Matrix matrix)
        {
            if ((matrix.M11 == 0f) && (matrix.M12 == 0f) && (matrix.M13 == 0f))
            {
                return false;
            }
            if ((matrix.M21 == 0f) && (matrix.M22 == 0f) && (matrix.M23 == 0f))
            {
                return false;
            }
            if ((matrix.M31 == 0f) && (matrix.M32 == 0f) && (matrix.M33 == 0f))
            {
                return false;
            }
            // Each x == x test is false only for NaN, so infinities pass.
            return (((((matrix.M11 == matrix.M11) && (matrix.M12 == matrix.M12)) && ((matrix.M13 == matrix.M13) && (matrix.M21 == matrix.M21)))
                && (((matrix.M22 == matrix.M22) && (matrix.M23 == matrix.M23)) && ((matrix.M31 == matrix.M31) && (matrix.M32 == matrix.M32))))
                && (((matrix.M33 == matrix.M33) && (matrix.M41 == matrix.M41)) && ((matrix.M42 == matrix.M42) && (matrix.M43 == matrix.M43))));
        }

        /// <summary>
        /// Scales each basis row to unit length, so a row (3, 4, 0) becomes (0.6, 0.8, 0). A zero
        /// row divides by zero and yields infinities or NaN. The translation row is left alone and
        /// M44 is forced to 1.
        /// </summary>
        public static void NormalizeRows(ref Matrix matrix)
        {
            float scale = 1f / ((float) Math.Sqrt((double) (((matrix.M11 * matrix.M11) + (matrix.M12 * matrix.M12)) + (matrix.M13 * matrix.M13))));
            matrix.M11 = matrix.M11 * scale;
            matrix.M12 = matrix.M12 * scale;
            matrix.M13 = matrix.M13 * scale;
            scale = 1f / ((float) Math.Sqrt((double) (((matrix.M21 * matrix.M21) + (matrix.M22 * matrix.M22)) + (matrix.M23 * matrix.M23))));
            matrix.M21 = matrix.M21 * scale;
            matrix.M22 = matrix.M22 * scale;
            matrix.M23 = matrix.M23 * scale;
            scale = 1f / ((float) Math.Sqrt((double) (((matrix.M31 * matrix.M31) + (matrix.M32 * matrix.M32)) + (matrix.M33 * matrix.M33))));
            matrix.M31 = matrix.M31 * scale;
            matrix.M32 = matrix.M32 * scale;
            matrix.M33 = matrix.M33 * scale;
            matrix.M44 = 1f;
        }

        /// <summary>
        /// Dots each of the first three rows with the direction and ignores translation. This
        /// multiplies by the transpose of the 3x3 part, which for a pure rotation applies the
        /// inverse rotation.
        /// </summary>
        public static void TransformDirection(Matrix matrix, ref Vector3 direction, out Vector3 result)
        {
            result = new Vector3((((matrix.M11 * direction.X) + (matrix.M12 * direction.Y)) + (matrix.M13 * direction.Z)), (((matrix.M21 * direction.X) + (matrix.M22 * direction.Y)) + (matrix.M23 * direction.Z)), (((matrix.M31 * direction.X) + (matrix.M32 * direction.Y)) + (matrix.M33 * direction.Z)));
        }

        /// <summary>
        /// Transforms the point (0, 0, z) with translation included, so the result is the
        /// translation row plus z times the third row.
        /// </summary>
        public static void TransformZ(Matrix matrix, float z, out Vector3 result)
        {
            Vector3 vector = new Vector3(0f, 0f, z);
            Vector3.Transform(ref vector, ref matrix, out result);
        }

        /// <summary>
        /// The translation overloads differ only in how the input is passed; each writes identity
        /// into the 3x3 part and the position into M41..M43.
        /// </summary>
        [CLSCompliant(false)]
        public static Matrix CreateTranslation(Vector3 position)
        {
            return new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, position.X, position.Y, position.Z, 1f);
        }

        [CLSCompliant(false)]
        public static Matrix CreateTranslation(ref Vector3 position)
        {
            return new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, position.X, position.Y, position.Z, 1f);
        }

        public static void CreateTranslation(ref Vector3 position, out Matrix result)
        {
            result = new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, position.X, position.Y, position.Z, 1f);
        }

        [CLSCompliant(false)]
        public static void CreateTranslation(Vector3 position, out Matrix result)
        {
            result = new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, position.X, position.Y, position.Z, 1f);
        }

        [CLSCompliant(false)]
        public static void CreateTranslation(float x, float y, float z, out Matrix result)
        {
            result = new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, x, y, z, 1f);
        }

        public static void CreateTranslationX(float x, out Matrix result)
        {
            result = new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, x, 0f, 0f, 1f);
        }

        public static void CreateTranslationY(float y, out Matrix result)
        {
            result = new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, y, 0f, 1f);
        }

        public static void CreateTranslationZ(float z, out Matrix result)
        {
            result = new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, z, 1f);
        }

        public static void CreateScale(float x, float y, float z, out Matrix result)
        {
            result = new Matrix(x, 0f, 0f, 0f, 0f, y, 0f, 0f, 0f, 0f, z, 0f, 0f, 0f, 0f, 1f);
        }

        public static void CreateScale(float scale, out Matrix result)
        {
            result = new Matrix(scale, 0f, 0f, 0f, 0f, scale, 0f, 0f, 0f, 0f, scale, 0f, 0f, 0f, 0f, 1f);
        }

        /// <summary>
        /// Parameters come in pitch, yaw, roll order. All zeros give identity. Yaw π/2 alone gives
        /// first row (0, 0, -1) and third row (1, 0, 0), and the third row is where the +Z axis
        /// ends up.
        /// </summary>
        public static void CreateFromYawPitchRoll(float pitch, float yaw, float roll, out Matrix result)
        {
            float cosPitch = (float)Math.Cos((double)pitch);
            float cosYaw = (float)Math.Cos((double)yaw);
            float cosRoll = (float)Math.Cos((double)roll);
            float sinPitch = (float)Math.Sin((double)pitch);
            float sinYaw = (float)Math.Sin((double)yaw);
            float sinRoll = (float)Math.Sin((double)roll);
            result = new Matrix((cosRoll * cosYaw) + ((sinRoll * sinPitch) * sinYaw), sinRoll * cosPitch, (cosRoll * -sinYaw) + ((sinRoll * sinPitch) * cosYaw), 0f, (-sinRoll * cosYaw) + ((cosRoll * sinPitch) * sinYaw), cosRoll * cosPitch, (sinRoll * sinYaw) + ((cosRoll * sinPitch) * cosYaw), 0f, cosPitch * sinYaw, -sinPitch, cosPitch * cosYaw, 0f, 0f, 0f, 0f, 1f);
        }

        /// <summary>
        /// Fills the 3x3 part with cyclic shifts of the vector, giving rows (Z, X, Y), (Y, Z, X)
        /// and (X, Y, Z). For (0, 0, 1) this yields identity.
        /// </summary>
        public static void CreateRotationFromVector(ref Vector3 vector, out Matrix result)
        {
            result = new Matrix(vector.Z, vector.X, vector.Y, 0f, vector.Y, vector.Z, vector.X, 0f, vector.X, vector.Y, vector.Z, 0f, 0f, 0f, 0f, 1f);
        }

        /// <summary>
        /// Takes the basis from the plane normal via CreateRotationFromVector and places
        /// translation at Normal * D. For example, normal (0, 0, 1) with D 5 gives identity
        /// rotation and translation (0, 0, 5).
        /// </summary>
        public static void CreateFromSpatialState(ref Plane2 plane, out Matrix result)
        {
            MatrixHelper2.CreateRotationFromVector(ref plane.Normal, out result);
            result.M41 = plane.Normal.X * plane.D;
            result.M42 = plane.Normal.Y * plane.D;
            result.M43 = plane.Normal.Z * plane.D;
        }

        /// <summary>
        /// Puts forward (toward target) in the first row, right = up × forward in the second, and
        /// forward × right in the third. The third row is already unit length because its inputs
        /// are unit and perpendicular. If target equals position, or up is parallel to forward, a
        /// zero vector gets normalized into NaN.
        /// </summary>
        public static void CreateLookAt(ref Vector3 position, ref Vector3 target, ref Vector3 up, out Matrix result)
        {
            Vector3 forward = target - position;
            forward.Normalize();
            Vector3 right = new Vector3();
            Vector3.Cross(ref up, ref forward, out right);
            right.Normalize();
            Vector3 newUp = new Vector3();
            Vector3.Cross(ref forward, ref right, out newUp);
            result = new Matrix(forward.X, forward.Y, forward.Z, 0f, right.X, right.Y, right.Z, 0f, newUp.X, newUp.Y, newUp.Z, 0f, position.X, position.Y, position.Z, 1f);
        }

        /// <summary>
        /// Uses the same basis as CreateLookAt with the rows reordered: up first, right second,
        /// forward third, so forward becomes the Z axis.
        /// </summary>
        public static void CreateBillboard(ref Vector3 position, ref Vector3 target, ref Vector3 up, out Matrix result)
        {
            Vector3 forward = target - position;
            forward.Normalize();
            Vector3 right = new Vector3();
            Vector3.Cross(ref up, ref forward, out right);
            right.Normalize();
            Vector3 newUp = new Vector3();
            Vector3.Cross(ref forward, ref right, out newUp);
            result = new Matrix(newUp.X, newUp.Y, newUp.Z, 0f, right.X, right.Y, right.Z, 0f, forward.X, forward.Y, forward.Z, 0f, position.X, position.Y, position.Z, 1f);
        }

        [CLSCompliant(false)]
        public static void CreateLookAt(ref Vector3 position, ref Vector3 target, Vector3 up, out Matrix result)
        {
            MatrixHelper2.CreateLookAt(ref position, ref target, ref up, out result);
        }

        /// <summary>
        /// Widens a 2D affine matrix: its 2x2 part fills M11..M22, its M31/M32 translation moves to
        /// M41/M42, and Z stays identity.
        /// </summary>
        public static void FromMatrix3x2(ref AffineMatrix source, out Matrix result)
        {
            result = new Matrix(source.M11, source.M12, 0f, 0f, source.M21, source.M22, 0f, 0f, 0f, 0f, 1f, 0f, source.M31, source.M32, 0f, 1f);
        }

        /// <summary>
        /// Reverses FromMatrix3x2, passing M11, M12, M21, M22 and translation M41, M42; any Z
        /// content in the source is dropped.
        /// </summary>
        public static void ToMatrix3x2(ref Matrix source, out AffineMatrix result)
        {
            result = new AffineMatrix(source.M11, source.M12, source.M21, source.M22, source.M41, source.M42);
        }

        /// <summary>
        /// Height comes from width / aspectRatio, so width 10 with aspect 2 gives height 5, M11 =
        /// 0.2 and M22 = 0.4. Near 1 and far 11 give depthScale -0.1 and offset -0.1, which maps
        /// view z -1 to depth 0 and z -11 to depth 1.
        /// </summary>
        public static void CreateOrthographic(out Matrix result, float width, float zNear, float zFar, float aspectRatio)
        {
            float height = width / aspectRatio;
            float depthScale = 1f / (zNear - zFar);
            float depthOffset = zNear * depthScale;
            result = new Matrix(2f / width, 0f, 0f, 0f, 0f, 2f / height, 0f, 0f, 0f, 0f, depthScale, 0f, 0f, 0f, depthOffset, 1f);
        }

        /// <summary>
        /// xScale = 1 / tan(fov / 2), and yScale is aspectRatio times that, so fov π/2 with aspect
        /// 1.5 gives 1 and 1.5. M34 = -1 copies -z into w for the perspective divide.
        /// </summary>
        public static void CreatePerspectiveFieldOfView(out Matrix result, float fieldOfView, float zNear, float zFar, float aspectRatio)
        {
            float xScale = 1f / ((float) Math.Tan((double) (fieldOfView * 0.5f)));
            float yScale = aspectRatio * xScale;
            // An infinite far plane uses -1, the limit of zFar / (zNear - zFar). Otherwise near 1
            // and far 101 give -1.01 for both scale and offset, so z -1 lands on depth 0.
            float depthScale = (zFar == float.PositiveInfinity) ? -1f : (zFar / (zNear - zFar));
            float depthOffset = zNear * depthScale;
            // A zero field of view, or zNear equal to zFar, makes these values non-finite; each
            // one goes through Guard.AssertFinite before the matrix is built.
            Guard.AssertFinite(xScale);
            Guard.AssertFinite(yScale);
            Guard.AssertFinite(depthScale);
            result = new Matrix(xScale, 0f, 0f, 0f, 0f, yScale, 0f, 0f, 0f, 0f, depthScale, -1f, 0f, 0f, depthOffset, 0f);
        }

        /// <summary>
        /// Subtracts the vector from the translation row componentwise; VectorMinusTranslation
        /// below gives the opposite sign.
        /// </summary>
        public static void TranslationMinusVector(ref Vector3 vector, ref Matrix matrix, out Vector3 result)
        {
            result = new Vector3((matrix.M41 - vector.X), (matrix.M42 - vector.Y), (matrix.M43 - vector.Z));
        }

        public static void VectorMinusTranslation(ref Matrix matrix, ref Vector3 vector, out Vector3 result)
        {
            result = new Vector3((vector.X - matrix.M41), (vector.Y - matrix.M42), (vector.Z - matrix.M43));
        }

        /// <summary>
        /// Checks the translation M41..M43 against translationTolerance first, then the nine 3x3
        /// fields against rotationTolerance. It returns false at the first difference outside the
        /// inclusive range, so with tolerance 0.01 a difference of exactly 0.01 still passes. The
        /// fourth column is not compared.
        /// </summary>
        public static bool IsApproximatelyEqual(ref Matrix first, ref Matrix second, float rotationTolerance, float translationTolerance)
        {
            float difference = first.M41 - second.M41;
            if (difference < -translationTolerance)
            {
                return false;
            }
            if (difference > translationTolerance)
            {
                return false;
            }
            difference = first.M42 - second.M42;
            if (difference < -translationTolerance)
            {
                return false;
            }
            if (difference > translationTolerance)
            {
                return false;
            }
            difference = first.M43 - second.M43;
            if (difference < -translationTolerance)
            {
                return false;
            }
            if (difference > translationTolerance)
            {
                return false;
            }
            difference = first.M11 - second.M11;
            if (difference < -rotationTolerance)
            {
                return false;
            }
            if (difference > rotationTolerance)
            {
                return false;
            }
            difference = first.M12 - second.M12;
            if (difference < -rotationTolerance)
            {
                return false;
            }
            if (difference > rotationTolerance)
            {
                return false;
            }
            difference = first.M13 - second.M13;
            if (difference < -rotationTolerance)
            {
                return false;
            }
            if (difference > rotationTolerance)
            {
                return false;
            }
            difference = first.M21 - second.M21;
            if (difference < -rotationTolerance)
            {
                return false;
            }
            if (difference > rotationTolerance)
            {
                return false;
            }
            difference = first.M22 - second.M22;
            if (difference < -rotationTolerance)
            {
                return false;
            }
            if (difference > rotationTolerance)
            {
                return false;
            }
            difference = first.M23 - second.M23;
            if (difference < -rotationTolerance)
            {
                return false;
            }
            if (difference > rotationTolerance)
            {
                return false;
            }
            difference = first.M31 - second.M31;
            if (difference < -rotationTolerance)
            {
                return false;
            }
            if (difference > rotationTolerance)
            {
                return false;
            }
            difference = first.M32 - second.M32;
            if (difference < -rotationTolerance)
            {
                return false;
            }
            if (difference > rotationTolerance)
            {
                return false;
            }
            difference = first.M33 - second.M33;
            if (difference < -rotationTolerance)
            {
                return false;
            }
            if (difference > rotationTolerance)
            {
                return false;
            }
            return true;
        }
    }
}
