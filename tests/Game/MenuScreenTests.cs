using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Daldevio.LanderApp;
using FarseerPhysics.DemoBaseXNA.Screens;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Lander;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static Tests.GameFixture;

namespace Tests.Moonlander
{
    // The menus and the saved data (jobs G2, G7-G11) in the real game; each test starts and ends on the main menu.
    [Collection("Game")]
    public sealed class MenuScreenTests
    {
        private static readonly string Folder = Path.Combine(TestStorage.Root, "Moonlander");
        private readonly GameFixture game;

        public MenuScreenTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void EachMainMenuEntryOpensItsScreenAndBackReturns()
        {
            MainMenuScreen menu = game.MainMenu();
            Assert.Equal(new[] { "Play!", "Buy!", "Mode: Easy", "High Scores", "Options", "Help", "About", "Exit" }, Texts(menu));
            Select(0);
            Assert.Equal(new[] { true, false, false }, game.Highlighted(menu).Take(3));
            game.Press(Keys.Down);
            Assert.Equal(new[] { false, true, false }, game.Highlighted(menu).Take(3));

            Choose("Help");
            Assert.Equal(new[] { "Objective", "How to Fly", "Landing", "HUD" }, Texts(Assert.IsType<HelpScreen>(Top)));
            Back();
            Choose("About");
            Assert.Equal(new[] { "The Game", "Credits", "Support", "License", "Feedback" }, Texts(Assert.IsType<AboutScreen>(Top)));
            Back();
            Choose("High Scores");
            Assert.IsType<HighScoreScreen>(Top);
            Back();
            Choose("Options");
            Assert.IsType<OptionsScreen>(Top);
            Back();

            Choose("Play!");
            Assert.IsType<LanderScreen>(Top);
            game.Press(Keys.Escape);
            Choose("Quit");
            Assert.True(game.RunFramesUntil(() => Top is MainMenuScreen));
        }

        [Fact]
        public void AsATrialModeStaysEasyAndBuyBuysNothingWhileAFullLicenceCyclesTheModes()
        {
            MainMenuScreen menu = game.MainMenu();
            Choose("Mode: Easy");
            Assert.IsType<MessageBoxScreen>(Top);
            game.Press(Keys.Enter);
            Assert.True(game.RunFramesUntil(() => Top is MainMenuScreen));
            Assert.Equal(GameModes.Easy, GameSession.Instance.Mode);

            // Nobody here may buy: Buy! asks to sign in, the OK button closes it and the trial stays.
            Choose("Buy!");
            Assert.IsType<MessageBoxScreen>(Top);
            Click(640, 548);
            Assert.True(game.RunFramesUntil(() => Top is MainMenuScreen));
            Assert.True(Guide.IsTrialMode);
            Assert.Contains("Buy!", Texts(menu));

            // The full licence lasts for the presses only, so the menu never sees the trial end.
            Select("Mode: Easy");
            List<string> labels = new List<string>();
            Guide.SimulateTrialMode = false;
            try
            {
                for (int i = 0; i < 4; i++)
                {
                    Hand(new KeyboardState(Keys.Enter), new MouseState());
                    labels.Add(Texts(menu)[menu.SelectedEntry] + "=" + GameSession.Instance.Mode);
                }
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            Assert.Equal(new[] { "Mode: Hard=Hard", "Mode: Expert=Expert", "Mode: Practice=Practice", "Mode: Easy=Easy" }, labels);
        }

        [Fact]
        public void OptionsToggleAndAreWrittenOnLeavingAndReadAtTheNextStart()
        {
            game.MainMenu();
            Settings settings = GameSession.Instance.GetSettings();
            Func<bool[]> values = () => new[] { settings.SoundFX, settings.Music, settings.Vibration, settings.AutoZoom };
            bool[] before = values();

            ToggleAll();
            Assert.Equal(before.Select(value => !value), values());
            Settings read = NextStartSettings(settings);
            Assert.Equal(values(), new[] { read.SoundFX, read.Music, read.Vibration, read.AutoZoom });

            ToggleAll();
            Assert.Equal(before, values());
            NextStartSettings(settings);
        }

        [Fact]
        public void ResetScoresEmptiesTheListsOnlyOnYesAsTheMessageBoxIsAnswered()
        {
            game.MainMenu();
            HighScoreScreen scores = GameSession.Instance.GetHighScoreScreen();
            Choose("Options");
            // (button, whether it answers Yes): B by Escape, a click on No, a click on Yes, A by Enter.
            var answers = new[] { Tuple.Create<Action, bool>(() => game.Press(Keys.Escape), false), Tuple.Create<Action, bool>(() => Click(840, 548), false),
                Tuple.Create<Action, bool>(() => Click(440, 548), true), Tuple.Create<Action, bool>(() => game.Press(Keys.Enter), true) };
            foreach (var answer in answers)
            {
                game.Run(device => scores.Submit(500, true));
                Choose("Reset Scores");
                Assert.IsType<MessageBoxScreen>(Top);
                answer.Item1();
                Assert.True(game.RunFramesUntil(() => Top is OptionsScreen));
                // An empty list makes any score a new high score.
                Assert.Equal(answer.Item2, scores.IsNewHighScore(1));
            }
            Back();
        }

        [Fact]
        public void HighScoreListsShowTheirRowsAndOnlyAFullLicenceSavesThem()
        {
            game.MainMenu();
            HighScoreScreen scores = GameSession.Instance.GetHighScoreScreen();
            string file = Path.Combine(Folder, "Highscores.xml");
            File.Delete(file);
            game.Run(device => scores.ResetScores());
            Choose("High Scores");
            Assert.Equal("No high scores yet!", Row(scores, 0, "NameEntry"));

            game.Run(device => scores.Submit(300, true));
            Assert.Equal("Guest 300", Row(scores, 0, "NameEntry") + " " + Row(scores, 0, "ScoreEntry"));
            Assert.False(File.Exists(file));
            Guide.SimulateTrialMode = false;
            try
            {
                game.Run(device => scores.Submit(700, true));
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            Assert.Equal("700", Row(scores, 0, "ScoreEntry"));
            Assert.True(scores.IsNewHighScore(701));
            Assert.False(scores.IsNewHighScore(700));
            // One list per mode: Hard's is empty.
            game.Press(Keys.Down);
            Assert.Equal("No high scores yet!", Row(scores, 0, "NameEntry"));
            Back();

            // The next start's high-score screen reads the saved list back.
            Assert.True(game.RunFramesUntil(() => File.Exists(file) && File.ReadAllText(file).Contains("</HighScoreData>")));
            HighScoreScreen next = game.Run(device => new HighScoreScreen());
            game.Run(device => Top.ScreenManager.AddScreen(next, null));
            Assert.True(game.RunFramesUntil(() => Row(next, 1, "ScoreEntry") == "300"));
            Assert.Equal("700", Row(next, 0, "ScoreEntry"));
            Back();
            game.Run(device => scores.ResetScores());
        }

        [Fact]
        public void AGameLeftInPlayIsSavedAndResumedAtTheNextStart()
        {
            MainMenuScreen menu = game.MainMenu();
            GameSession session = GameSession.Instance;
            session.Mode = GameModes.Hard;
            Choose("Play!");
            LanderScreen play = Assert.IsType<LanderScreen>(Top);
            game.Press(Keys.Escape);
            ShipController ship = Field<ShipController>(play, "Spaceship");
            ShipHud hud = Field<ShipHud>(play, "hud");
            game.Run(device =>
            {
                typeof(LanderScreen).GetField("Level", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(play, 4);
                hud.ShipCount = 3;
                hud.ApplyScoreQuiet(1234);
                ship.MainFuel = 55;
                ship.ReserveFuel = 44;
                ship.ShipAngularVelocity = 0.5f;
                // Leaving in play: the session saves the play screen (GameSession.Dispose, through the screen's handler).
                session.Save(play, false);
            });
            Choose("Quit");
            Assert.True(game.RunFramesUntil(() => Top is MainMenuScreen));

            // The next start (Easy and a still ship, as a fresh one has them): the session reads the saved game once
            // and the game adds the play screen, held, over the menu (AppGame.Update).
            session.Mode = GameModes.Easy;
            game.Run(device => ship.ShipAngularVelocity = 0);
            game.Run(device => typeof(GameSession).GetMethod("ResumeSavedGame", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(session, null));
            Assert.True(play.IsRestartPending);
            Assert.Equal(0, new FileInfo(Path.Combine(Folder, "game.sav")).Length);
            game.Run(device =>
            {
                menu.ScreenManager.AddScreen(play, session.optionalPlayer);
                session.IsActive = true;
            });
            game.RunFramesUntil(() => true);
            Assert.Equal(new object[] { GameModes.Hard, 4, 3, 1234, 55f, 44f, 0.5f },
                new object[] { session.Mode, play.LevelNumber, hud.ShipCount, hud.GetScore(), ship.MainFuel, ship.ReserveFuel, ship.ShipAngularVelocity });
            Assert.Equal("Mode: Hard", Texts(menu)[2]);

            game.Press(Keys.Escape);
            Choose("Quit");
            Assert.True(game.RunFramesUntil(() => Top is MainMenuScreen));
            session.Mode = GameModes.Easy;
        }

        private GameScreen Top
        {
            get { return game.Screens.LastOrDefault(); }
        }

        private static IList<string> Texts(GameScreen menu)
        {
            return Entries(menu).Select(entry => entry.Text).ToList();
        }

        private void Select(int index)
        {
            MenuScreen menu = (MenuScreen)Top;
            while (menu.SelectedEntry != index)
                game.Press(Keys.Down);
        }

        private void Select(string text)
        {
            int index = Texts(Top).IndexOf(text);
            Assert.True(index >= 0, text);
            Select(index);
        }

        private void Choose(string text)
        {
            Select(text);
            game.Press(Keys.Enter);
        }

        private void Back()
        {
            game.Press(Keys.Escape);
            Assert.True(game.RunFramesUntil(() => Top is MainMenuScreen));
        }

        // Hands these keys and mouse, after a frame of neither, to the screen that takes input, with no frame after.
        private void Hand(KeyboardState keys, MouseState mouse)
        {
            GamePadState[] pads = new GamePadState[4];
            InputHelper input = new InputHelper();
            input.Update(new KeyboardState(), new MouseState(mouse.X, mouse.Y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released), pads);
            input.Update(keys, mouse, pads);
            GameScreen top = game.Screens.Last(screen => screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active);
            game.Run(device => top.HandleInput(input));
        }

        private void Click(int x, int y)
        {
            Hand(new KeyboardState(), new MouseState(x, y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            game.RunFramesUntil(() => true);
        }

        private void ToggleAll()
        {
            Choose("Options");
            for (int i = 0; i < 4; i++)
            {
                Select(i);
                game.Press(Keys.Enter);
            }
            Back();
        }

        // Waits for settings.xml to hold the settings, then reads it as the next start does (Settings.TryLoad with no load done yet).
        private Settings NextStartSettings(Settings settings)
        {
            string file = Path.Combine(Folder, "settings.xml");
            string music = "<Music>" + settings.Music.ToString().ToLowerInvariant() + "</Music>";
            Assert.True(game.RunFramesUntil(() => File.Exists(file) && File.ReadAllText(file).Contains(music) && File.ReadAllText(file).Contains("</Settings>")));
            typeof(Settings).GetField("_SettingsData", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Settings read = null;
            Assert.True(game.RunFramesUntil(() => Settings.TryLoad(out read)));
            return read;
        }

        private static string Row(HighScoreScreen screen, int row, string text)
        {
            object entry = Field<Array>(screen, "listEntries").GetValue(row);
            global::App.Input.RevealingText shown = Field<global::App.Input.RevealingText>(entry, text);
            return shown.Visible ? shown.GetText() : null;
        }
    }
}
