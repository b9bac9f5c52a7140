using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Daldevio.Engine.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

// The engine keeps its scene index in statics (SpatialIndex<Actor>) that every new ActorScene makes afresh: tests that make scenes must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The tests that need the one MonoGame Game of the test process (platform.md §2: a second Game crashes or draws wrong).
    /// </summary>
    [CollectionDefinition("Game")]
    public sealed class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Makes the Game on a thread of its own, runs one frame to initialise it, then runs the tests' work on that thread.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;

        public Microsoft.Xna.Framework.Game Game { get; private set; }

        /// <summary>
        /// The game's content folder ("Content" beside the library), read the way the game reads it.
        /// </summary>
        public ContentManager Content { get; private set; }

        public GameFixture()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
            Run(device =>
            {
                Game = CreateGame();
                Game.RunOneFrame();
                Content = new XmlContentManager(Game.Services, "Content");
            });
        }

        private static Microsoft.Xna.Framework.Game CreateGame()
        {
            Microsoft.Xna.Framework.Game game = new Microsoft.Xna.Framework.Game(); new GraphicsDeviceManager(game); return game;
        }

        /// <summary>
        /// Runs the work on the game's thread with its GraphicsDevice and waits for it; its exception is rethrown here.
        /// </summary>
        public T Run<T>(Func<GraphicsDevice, T> function)
        {
            T result = default(T);
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { result = function(Game == null ? null : Game.GraphicsDevice); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Run(Action<GraphicsDevice> action)
        {
            Run<object>(device => { action(device); return null; });
        }

        /// <summary>
        /// Draws into a black width x height target and gives back its pixels, row by row.
        /// </summary>
        public Color[] Draw(int width, int height, Action<GraphicsDevice> draw)
        {
            return Run(device =>
            {
                using (RenderTarget2D target = new RenderTarget2D(device, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24))
                {
                    device.SetRenderTarget(target);
                    device.Clear(Color.Black);
                    draw(device);
                    device.SetRenderTarget(null);
                    Color[] pixels = new Color[width * height];
                    target.GetData(pixels);
                    return pixels;
                }
            });
        }

        public void Dispose()
        {
            Run(device => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }
}
