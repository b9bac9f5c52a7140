using App.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.App
{
    [Collection("Game")]
    public sealed class TubeTests
    {
        private const int Width = 400;
        private readonly GameFixture game;
        private readonly Camera camera = new Camera
        {
            View = Matrix.CreateLookAt(new Vector3(200, 50, 100), new Vector3(200, 50, 0), Vector3.Up),
            Projection = Matrix.CreateOrthographic(Width, 100, 1f, 1000f),
        };
        private TubeRenderer tubes;

        public TubeTests(GameFixture game)
        {
            this.game = game;
            game.Run(device =>
            {
                Texture2D white = new Texture2D(device, 1, 1);
                white.SetData(new[] { Color.White });
                // Tubes of up to 10 rings, their radius 5 times their width.
                tubes = new TubeRenderer(camera, device, white, 10, 5f);
            });
        }

        /// <summary>
        /// A tube along x at height y (y up on the target): its rings go round x 150, 250 and 350, 5 pixels in radius.
        /// </summary>
        private ushort Create(float y)
        {
            Vector3[] points = { new Vector3(50, y, 0), new Vector3(150, y, 0), new Vector3(250, y, 0), new Vector3(350, y, 0) };
            return tubes.CreateTube(points, 1f, 0);
        }

        private Color[] Draw()
        {
            return game.Draw(Width, 100, device =>
            {
                Matrix world = Matrix.Identity;
                tubes.Draw(ref world);
            });
        }

        [Fact]
        public void ACreatedTubeIsDrawnFromItsFirstRingToItsLast()
        {
            Create(50);
            Color[] pixels = Draw();

            Assert.NotEqual(Color.Black, pixels[50 * Width + 160]);
            Assert.NotEqual(Color.Black, pixels[52 * Width + 340]);
            Assert.Equal(Color.Black, pixels[50 * Width + 140]);
            Assert.Equal(Color.Black, pixels[50 * Width + 360]);
            Assert.Equal(Color.Black, pixels[57 * Width + 250]);
        }

        [Fact]
        public void ATubeThatTakesEveryRingIsDrawnWhole()
        {
            // The renderer holds 31999 rings; a tube has a ring for each point after its first.
            Vector3[] points = new Vector3[32000];
            for (int i = 0; i < points.Length; i++)
                points[i] = new Vector3(50 + 300f * i / (points.Length - 1), 50, 0);
            tubes.CreateTube(points, 1f, 0);
            Color[] pixels = Draw();

            Assert.NotEqual(Color.Black, pixels[50 * Width + 60]);
            Assert.NotEqual(Color.Black, pixels[50 * Width + 340]);
        }

        [Fact]
        public void RemovingATubeLeavesTheOthersWhole()
        {
            ushort removed = Create(80);
            Create(20);
            tubes.RemoveTube(removed);
            Color[] pixels = Draw();

            Assert.NotEqual(Color.Black, pixels[80 * Width + 200]);
            Assert.NotEqual(Color.Black, pixels[80 * Width + 300]);
            Assert.Equal(Color.Black, pixels[20 * Width + 200]);
            Assert.Equal(Color.Black, pixels[20 * Width + 300]);
        }
    }
}
