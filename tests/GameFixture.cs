using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Daldevio.Engine.Resources;
using FarseerPhysics.DemoBaseXNA.Screens;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

// The engine keeps its scene index in statics (SpatialIndex<Actor>) that every new ActorScene makes afresh: tests that make scenes must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The tests that need the one MonoGame Game of the test process (a second Game in one process crashes or draws wrong).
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
            // The tests' own drawing waits for the game's loading thread: MonoGame's effect cache is not for two threads at once.
            if (!RunFramesUntil(() => ((Lander.AppGame)Game).ScreenManager.screens.OfType<Lander.TitleScreen>().Any(title => title.IsLoaded)))
                throw new TimeoutException("The game did not load.");
        }

        // The real game (MainGame of 004_LanderApp), saving into the tests' storage root; without multisampling, with which
        // the software renderer here (llvmpipe) now and then crashes drawing the particles of play.
        private static Microsoft.Xna.Framework.Game CreateGame()
        {
            TestStorage.Use(); Lander.AppGame game = new Lander.AppGame();
            ((GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).PreferMultiSampling = false;
            return game;
        }

        // MonoGame's own loop runs, after each tick, the graphics work other threads handed to the game's thread (internal Threading.Run).
        internal static readonly Action runHandedWork = (Action)Delegate.CreateDelegate(typeof(Action),
            typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static));

        /// <summary>
        /// Runs frames as the game's own loop does (the game's loading thread waits for the work it hands over) until the
        /// condition, checked on the game's thread, holds; false if a minute passes first.
        /// </summary>
        public bool RunFramesUntil(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!Run(device => { Game.RunOneFrame(); runHandedWork(); return condition(); }))
                if (clock.Elapsed.TotalMinutes > 1)
                    return false;
            return true;
        }

        /// <summary>
        /// The game's screen stack, bottom first.
        /// </summary>
        public GameScreen[] Screens
        {
            get { return Run(device => ((Lander.AppGame)Game).ScreenManager.screens.ToArray()); }
        }

        /// <summary>
        /// The main menu, reached from the loaded title if the game is still there.
        /// </summary>
        internal Lander.MainMenuScreen MainMenu()
        {
            Assert.True(RunFramesUntil(() => Screens.OfType<Lander.TitleScreen>().Any(title => title.IsLoaded) || Screens.Last() is Lander.MainMenuScreen));
            if (!(Screens.Last() is Lander.MainMenuScreen))
                Press(Keys.Enter);
            Assert.True(RunFramesUntil(() => Screens.Last() is Lander.MainMenuScreen));
            return (Lander.MainMenuScreen)Screens.Last();
        }

        /// <summary>
        /// A field, public or not, of the object (of the type, when a type is given: a static field).
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            Type type = owner as Type ?? owner.GetType();
            return (T)type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner is Type ? null : owner);
        }

        /// <summary>
        /// Hands a new press of the key (player one's pad where no pad is connected: README, "Keys") to the screen that
        /// takes input, the top one that is on, as the screen manager does; a frame follows.
        /// </summary>
        public void Press(Keys key)
        {
            GamePadState[] pads = new GamePadState[4];
            InputHelper input = new InputHelper();
            input.Update(new KeyboardState(), new MouseState(), pads);
            input.Update(new KeyboardState(key), new MouseState(), pads);
            GameScreen top = Screens.Last(screen => screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active);
            Run(device => top.HandleInput(input));
            RunFramesUntil(() => true);
        }

        /// <summary>
        /// Runs the work on the game's thread (at once when called there) with its GraphicsDevice and waits for it; its exception is rethrown here.
        /// </summary>
        public T Run<T>(Func<GraphicsDevice, T> function)
        {
            if (Thread.CurrentThread == thread)
                return function(Game.GraphicsDevice);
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

        /// <summary>
        /// The menu's entries (its protected MenuEntries).
        /// </summary>
        public static IList<MenuEntry> Entries(GameScreen menu)
        {
            return (IList<MenuEntry>)typeof(MenuScreen).GetProperty("MenuEntries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
        }

        /// <summary>
        /// Draws the menu as the game does and tells, entry by entry, whether its text is drawn in the selected look (yellow).
        /// </summary>
        public bool[] Highlighted(MenuScreen menu)
        {
            const int width = 1280;
            var entries = Entries(menu);
            Color[] pixels = Draw(width, 720, device => menu.Draw(new GameTime()));
            int height = menu.ScreenManager.SpriteFonts.MenuSpriteFont.LineSpacing;
            return entries.Select(entry => Enumerable.Range((int)entry.Position.Y * width, height * width)
                .Any(i => pixels[i].R > 200 && pixels[i].G > 200 && pixels[i].B < 100)).ToArray();
        }

        public void Dispose()
        {
            // The songs repeat: one ending as the audio shuts down would restart on MonoGame's stopped streamer thread.
            Run(device => { MediaPlayer.IsRepeating = false; MediaPlayer.Stop(); Game.Dispose(); });
            work.CompleteAdding();
            thread.Join();
        }
    }
}
