using System;
using Microsoft.Xna.Framework;

namespace Geometry
{
    public struct PositionScale
    {
        public Vector3 Position;

        /// <summary>
        /// Transforms the position by a (projective) matrix, dividing by w.
        /// </summary>
        public void TransformTo(ref Matrix matrix, out PositionScale result)
        {
            Vector4 p = Vector4.Transform(new Vector4(Position, 1f), matrix);
            result.Position = new Vector3(p.X / p.W, p.Y / p.W, p.Z / p.W);
        }

        /// <summary>
        /// True when each coordinate of the centres differs by at most centerTolerance and the radii by at most radiusTolerance.
        /// </summary>
        public static bool NearlySameSphere(ref BoundingSphere first, ref BoundingSphere second, double centerTolerance, double radiusTolerance)
        {
            return Math.Abs(first.Center.X - second.Center.X) <= centerTolerance
                && Math.Abs(first.Center.Y - second.Center.Y) <= centerTolerance
                && Math.Abs(first.Center.Z - second.Center.Z) <= centerTolerance
                && Math.Abs(first.Radius - second.Radius) <= radiusTolerance;
        }
    }
}
