/*
 * Computes a rectangle placed relative to a sprite batch's origin. When SpriteIndex is
 * non-negative, it uses the size and offset of that sprite item in the batch's map resource;
 * otherwise it shifts the stored Bounds by the origin.
 */
namespace App.Input
{
    public sealed class SpriteBounds
    {
        public Microsoft.Xna.Framework.Rectangle Bounds;
        public int SpriteIndex;
        public int Spacing = 0;
        internal Microsoft.Xna.Framework.Rectangle ComputeFrameBounds(ISpriteBatch batch, int frame)
        {
            Microsoft.Xna.Framework.Point origin = batch.Origin;
            // A negative SpriteIndex selects the Bounds path below.
            if (SpriteIndex >= 0)
            {
                Daldevio.Engine.Resources.SpriteItemResource sprite = batch.CurrentTransform.get_MapResource().SpriteItems[SpriteIndex];
                Microsoft.Xna.Framework.Rectangle[] rectangles = sprite.Rectangles;
                Microsoft.Xna.Framework.Point[] offsets = sprite.Offsets;
                // Only entry 0 of the rectangle and offset arrays is read, so both arrays must be
                // non-empty.
                Microsoft.Xna.Framework.Rectangle rectangle = rectangles[0];
                Microsoft.Xna.Framework.Point offset = offsets[0];
                return new Microsoft.Xna.Framework.Rectangle(origin.X + offset.X,origin.Y + offset.Y,rectangle.Width,rectangle.Height);
            }
            // With origin (100,50) and Bounds (10,5,32,16), the result is (110,55,32,16).
            return new Microsoft.Xna.Framework.Rectangle(origin.X + Bounds.X,origin.Y + Bounds.Y,Bounds.Width,Bounds.Height);
        }
    }
}
