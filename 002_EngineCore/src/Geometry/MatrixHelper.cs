namespace Geometry
{
    using Microsoft.Xna.Framework;

    public static class MatrixHelper
    {
        /// <summary>
        /// The matrix's forward (Z) axis scaled by z, without the translation.
        /// </summary>
        public static void TransformForwardZ(Matrix matrix, float z, out Vector3 result)
        {
            result = new Vector3(matrix.M31 * z, matrix.M32 * z, matrix.M33 * z);
        }
    }
}
