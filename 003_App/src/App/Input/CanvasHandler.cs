/*
 * Declares two callback signatures, one receiving a SceneIndex and one receiving an AffineMatrix
 * by reference.
 */
using Geometry;

namespace App.Input
{
    public delegate void CanvasHandler(SceneIndex canvas);

    /// <summary>
    /// Because the matrix is passed by ref, a handler can change the caller's own variable, not
    /// just a local copy.
    /// </summary>
    public delegate void TransformHandler(ref AffineMatrix matrix);
}
