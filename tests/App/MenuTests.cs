using System;
using App.Input;
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests.App
{
    [Collection("Game")]
    public sealed class MenuTests
    {
        private const int Width = 200;
        private readonly GameFixture game;

        public MenuTests(GameFixture game)
        {
            this.game = game;
        }

        private TransformMenu NewMenu(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
        {
            UiAtlas atlas = new UiAtlas();
            atlas.LoadContent(device, game.Content);
            TransformMenu menu = new TransformMenu(new RenderTarget(device), 1, atlas);
            menu.Bounds = new Rectangle(0, 0, 800, 480);
            return menu;
        }

        private static bool Lit(Color[] pixels, int x, int y)
        {
            return pixels[y * Width + x] == UiAtlas.Grey;
        }

        [Fact]
        public void TheMenuDrawsItsTextAndAClickOnAButtonFiresIt()
        {
            TransformMenu menu = null;
            BeamControl button = null;
            Color[] pixels = game.Draw(Width, 100, device =>
            {
                menu = NewMenu(device);
                RevealingText text = menu.AddOverlay(0, 0, Color.White, 0, 0, 0);
                text.SetText("A B");
                text.Position = new Vector2(10, 20);
                button = new BeamControl(menu, 0, 1, 400, 300, "Play", 0, Color.White, 0, 0, 0, 0, 0, true);
                menu.DrawLayer(PlayerIndex.One, 0, device, new GameTime());
            });
            ButtonBinding clicked = default(ButtonBinding);
            int clicks = 0;
            button.Clicked = binding => { clicked = binding; clicks++; };
            InputElement focus = null;

            // Glyphs of the small font are 16 x 24 with a spacing of 1; a space is 8 wide.
            Assert.True(Lit(pixels, 10, 20) && Lit(pixels, 25, 43) && Lit(pixels, 35, 20) && Lit(pixels, 50, 43));
            Assert.False(Lit(pixels, 26, 20) || Lit(pixels, 34, 20) || Lit(pixels, 51, 20) || Lit(pixels, 10, 44));
            menu.TryMoveFocus(PlayerIndex.One, 100, 100, Buttons.A, ref focus);
            Assert.Equal(0, clicks);
            // MenuB (400 x 48 from (-200, -24)) at (400, 300).
            Assert.True(menu.TryMoveFocus(PlayerIndex.Two, 590, 320, Buttons.A, ref focus));
            Assert.Same(button, focus);
            Assert.Equal(1, clicks);
            Assert.Equal(PlayerIndex.Two, clicked.Player);
            Assert.Equal(Buttons.A, clicked.Button);
        }

        [Fact]
        public void AButtonPlacedByALocatorPointsTheCursorAtItsDrawnHoverSprite()
        {
            BeamControl button = null;
            Color[] pixels = game.Draw(Width, 100, device =>
            {
                TransformMenu menu = NewMenu(device);
                SpriteLocatorResource locator = new SpriteLocatorResource { Location = new[] { new Vector2(100, 50) } };
                button = new BeamControl(menu, 0, 1, locator, "", 0, Color.White, 0, 0, 0, 0, 0, true);
                button.GetHoverIndex = () => 0;
                menu.DrawLayer(PlayerIndex.One, 0, device, new GameTime());
            });
            Point point = Point.Zero;

            // A located button is drawn from the menu's origin: MenuB covers (-200, -24) to (200, 24).
            Assert.True(button.HitTest(ref point));
            Assert.True(Lit(pixels, point.X, point.Y));
        }

        [Fact]
        public void FocusMovingLeftRanksTheCandidateWhoseRightEdgeIsNearest()
        {
            TransformMenu menu = new TransformMenu(null, 1, null);
            Vector2 left = new Vector2(-1, 0);
            Rectangle area = new Rectangle(100, 0, 10, 10);
            Func<Rectangle, Rectangle, float> distance;
            menu.GetNavigationCandidates(PlayerIndex.One, ref left, 0, out distance, ref area);

            Rectangle from = new Rectangle(100, 0, 10, 10);
            Assert.True(distance(from, new Rectangle(0, 0, 90, 10)) < distance(from, new Rectangle(60, 0, 10, 10)));
        }

        [Fact]
        public void WrappedTextBreaksAtSpacesWithinTheWidthAndIsDrawnALineSpacingApart()
        {
            RevealingText text = null;
            Color[] pixels = game.Draw(Width, 100, device =>
            {
                TransformMenu menu = NewMenu(device);
                text = menu.AddOverlay(0, 0, Color.White, 8, 0, 0);
                text.AutoWrap = true;
                text.LineSpacing = 25;
                text.SetText("The quick brown fox");
                text.Position = new Vector2(10, 0);
                menu.DrawLayer(PlayerIndex.One, 0, device, new GameTime());
            });

            Assert.Equal("The\nquick\nbrown\nfox", text.GetText());
            Assert.Equal(4, text.GetLineCount());
            Assert.True(Lit(pixels, 10, 75) && Lit(pixels, 93, 25));
            Assert.False(Lit(pixels, 10, 99) || Lit(pixels, 95, 25));
        }

        [Fact]
        public void AMarqueeWaitsItsDelayThenStepsOneCharacterPerStep()
        {
            TransformMenu menu = null;
            SpriteObject item = null;
            game.Run(device =>
            {
                menu = NewMenu(device);
                item = new SpriteObject(menu, 0, "ABCDEFGHIJ", 0, Color.White, 10, 20, 4, 100, 100);
                item.IsVisible = true;
            });

            // Half a second of 60 Hz updates: 100 ms of delay, then a step every 100 ms.
            for (int i = 0; i < 30; i++)
                menu.Update(new GameTime());
            Color[] pixels = game.Draw(Width, 100, device => menu.DrawLayer(PlayerIndex.One, 0, device, new GameTime()));

            Assert.Equal(4, item.Renderer.VisibleCount);
            Assert.True(Lit(pixels, 76, 20));
            Assert.False(Lit(pixels, 77, 20));
        }

        [Fact]
        public void CentredAndRightAlignedTextEndsAtItsPosition()
        {
            RevealingText text = null;
            Color[][] drawn = new Color[2][];
            SortOrder[] alignments = { SortOrder.Descending, SortOrder.Unsorted };
            for (int i = 0; i < 2; i++)
            {
                drawn[i] = game.Draw(Width, 100, device =>
                {
                    TransformMenu menu = NewMenu(device);
                    text = menu.AddOverlay(0, 0, Color.White, 0, 0, 0);
                    text.SetText("AB");
                    text.Position = new Vector2(100, 20);
                    text.Scale = alignments[i];
                    menu.DrawLayer(PlayerIndex.One, 0, device, new GameTime());
                });
            }

            // "AB" is 34 wide: centred it starts at 83, right aligned at 66.
            Assert.True(Lit(drawn[0], 83, 20) && Lit(drawn[0], 115, 20));
            Assert.False(Lit(drawn[0], 82, 20) || Lit(drawn[0], 116, 20));
            Assert.True(Lit(drawn[1], 66, 20) && Lit(drawn[1], 98, 20));
            Assert.False(Lit(drawn[1], 65, 20) || Lit(drawn[1], 99, 20));
        }
    }
}
