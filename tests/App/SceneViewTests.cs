using System.Collections.Generic;
using App.Input;
using Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests.App
{
    [Collection("Game")]
    public sealed class SceneViewTests
    {
        private readonly GameFixture game;

        public SceneViewTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// What the view's shapes draw: the places they are drawn at.
        /// </summary>
        private sealed class Drawn : IMatrixTarget
        {
            public readonly List<Vector3> Places = new List<Vector3>();

            public void ApplyTransform(Renderer renderer, ref Matrix transform)
            {
                Places.Add(transform.Translation);
            }
        }

        private static Actor Activate(ActorScene scene, Drawn drawn, Vector3 place)
        {
            Matrix world = Matrix.Identity;
            Actor actor = new Actor(Matrix.CreateTranslation(place), new FixedCollider(drawn, ref world, true));
            scene.ActivateActor(actor);
            return actor;
        }

        [Fact]
        public void TheViewDrawsTheActorsTheCameraSeesAndCullsTheRest()
        {
            using (EffectHost host = new EffectHost())
            {
                ActorScene scene = host.GetState();
                Drawn drawn = new Drawn();
                Activate(scene, drawn, new Vector3(0, 0, 0));
                Activate(scene, drawn, new Vector3(3000, 0, 0));
                for (int i = 0; i < 10; i++)
                    scene.SignalWaitHandles();
                game.Run(device => host.GetRenderer().ReleaseResources(new BatchContext(device, host.GetEmitter().GetLens())));

                Assert.Equal(new[] { Vector3.Zero }, drawn.Places);
                Assert.Equal(1, host.GetRenderer().GetEngine().Count());
            }
        }

        [Fact]
        public void AnActorThatMovesOutOfViewIsDroppedOnTheNextFrame()
        {
            using (EffectHost host = new EffectHost())
            {
                ActorScene scene = host.GetState();
                Actor actor = Activate(scene, new Drawn(), Vector3.Zero);
                for (int i = 0; i < 10; i++)
                    scene.SignalWaitHandles();
                BatchContext context = game.Run(device => new BatchContext(device, host.GetEmitter().GetLens()));
                game.Run(device => host.GetRenderer().ReleaseResources(context));
                Matrix away = Matrix.CreateTranslation(0, 500, 0);
                actor.SetLocalTransform(ref away);
                scene.SignalWaitHandles();
                game.Run(device => host.GetRenderer().ReleaseResources(context));

                Assert.Equal(0, host.GetRenderer().GetEngine().Count());
            }
        }

        [Fact]
        public void AStartedViewRunsUntilItIsShutDown()
        {
            using (EffectHost host = new EffectHost())
            {
                SceneViewControl view = host.GetRenderer();
                Assert.True(view.IsRunning());
                view.Shutdown();
                Assert.False(view.IsRunning());
            }
        }

        [Fact]
        public void AViewStartedBeforeItHasASceneTakesCameraUpdates()
        {
            OrbitCamera camera = new OrbitCamera(new ActorScene(), new FloatRange(1, 1000));
            SceneViewControl view = new SceneViewControl(camera, new ViewportKey { Width = 1280, Height = 720 });
            view.Start();

            camera.UpdateViewport(new FrameSize(camera.GetLens()));
            Assert.True(view.IsRunning());
        }
    }
}
