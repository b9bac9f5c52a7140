using System.Collections.Generic;
using App.Input;
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The game's UI atlas, loaded the way the game's atlas classes load it: its sprites are plain grey rectangles.
    /// </summary>
    internal sealed class UiAtlas : SpriteMapRenderer
    {
        public static readonly Color Grey = new Color(200, 200, 200);

        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            spriteMapResource = content.Load<SpriteMapResource>("Images/UIAtlas");
            spriteSheet = new SpriteSheet(spriteMapResource, new[] { "Logo", "MenuB" });
        }
    }

    /// <summary>
    /// A 4 x 1 atlas made here: red, green, blue and a clear texel. Sprite 0 has a frame on each colour texel,
    /// sprite 1 covers the blue and the clear texel and is drawn two pixels to the right.
    /// </summary>
    internal sealed class TexelAtlas : SpriteMapRenderer
    {
        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            Texture2D texture = new Texture2D(device, 4, 1);
            texture.SetData(new[] { Color.Red, Color.Lime, Color.Blue, Color.Transparent });
            spriteMapResource = new SpriteMapResource
            {
                SpriteMap = texture,
                AlphaTest = new byte[] { 0x07 },
                SpriteItems = new[]
                {
                    new SpriteItemResource { Rectangles = new[] { new Rectangle(0, 0, 1, 1), new Rectangle(1, 0, 1, 1), new Rectangle(2, 0, 1, 1) }, Offsets = new Point[3] },
                    new SpriteItemResource { Rectangles = new[] { new Rectangle(2, 0, 2, 1) }, Offsets = new[] { new Point(2, 0) } },
                },
                SpriteNameToItemMap = new Dictionary<string, int> { { "Frames", 0 }, { "Half", 1 } },
                SpriteGroups = new[] { new[] { 0 } },
            };
            spriteSheet = new SpriteSheet(spriteMapResource, new[] { "Frames", "Half" });
        }
    }

    [Collection("Game")]
    public sealed class SpriteTests
    {
        private readonly GameFixture game;

        public SpriteTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheSheetDrawsANamedSpriteOfTheGameAtlasFromItsOffset()
        {
            // MenuB is 400 x 48 and drawn from (-200, -24) of its position.
            Color[] pixels = game.Draw(640, 200, device =>
            {
                UiAtlas atlas = new UiAtlas();
                atlas.LoadContent(device, game.Content);
                atlas.get_Drawer().DrawIndexed(new RenderTarget(device), 1, 0, 320, 100, 0f);
            });

            Assert.Equal(UiAtlas.Grey, pixels[76 * 640 + 120]);
            Assert.Equal(UiAtlas.Grey, pixels[123 * 640 + 519]);
            Assert.Equal(Color.Black, pixels[76 * 640 + 119]);
            Assert.Equal(Color.Black, pixels[123 * 640 + 520]);
            Assert.Equal(Color.Black, pixels[75 * 640 + 320]);
            Assert.Equal(Color.Black, pixels[124 * 640 + 320]);
        }

        [Fact]
        public void ALoopedFrameWrapsRoundAndAnUnloopedOneStopsAtTheLast()
        {
            TexelAtlas atlas = new TexelAtlas();
            Color[] looped = game.Draw(4, 1, device =>
            {
                atlas.LoadContent(device, null);
                atlas.DrawSprite(new RenderTarget(device), 4, true);
            });
            Color[] held = game.Draw(4, 1, device => atlas.DrawSpriteFrame(new RenderTarget(device), 0, 4, false));

            Assert.Equal(new[] { Color.Lime, Color.Black, Color.Blue, Color.Black }, looped);
            Assert.Equal(Color.Blue, held[0]);
            Assert.Equal(Color.Black, held[2]);
        }

        [Fact]
        public void AHitTestCountsOnlyOpaqueTexelsInsideTheSprite()
        {
            TexelAtlas atlas = new TexelAtlas();
            game.Run(device => atlas.LoadContent(device, null));
            SpriteSheet sheet = atlas.get_Drawer();

            // Sprite 1 is drawn at (10 + 2, 5): its blue texel at x 12, its clear one at x 13.
            Assert.True(sheet.Contains(12.5f, 5.5f, 1, 0, 10, 5));
            Assert.False(sheet.Contains(13.5f, 5.5f, 1, 0, 10, 5));
            Assert.False(sheet.Contains(11.5f, 5.5f, 1, 0, 10, 5));
            Assert.False(sheet.Contains(12.5f, 4.5f, 1, 0, 10, 5));
        }
    }
}
