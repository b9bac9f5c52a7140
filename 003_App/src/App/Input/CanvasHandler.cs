using TransformMatrix = Geometry.AffineMatrix;

namespace App.Input
{
    public delegate void CanvasHandler(SceneIndex canvas);

    public delegate void TransformHandler(ref TransformMatrix matrix);
}
