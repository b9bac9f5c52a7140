using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    /// <summary>
    /// A 2D affine transform in row-vector form, like XNA's Matrix:
    /// (x, y, 1) * | M11 M12 | + | OffsetX OffsetY |, so a point maps to
    ///             | M21 M22 |
    /// (x * M11 + y * M21 + OffsetX, x * M12 + y * M22 + OffsetY).
    /// M31 and M32 are the offset under its Matrix3x2 names.
    /// </summary>
    public struct AffineMatrix
    {
        public float M11;
        public float M12;
        public float M21;
        public float M22;
        public float OffsetX;
        public float OffsetY;

        public AffineMatrix(float m11, float m12, float m21, float m22, float offsetX, float offsetY)
        {
            this.M11 = m11;
            this.M12 = m12;
            this.M21 = m21;
            this.M22 = m22;
            this.OffsetX = offsetX;
            this.OffsetY = offsetY;
        }

        public static AffineMatrix Identity
        {
            get { return new AffineMatrix(1f, 0f, 0f, 1f, 0f, 0f); }
        }

        public float M31
        {
            get { return this.OffsetX; }
            set { this.OffsetX = value; }
        }

        public float M32
        {
            get { return this.OffsetY; }
            set { this.OffsetY = value; }
        }

        /// <summary>
        /// Moves the transform by the given world distance.
        /// </summary>
        public void Translate(float x, float y)
        {
            this.OffsetX += x;
            this.OffsetY += y;
        }

        /// <summary>
        /// Turns the axes counter-clockwise by the angle in radians, about the transform's own origin (the offset stays).
        /// </summary>
        public void Rotate(float angle)
        {
            float c = (float)Math.Cos(angle);
            float s = (float)Math.Sin(angle);
            float m11 = this.M11 * c - this.M12 * s;
            float m12 = this.M11 * s + this.M12 * c;
            float m21 = this.M21 * c - this.M22 * s;
            float m22 = this.M21 * s + this.M22 * c;
            this.M11 = m11;
            this.M12 = m12;
            this.M21 = m21;
            this.M22 = m22;
        }

        public Vector2 GetTranslation()
        {
            return new Vector2(this.OffsetX, this.OffsetY);
        }

        public void TransformPoint(ref Vector2 point, out Vector2 result)
        {
            float x = point.X * this.M11 + point.Y * this.M21 + this.OffsetX;
            float y = point.X * this.M12 + point.Y * this.M22 + this.OffsetY;
            result = new Vector2(x, y);
        }

        /// <summary>
        /// Transforms a direction: the offset is left out.
        /// </summary>
        public void TransformVector(ref Vector2 vector, out Vector2 result)
        {
            float x = vector.X * this.M11 + vector.Y * this.M21;
            float y = vector.X * this.M12 + vector.Y * this.M22;
            result = new Vector2(x, y);
        }

        public void TransformNormal(ref Vector2 normal, out Vector2 result)
        {
            this.TransformVector(ref normal, out result);
        }

        public Vector2 Transform(Vector2 point)
        {
            Vector2 result;
            this.TransformPoint(ref point, out result);
            return result;
        }

        /// <summary>
        /// Transforms the points in place.
        /// </summary>
        public void Transform(Vector2[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                this.TransformPoint(ref points[i], out points[i]);
            }
        }
    }
}
