/*
 * Abstracts a sprite batch that writes quads into caller-supplied VertexPositionColorTexture
 * arrays at a given offset. It can then flush a whole array or a start/count range of one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace App.Input
{
    public interface ISpriteBatch
    {
        SpriteMapRenderer CurrentTransform { get; }

        void GetMatrix(int index, out Matrix matrix);

        void DrawQuads(int texture, int x, int y, int width, int height, float depth, Color color, int offset, VertexPositionColorTexture[] vertices);

        void DrawRegion(int texture, int x, int y, Rectangle source, float depth, Color color, int offset, VertexPositionColorTexture[] vertices);

        /// <summary>
        /// Unlike the other two draw calls, this overload takes no Color.
        /// </summary>
        void DrawRegion(int texture, int x, int y, int width, int height, float depth, int offset, VertexPositionColorTexture[] vertices);

        void Flush(VertexPositionColorTexture[] vertices);

        /// <summary>
        /// The range overload lets a caller flush only the part of a shared array it has filled.
        /// </summary>
        void Flush(VertexPositionColorTexture[] vertices, int start, int count);

        bool IsVisible { get; }

        Point Origin { get; set; }

        SpriteBounds[] ExportVertices();
    }
}
