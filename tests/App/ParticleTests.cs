using App.Input;
using Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.App
{
    [Collection("Game")]
    public sealed class ParticleTests
    {
        private const int Width = 400;
        private readonly GameFixture game;
        private readonly PhasedDispatcher dispatcher = new PhasedDispatcher();
        private GpuParticleRenderer particles;

        public ParticleTests(GameFixture game)
        {
            this.game = game;
            // The explosion settings: 200 particles of the fire texture, 8 wide growing to 24, standing still for a second.
            game.Run(device => particles = new GpuParticleRenderer(game.Game, game.Content, "ExplosionSettings", new Node(dispatcher)));
            dispatcher.ApplyPending();
        }

        private void Tick(int count)
        {
            for (int i = 0; i < count; i++)
                dispatcher.FlushPhase(PhasedDispatcher.Phase.Update);
        }

        private void Emit(float x, int count)
        {
            EmitterState at = new EmitterState { Position = new Vector3(x, 50, 0), Velocity = Vector3.Zero };
            particles.EmitMany(ref at, count);
        }

        /// <summary>
        /// Draws the particles from a camera that maps world x, y to pixels.
        /// </summary>
        private Color[] Draw()
        {
            return game.Draw(Width, 100, device =>
            {
                Camera camera = new Camera { Projection = Matrix.CreateOrthographicOffCenter(0, Width, 100, 0, -10, 10) };
                particles.Draw(new BatchContext(device, camera));
            });
        }

        [Fact]
        public void EmittedParticlesAreDrawnWhereTheyAreBornAndLeaveWhenTheirTimeIsUp()
        {
            Emit(100, 5);
            Tick(1);
            Color[] born = Draw();
            Tick(61);
            Draw();
            Color[] after = Draw();

            // Five fire particles add up to white.
            Assert.Equal(Color.White, born[50 * Width + 100]);
            Assert.Equal(Color.White, born[53 * Width + 96]);
            Assert.Equal(Color.Black, born[50 * Width + 105]);
            Assert.Equal(Color.Black, after[50 * Width + 100]);
        }

        [Fact]
        public void ParticlesStayDrawnWhileNoTickComes()
        {
            Emit(100, 1);
            Tick(1);
            Color first = Draw()[50 * Width + 100];
            Draw();

            Assert.Equal(first, Draw()[50 * Width + 100]);
            Assert.NotEqual(Color.Black, first);
        }

        [Fact]
        public void AWrappedRingDrawsBothItsPartsAndDropsWhatDoesNotFit()
        {
            // Move the ring's start to 150, then fill it round the end: 50 particles at x 50, the rest at x 350.
            Emit(200, 150);
            Tick(61);
            Draw();
            Emit(50, 50);
            Emit(350, 200);
            Tick(1);
            Color[] pixels = Draw();

            Assert.NotEqual(Color.Black, pixels[50 * Width + 50]);
            Assert.NotEqual(Color.Black, pixels[50 * Width + 350]);
            Assert.Equal(Color.Black, pixels[50 * Width + 200]);
        }

        /// <summary>
        /// A parent of emitter nodes: a 10 x 10 grid over a 100 x 100 area placed at (5, 7); it keeps where its nodes say they are.
        /// </summary>
        private sealed class Slot : ISaveSlot
        {
            public Vector2 Loaded;

            public ViewportKey Data
            {
                get { return new ViewportKey { Width = 10, Height = 10 }; }
            }

            public MarkerRegistry CurrentHandle
            {
                get { return new MarkerRegistry { Width = 100, Height = 100, OffsetX = 5, OffsetY = 7 }; }
            }

            public void Load(ParticleEmitterNode node)
            {
                Loaded = new Vector2(node.GetWorldTransform().OffsetX, node.GetWorldTransform().OffsetY);
            }
        }

        [Fact]
        public void AnEmitterNodeHandsItsParentItsTargetsPlaceOnTheParentsGridAndFollowsIt()
        {
            ActorScene scene = new ActorScene();
            Actor target = new Actor(Matrix.CreateTranslation(23, 47, 0));
            scene.ActivateActor(target);
            scene.SignalWaitHandles();
            Slot slot = new Slot();
            ParticleEmitterNode node = new ParticleEmitterNode { Target = target };

            node.Parent = slot;
            Assert.Equal(new Vector2(25, 57), slot.Loaded);
            Matrix moved = Matrix.CreateTranslation(61, 12, 0);
            target.SetLocalTransform(ref moved);
            scene.SignalWaitHandles();
            Assert.Equal(new Vector2(65, 17), slot.Loaded);
        }
    }
}
