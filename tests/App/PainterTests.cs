using System;
using App.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.App
{
    [Collection("Game")]
    public sealed class PainterTests
    {
        private const int Width = 60;
        private static readonly Rectangle Green = new Rectangle(1, 0, 1, 1);
        private static readonly Rectangle Blue = new Rectangle(2, 0, 1, 1);
        private readonly GameFixture game;

        public PainterTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// A painter of the given triangle capacity on the red, green, blue, clear texels, seen from a camera that maps x, y to pixels.
        /// </summary>
        private TexturedSpriteBatch NewPainter(int capacity)
        {
            return game.Run(device =>
            {
                Texture2D texture = new Texture2D(device, 4, 1);
                texture.SetData(new[] { Color.Red, Color.Lime, Color.Blue, Color.Transparent });
                Camera camera = new Camera { Projection = Matrix.CreateOrthographicOffCenter(0, Width, 40, 0, -10, 10) };
                TexturedSpriteBatch painter = new TexturedSpriteBatch(new BatchContext(device, camera), capacity);
                painter.Texture = texture;
                painter.Sampler = SamplerState.PointClamp;
                painter.SetWorldMatrix(Matrix.Identity);
                return painter;
            });
        }

        private Color[] Flush(TexturedSpriteBatch painter)
        {
            return game.Draw(Width, 40, device => painter.Flush());
        }

        [Fact]
        public void QuadsArePaintedWithTheirTextureRegionsTheNearerInFront()
        {
            TexturedSpriteBatch painter = NewPainter(8);
            painter.AppendQuad(new Rectangle(10, 10, 20, 10), Green, Color.White, 0f);
            painter.AppendQuad(new Rectangle(20, 10, 20, 10), Blue, Color.White, 5f);
            Color[] pixels = Flush(painter);

            Assert.Equal(Color.Lime, pixels[15 * Width + 10]);
            Assert.Equal(Color.Lime, pixels[19 * Width + 29]);
            Assert.Equal(Color.Blue, pixels[15 * Width + 39]);
            Assert.Equal(Color.Black, pixels[15 * Width + 40]);
            Assert.Equal(Color.Black, pixels[20 * Width + 15]);
        }

        [Fact]
        public void QuadsAddedAfterAFlushJoinThoseFlushedUntilAResizeEmptiesThePainter()
        {
            TexturedSpriteBatch painter = NewPainter(8);
            painter.AppendQuad(new Rectangle(0, 0, 10, 10), Green, Color.White, 0f);
            Flush(painter);
            painter.AppendQuads(new[]
            {
                new VertexPositionColorTexture(new Vector3(20, 10, 0), Color.White, new Vector2(0.6f, 0.5f)),
                new VertexPositionColorTexture(new Vector3(20, 0, 0), Color.White, new Vector2(0.6f, 0.5f)),
                new VertexPositionColorTexture(new Vector3(30, 10, 0), Color.White, new Vector2(0.6f, 0.5f)),
                new VertexPositionColorTexture(new Vector3(30, 0, 0), Color.White, new Vector2(0.6f, 0.5f)),
            });
            Color[] both = Flush(painter);
            game.Run(device => painter.Resize(device, 8));
            Color[] none = Flush(painter);

            Assert.Equal(Color.Lime, both[5 * Width + 5]);
            Assert.Equal(Color.Blue, both[5 * Width + 25]);
            Assert.Equal(Color.Black, none[5 * Width + 5]);
            Assert.Equal(Color.Black, none[5 * Width + 25]);
        }

        [Fact]
        public void AFullPainterRefusesMoreAndStillPaintsWhatItHolds()
        {
            TexturedSpriteBatch painter = NewPainter(4);
            painter.AppendQuad(new Rectangle(0, 0, 10, 10), Green, Color.White, 0f);
            painter.AppendQuad(new Rectangle(20, 0, 10, 10), Blue, Color.White, 0f);

            Assert.ThrowsAny<Exception>(() => painter.AppendQuad(new Rectangle(40, 0, 10, 10), Green, Color.White, 0f));
            Color[] pixels = Flush(painter);
            Assert.Equal(Color.Lime, pixels[5 * Width + 5]);
            Assert.Equal(Color.Blue, pixels[5 * Width + 25]);
            Assert.Equal(Color.Black, pixels[5 * Width + 45]);
        }
    }
}
