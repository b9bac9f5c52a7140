/*
 * Abstracts drawing tiles from a RenderTarget map, either by grid column and row or by an index
 * with a frame number or a progress value. It also offers bounds lookups and a hit test for a
 * point.
 */
using Microsoft.Xna.Framework;


namespace App.Input
{
    public interface ITileRenderer
    {
        void DrawTile(RenderTarget map, int column, int row, int x, int y, float depth);

        void DrawIndexed(RenderTarget map, int index, int frame, int x, int y, float depth);

        void DrawIndexedAtProgress(RenderTarget map, int index, float progress, int x, int y, float depth);

        Rectangle GetBounds(int column, int row);

        int GetIndex(int index);

        bool Contains(float x, float y, int left, int top, int width, int height);

        /// <summary>
        /// This overload fills a caller's Rectangle through out instead of returning one, and it
        /// also takes a width and height.
        /// </summary>
        void GetBounds(int column, int row, int width, int height, out Rectangle bounds);
    }
}
