using System;
using App.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.App
{
    [Collection("Game")]
    public sealed class BeamTests
    {
        private const int Width = 400;
        private readonly GameFixture game;
        private BeamRenderer beams;

        public BeamTests(GameFixture game)
        {
            this.game = game;
            // The game's beam settings: 4 wide while alive, narrowing to nothing over 0.3 s once faded; at most 100 beams.
            game.Run(device =>
            {
                beams = new BeamRenderer(game.Game, game.Content, "BeamSettings");
                beams.Initialize();
            });
        }

        private ushort Add(float y)
        {
            Vector3 start = new Vector3(50, y, 0);
            Vector3 end = new Vector3(350, y, 0);
            return beams.AddBeam(ref start, ref end);
        }

        private void Advance(double seconds)
        {
            beams.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
        }

        /// <summary>
        /// Draws the beams from a camera above the middle of the target that maps world x, y to pixels (y up).
        /// </summary>
        private Color[] Draw()
        {
            return game.Draw(Width, 100, device =>
            {
                Camera camera = new Camera
                {
                    View = Matrix.CreateLookAt(new Vector3(200, 50, 10), new Vector3(200, 50, 0), Vector3.Up),
                    Projection = Matrix.CreateOrthographic(Width, 100, 0.1f, 100f),
                };
                // As the game's sprite batches leave it.
                device.RasterizerState = RasterizerState.CullCounterClockwise;
                beams.DrawBeams(camera);
            });
        }

        [Fact]
        public void AnAddedBeamIsDrawnBetweenItsEnds()
        {
            // Every beam gets a random tint and alpha; four added together all but surely show.
            for (int i = 0; i < 4; i++)
                Add(50);
            Advance(1 / 60.0);
            Color[] pixels = Draw();

            Assert.NotEqual(Color.Black, pixels[50 * Width + 200]);
            Assert.NotEqual(Color.Black, pixels[50 * Width + 50]);
            Assert.NotEqual(Color.Black, pixels[50 * Width + 349]);
            Assert.Equal(Color.Black, pixels[40 * Width + 200]);
            Assert.Equal(Color.Black, pixels[50 * Width + 40]);
            Assert.Equal(Color.Black, pixels[50 * Width + 360]);
        }

        [Fact]
        public void ABeamBehindAnotherDrawnAfterItStillAddsItsLight()
        {
            Vector3 frontStart = new Vector3(50, 50, 1), frontEnd = new Vector3(350, 50, 1);
            Vector3 backStart = new Vector3(200, 0, -1), backEnd = new Vector3(200, 100, -1);
            beams.AddBeam(ref frontStart, ref frontEnd);
            beams.AddBeam(ref backStart, ref backEnd);
            Advance(1 / 60.0);
            Color[] pixels = Draw();

            Color front = pixels[50 * Width + 100], back = pixels[20 * Width + 200], both = pixels[50 * Width + 200];
            Assert.InRange(both.R, Math.Min(255, front.R + back.R) - 2, Math.Min(255, front.R + back.R) + 2);
            Assert.InRange(both.G, Math.Min(255, front.G + back.G) - 2, Math.Min(255, front.G + back.G) + 2);
            Assert.InRange(both.B, Math.Min(255, front.B + back.B) - 2, Math.Min(255, front.B + back.B) + 2);
        }

        [Fact]
        public void AFullRendererRefusesBeamsUntilFadedOrClearedOnesAreReleased()
        {
            ushort first = Add(20);
            ushort second = Add(80);
            for (int i = 2; i < 100; i++)
                Add(50);

            Assert.Equal(ushort.MaxValue, Add(50));
            beams.StartFade(first);
            beams.ClearBeam(second);
            Advance(0.6);
            Color[] pixels = Draw();

            Assert.Equal(Color.Black, pixels[80 * Width + 200]);
            Assert.Equal(Color.Black, pixels[20 * Width + 200]);
            Assert.NotEqual(ushort.MaxValue, Add(50));
            Assert.NotEqual(ushort.MaxValue, Add(50));
            Assert.Equal(ushort.MaxValue, Add(50));
        }
    }
}
