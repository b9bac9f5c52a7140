using System.Linq;
using Lander;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests.Moonlander
{
    [Collection("Game")]
    public sealed class StartTests
    {
        private readonly GameFixture game;

        public StartTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void StartOnTheLoadedTitleOpensTheMainMenuOverTheAttractScreen()
        {
            // The title comes first and shows "Press Start" once the loading thread is done.
            Assert.True(game.RunFramesUntil(() => game.Screens.OfType<TitleScreen>().Any(title => title.IsLoaded)));

            game.Press(Keys.Enter);
            Assert.True(game.RunFramesUntil(() => game.Screens.OfType<MainMenuScreen>().Any()));

            Assert.Equal(new[] { typeof(MenuBackgroundScreen), typeof(MainMenuScreen) }, game.Screens.Select(screen => screen.GetType()));
            Assert.Equal(PlayerIndex.One, GameSession.Instance.optionalPlayer);
        }
    }
}
