/*
 * Transforms a PositionScale by a matrix through its TransformTo method and reports whether the
 * resulting X and Y both lie within -1 to 1 inclusive; Z is not checked.
 */
using Microsoft.Xna.Framework;

namespace Geometry
{
    public static class ClipSpace
    {
        private const double NEG = -1d;
        private const double POS = 1d;

        public static bool IsInClipBounds(ref Matrix value, ref PositionScale mat)
        {
            PositionScale read;
            mat.TransformTo(ref value, out read);
            Vector3 transformedPosition;
            Vector3.Transform(ref mat.Position, ref value, out transformedPosition);
            return (read.Position.X >= NEG && read.Position.X <= POS)
                && (read.Position.Y >= NEG && read.Position.Y <= POS);
        }
    }
}
