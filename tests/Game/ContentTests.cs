using System.Linq;
using App.Input;
using Daldevio.Engine.Resources;
using EngineResources;
using Lander;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Tests.Moonlander
{
    /// <summary>
    /// The shipped content, as the game's own loaders read it: what each asset's callers look up is there.
    /// </summary>
    [Collection("Game")]
    public sealed class ContentTests
    {
        private readonly GameFixture game;

        public ContentTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void EveryAssetHoldsWhatTheGameReadsFromIt()
        {
            // The game's loading thread has loaded the atlases, the effects and the music player once the title waits for Start.
            Assert.True(game.RunFramesUntil(() => game.Screens.Any(screen => screen is MainMenuScreen || (screen is TitleScreen && ((TitleScreen)screen).IsLoaded))));
            game.Run(device =>
            {
                GameSession session = GameSession.Instance;
                // The sprites are used by the index of their name (GetSpriteItem(15), SpriteTypes.Ship...).
                AssertSprites(session.GetUiAtlas(), UiSpriteAtlas.SpriteNames);
                AssertSprites(session.GetLanderAtlas(), LanderSpriteAtlas.SpriteTypeNames);
                AssertSprites(session.GetHelpAtlas(), HelpSpriteAtlas.HelpSpriteNames);

                SpriteMapResource lander = session.GetLanderAtlas().get_MapResource();
                foreach (string body in new[] { "ShipBody", "ShipFootLeft_C", "ShipFootRight_C", "LandingPad_C" })
                    Assert.All(lander.GetRigidBody(body).VertexLists, polygon => Assert.True(polygon.Count >= 3, body));
                Assert.NotEmpty(lander.GetLocator("thrust_l").Location);
                Assert.NotEmpty(lander.GetLocator("thrust_r").Location);
                SpriteFontResource font = lander.FontItems[lander.GetFontIndex("HUDSmall")];
                Assert.Equal(font.LastCharacter - font.FirstCharacter + 1, font.CharacterWidths.Length);
                Assert.True(font.FirstSpriteIndex + font.CharacterWidths.Length <= lander.SpriteItems.Length);

                // EffectsManager finds a clip for each FxAudio name after TestTone and mixes it as 16-bit mono at 44.1 kHz.
                AudioResource[] clips = GameFixture.Field<AudioResource[]>(typeof(EffectsManager), "samples");
                foreach (AudioResource clip in clips.Skip(1))
                {
                    Assert.Equal(new object[] { 44100, AudioChannels.Mono }, new object[] { clip.SampleRate, clip.AudioChannels });
                    Assert.NotEmpty(clip.Buffer);
                }

                MusicPlayer.LoadSongs("mainmenu_song1", "gameplay_song1", "success_song1", "crashed_song1");
            });
        }

        private static void AssertSprites(SpriteMapRenderer atlas, string[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                SpriteItemResource sprite = atlas.get_Drawer().GetSpriteItem(i);
                Assert.Equal(names[i], sprite.Name);
                Assert.NotEmpty(sprite.Rectangles);
                Assert.Equal(sprite.Rectangles.Length, sprite.Offsets.Length);
                Assert.True(sprite.Rectangles.All(frame => atlas.get_MapResource().SpriteMap.Bounds.Contains(frame)), names[i]);
            }
        }
    }
}
