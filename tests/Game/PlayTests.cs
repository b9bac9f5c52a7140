using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Input;
using FarseerPhysics.Common;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using FarseerPhysics.Dynamics;
using Lander;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.GameFixture;

namespace Tests.Moonlander
{
    /// <summary>
    /// Play from the main menu's Play!, as a trial unless a test simulates a full licence; each test leaves the game on the main menu.
    /// </summary>
    [Collection("Game")]
    public sealed class PlayTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly MethodInfo update = typeof(Microsoft.Xna.Framework.Game).GetMethod("Update", Private);
        private static readonly object[] frame = { new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)) };

        private readonly GameFixture game;
        private LanderScreen play;
        private ShipController ship;
        private ShipHud hud;

        public PlayTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Runs the game's update, without its drawing (slow on the software renderer), until the condition holds; false if it does not within the frames.
        /// </summary>
        private bool Step(Func<bool> condition, int frames = 600)
        {
            return game.Run(device =>
            {
                for (int i = 0; i < frames && !condition(); i++)
                {
                    update.Invoke(game.Game, frame);
                    runHandedWork();
                }
                return condition();
            });
        }

        private void Play()
        {
            game.MainMenu();
            while (((MainMenuScreen)game.Screens.Last()).SelectedEntry != 0)
                game.Press(Keys.Up);
            game.Press(Keys.Enter);
            play = GameSession.Instance.GetPlayScreen();
            Assert.Same(play, game.Screens.Last());
            ship = Field<ShipController>(play, "Spaceship");
            hud = Field<ShipHud>(play, "hud");
        }

        private float Gravity
        {
            get { return GameSession.Instance.GetGravityController().Strength; }
        }

        // Holds the ship still high above the ground at x.
        private void Hold(float x)
        {
            ship.ShipPosition = new Vector2(x, 500);
            ship.ShipLinearVelocity = Vector2.Zero;
        }

        /// <summary>
        /// The pads, nearest to the ship first; they come with the ground round the ship (none on ground that was there before the level).
        /// </summary>
        private List<Body> Pads()
        {
            Dictionary<int, TerrainDecal> ground = Field<Dictionary<int, TerrainDecal>>(play, "GroundChunks");
            List<LandingPad> pads = null;
            for (int tries = 0; tries < 5 && (pads == null || pads.Count == 0); tries++)
            {
                game.Run(device => Hold(ship.ShipPosition.X + (tries == 0 ? 0 : 1000)));
                // The ground is built on the game's job thread (the ship is held meanwhile, else it may fall to the ground); its pads are laid a frame later.
                Step(() => false, 1);
                Assert.True(Step(() => { Hold(ship.ShipPosition.X); return ground.Values.All(chunk => chunk.IsBuilt); }, 100000));
                Step(() => false, 1);
                pads = GameSession.Instance.GetObjects().GetObjects().OfType<LandingPad>().ToList();
            }
            return pads.Select(pad => Field<List<Fixture>>(pad, "fixtures")[0].Body).OrderBy(pad => Math.Abs(pad.Position.X - ship.ShipPosition.X)).ToList();
        }

        /// <summary>
        /// Puts the ship upright, feet just above the pad, falling at the speed.
        /// </summary>
        private void Drop(Body pad, float speed)
        {
            game.Run(device =>
            {
                ship.ShipPosition = pad.Position + new Vector2(0, 1.3f + 5.2f + 0.3f);
                ship.ShipRotation = 0;
                ship.ShipAngularVelocity = 0;
                ship.ShipLinearVelocity = new Vector2(0, -speed);
            });
        }

        /// <summary>
        /// Lands slowly, on the first pad where both feet find it (the ground beside a pad may rise above it), and lets the
        /// tally count; gives the air and fuel left at touchdown.
        /// </summary>
        private int Land()
        {
            List<Body> tried = new List<Body>();
            for (int moves = 0; moves < 10 && !ship.IsStillLanded; moves++)
            {
                foreach (Body pad in Pads().Except(tried))
                {
                    tried.Add(pad);
                    Drop(pad, 1);
                    if (Step(() => ship.IsStillLanded, 150))
                        break;
                }
                if (!ship.IsStillLanded)
                    game.Run(device => Hold(ship.ShipPosition.X + 700));
            }
            int left = (int)ship.ReserveFuel + (int)ship.MainFuel;
            Assert.True(Step(() => play.IsTallyFinished));
            Assert.False(ship.IsCrashed);
            return left;
        }

        // Drops the ship fast on a pad and waits until a confirm is taken.
        private void Crash()
        {
            Drop(Pads()[0], 30);
            Assert.True(Step(() => ship.IsCrashed, 60));
            Assert.True(Step(() => ship.IsCrashTimeout, 60));
            Step(() => false, 2);
        }

        // The particle last born in one of the effects' particle systems.
        private static Particle LastBorn(EffectsManager.FxParticleSystem system)
        {
            object particles = Field<Array>(typeof(EffectsManager), "fxParticleSystems").GetValue((int)system);
            Particle[] all = Field<Particle[]>(particles, "particles");
            return all[(Field<int>(particles, "NextIndex") + all.Length - 1) % all.Length];
        }

        private void Quit()
        {
            game.Press(Keys.Escape);
            while (((PauseMenuScreen)game.Screens.Last()).SelectedEntry != 2 - (hud.ShipCount > 0 ? 0 : 1))
                game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.DoesNotContain(play, game.Screens);
            Assert.True(game.RunFramesUntil(() => game.Screens.Last() is MainMenuScreen));
        }

        [Fact]
        public void TheThrustersPushAndTurnTheShipBlowingExhaustFromTheirNozzlesAndTheAttitudeAndZoomAnswer()
        {
            Play();
            Assert.Equal(new object[] { 1, -6f, 1, 0 }, new object[] { play.LevelNumber, Gravity, hud.ShipCount, hud.GetScore() });
            game.Run(device => Hold(ship.ShipPosition.X));

            game.Press(Keys.Z);
            Assert.True(ship.ShipLinearVelocity.Y > 0);
            Assert.True(ship.ShipAngularVelocity < 0);
            Assert.True(ship.MainFuel < 100);
            Particle exhaust = LastBorn(EffectsManager.FxParticleSystem.Exhaust01xHeat);
            Assert.InRange(Vector2.Distance(new Vector2(exhaust.Position.X, exhaust.Position.Y), ship.GetThrusterWorldPoint(0)), 0, 0.5f);
            Assert.InRange(exhaust.Velocity.Y - ship.ShipLinearVelocity.Y, -10.5f, -9.5f);

            float turning = ship.ShipAngularVelocity;
            game.Press(Keys.Left);
            Assert.True(ship.ShipAngularVelocity > turning);

            float zoom = Field<ZoomTween>(play, "zoomTween").Target;
            game.Press(Keys.Q);
            Assert.Equal(zoom - 0.1f, Field<ZoomTween>(play, "zoomTween").Target, 3);

            // The star field's tiles wrap around the ship: each keeps within half the 600-wide grid of it.
            foreach (object cell in Field<Array>(GameSession.Instance.GetStarField(), "m_CoordGrid"))
                Assert.InRange(Field<TexturedSpriteBatch>(cell, "m_ParticleBatch").GetWorldMatrix().Translation.X - ship.ShipPosition.X, -300f, 300f);
            Quit();
        }

        [Fact]
        public void ASlowTouchdownTalliesAirAndFuelIntoTheScoreAConfirmStartsTheNextLevelWithStrongerGravityAndATrialEndsAfterLevelTwo()
        {
            Play();
            int score = Land();
            Assert.Equal(score, hud.GetScore());
            game.Press(Keys.Enter);
            Assert.Equal(new object[] { 2, -7f, false }, new object[] { play.LevelNumber, Gravity, ship.IsStillLanded });

            score += Land();
            Assert.Equal(score, hud.GetScore());
            game.Press(Keys.Enter);
            Assert.DoesNotContain(play, game.Screens);
            Assert.IsType<MessageBoxScreen>(game.Screens.Last());
            game.Press(Keys.Enter);
            Assert.True(game.RunFramesUntil(() => game.Screens.Last() is MainMenuScreen));
            game.Run(device => GameSession.Instance.GetHighScoreScreen().ResetScores());
        }

        [Fact]
        public void AFastTouchdownExplodesAConfirmCostsAShipAndRetriesTheLevelAndWithNoShipLeftTheGameIsOver()
        {
            Play();
            Crash();
            Particle explosion = LastBorn(EffectsManager.FxParticleSystem.Explosion);
            Assert.InRange(Vector2.Distance(new Vector2(explosion.Position.X, explosion.Position.Y), ship.ShipPosition), 0, 1);
            game.Press(Keys.Enter);
            Assert.Equal(new object[] { 0, 1, false, true }, new object[] { hud.ShipCount, play.LevelNumber, ship.IsCrashed, ship.ReserveFuel > 99 });

            Crash();
            game.Press(Keys.Enter);
            Assert.DoesNotContain(play, game.Screens);
            Assert.True(game.RunFramesUntil(() => game.Screens.Last() is MainMenuScreen));
        }

        [Fact]
        public void WhenTheAirRunsOutTheShipFallsFreelyAndAConfirmCostsAShip()
        {
            Play();
            game.Run(device => { Hold(ship.ShipPosition.X); ship.ReserveFuel = 0.01f; });
            Step(() => false, 1);
            Assert.False(ship.IsFlying);
            Assert.True(Step(() => ship.IsSlowTimeout, 160));
            // Two and a half seconds of the mode's gravity (an acceleration of 6), less the drag.
            Assert.InRange(ship.ShipLinearVelocity.Y, -15f, -12f);
            Assert.False(ship.IsCrashed);
            Step(() => false, 2);
            game.Press(Keys.Enter);
            Assert.Equal(new object[] { 0, true, true }, new object[] { hud.ShipCount, ship.IsFlying, ship.ReserveFuel > 99 });
            Quit();
        }

        [Fact]
        public void BackPausesThePlayAndThePauseMenusResumeTryAgainCancelAndQuitDoWhatTheySay()
        {
            Play();
            game.Run(device => Hold(ship.ShipPosition.X));
            game.Press(Keys.Escape);
            Assert.Equal(new[] { true, false, false }, game.Highlighted(Assert.IsType<PauseMenuScreen>(game.Screens.Last())));
            Vector2 at = ship.ShipPosition;
            Step(() => false, 30);
            Assert.Equal(at, ship.ShipPosition);

            game.Press(Keys.Enter);
            Assert.Same(play, game.Screens.Last());
            Assert.False(GameSession.Instance.IsActive);

            game.Press(Keys.Escape);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.Same(play, game.Screens.Last());
            Assert.Equal(new object[] { 0, 1, true, false }, new object[] { hud.ShipCount, play.LevelNumber, ship.ReserveFuel > 99, GameSession.Instance.IsActive });

            game.Press(Keys.Escape);
            game.Press(Keys.Escape);
            Assert.Same(play, game.Screens.Last());
            Assert.False(GameSession.Instance.IsActive);
            Quit();
        }

        [Fact]
        public void WithAFullLicenceAGameHasSixShipsAndLevelTwentyEndsInTheMissionAccomplishedScreen()
        {
            game.MainMenu();
            Guide.SimulateTrialMode = false;
            try
            {
                // The main menu thanks for the purchase.
                Assert.True(game.RunFramesUntil(() => game.Screens.Last() is MessageBoxScreen));
                game.Press(Keys.Enter);
                Play();
                Assert.Equal(5, hud.ShipCount);
                game.Run(device => play.GetType().GetField("Level", Private).SetValue(play, 19));
                Land();
                game.Press(Keys.Enter);
                Assert.Equal(20, play.LevelNumber);
                Land();
                game.Press(Keys.Enter);
                Assert.DoesNotContain(play, game.Screens);
                Assert.IsType<ScoreScreen>(game.Screens.Last());
                game.Press(Keys.Escape);
                Assert.True(game.RunFramesUntil(() => game.Screens.Last() is MainMenuScreen));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                game.Run(device => GameSession.Instance.GetHighScoreScreen().ResetScores());
                // A new main menu, made as a trial (the old one dropped its Buy! entry when the licence came).
                game.Run(device =>
                {
                    ScreenManager screens = ((AppGame)game.Game).ScreenManager;
                    screens.RemoveScreen(screens.screens.OfType<MainMenuScreen>().Single());
                    screens.AddScreen(new MainMenuScreen(), PlayerIndex.One);
                });
            }
        }

        [Fact]
        public void TheGroundOfNeighbouringChunksMeets()
        {
            List<Vertices> chunk = new TerrainGenerator(new TerrainSettings(), 3).Polygons;
            Assert.Equal(chunk[0][0].Y, chunk[chunk.Count - 1][3].Y);
        }

        [Fact]
        public void TheGroundsEdgeStripJoinsEachSegmentToTheNext()
        {
            Play();
            Pads();
            foreach (TerrainDecal chunk in Field<Dictionary<int, TerrainDecal>>(play, "GroundChunks").Values)
            {
                // Six vertices a segment's quad: its top left first, its top right third.
                VertexPositionColorTexture[] strip = Field<VertexPositionColorTexture[]>(Field<TexturedSpriteBatch>(chunk, "edgeBatch"), "Vertices");
                for (int segment = 0; segment + 1 < Field<TerrainBody>(chunk, "terrainBody").GetGenerator().Polygons.Count; segment++)
                    Assert.InRange(Vector3.Distance(strip[6 * segment + 2].Position, strip[6 * segment + 6].Position), 0f, 0.001f);
            }
            Quit();
        }
    }
}
