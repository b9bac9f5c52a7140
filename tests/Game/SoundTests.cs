using System;
using System.Linq;
using System.Reflection;
using EngineResources;
using Lander;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static Tests.GameFixture;

namespace Tests.Moonlander
{
    /// <summary>
    /// Sound, music and pad rumble in the running game (jobs G12, G14); each test starts and ends on the main menu.
    /// </summary>
    [Collection("Game")]
    public sealed class SoundTests
    {
        private readonly GameFixture game;

        public SoundTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void AMenuSoundReachesTheMixersOutputUnlessSoundEffectsAreOff()
        {
            game.MainMenu();
            // The shipped clips are silence: the menu sound gets four mix buffers of known samples here (a frame mixes up to three).
            AudioResource clip = Field<AudioResource[]>(typeof(EffectsManager), "samples")[(int)EffectsManager.FxAudio.UIFeedback1];
            short[] silence = clip.Buffer;
            byte[] output = Field<byte[]>(Field<object>(typeof(EffectsManager), "backgroundSound"), "singleBuffer");
            FeedbackPlayer menuSounds = GameSession.Instance.GetAudioManager();
            SoundEmitterPool slots = Field<SoundEmitterPool>(menuSounds, "_SoundPool");
            try
            {
                clip.Buffer = Enumerable.Repeat((short)1000, 8192).ToArray();
                game.Run(device => menuSounds.PlayFeedbackOne());
                // 16-bit little-endian PCM, at the mixer's overall volume 0.8.
                Assert.True(game.RunFramesUntil(() => Samples(output).Contains((short)800)));
                Assert.True(game.RunFramesUntil(() => !slots.IsPlaying(0) && Samples(output).All(sample => sample == 0)));
                // The other menu sound takes a voice of its own, not the finished one the first slot still names.
                game.Run(device => menuSounds.PlayFeedbackTwo());
                Assert.Equal(new[] { false, true }, new[] { slots.IsPlaying(0), slots.IsPlaying(1) });

                game.Run(device => { GameSession.Instance.GetSettings().SoundFX = false; menuSounds.PlayFeedbackOne(); });
                bool silent = true;
                Assert.True(game.RunFramesUntil(() => { silent &= Samples(output).All(sample => sample == 0); return !slots.IsPlaying(0); }));
                Assert.True(silent);
            }
            finally
            {
                game.Run(device => { GameSession.Instance.GetSettings().SoundFX = true; clip.Buffer = silence; });
            }
        }

        [Fact]
        public void EachScreenPlaysItsSongAndTheMusicOptionPausesIt()
        {
            MainMenuScreen menu = game.MainMenu();
            Assert.True(UpdateUntil(() => IsPlaying("mainmenu_song1")));
            game.Run(device => GameSession.Instance.GetSettings().Music = false);
            Assert.True(UpdateUntil(() => MediaPlayer.State == MediaState.Paused));

            // Play's song comes paused while the music is off, and plays once it is on.
            ShipController ship = StartPlay(menu);
            Assert.True(UpdateUntil(() => MediaPlayer.State == MediaState.Paused && MediaPlayer.Queue.ActiveSong.Name == "Music/gameplay_song1"));
            game.Run(device => GameSession.Instance.GetSettings().Music = true);
            Assert.True(UpdateUntil(() => IsPlaying("gameplay_song1")));
            // Landed (the flag the ship sets once it stands still on both feet), hovering: the tally runs, then the success song.
            game.Run(device =>
            {
                ship.ShipIgnoreGravity = true;
                ship.ShipLinearVelocity = Vector2.Zero;
                typeof(ShipController).GetField("_goodLandingLandingConfirmed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ship, true);
            });
            Assert.True(UpdateUntil(() => IsPlaying("success_song1")));

            QuitToMainMenu();
            Assert.True(UpdateUntil(() => IsPlaying("mainmenu_song1")));

            // A song asked for once after a repeating one does not repeat.
            game.Run(device => MusicPlayer.Play("crashed_song1", false));
            Assert.True(UpdateUntil(() => MediaPlayer.Queue.ActiveSong.Name == "Music/crashed_song1" && !MediaPlayer.IsRepeating));
            game.Run(device => MusicPlayer.Play("mainmenu_song1", true));
            Assert.True(UpdateUntil(() => IsPlaying("mainmenu_song1")));
        }

        [Fact]
        public void ACrashRumblesThePadForASecondAndPlaysTheCrashSong()
        {
            ShipController ship = StartPlay(game.MainMenu());
            game.Run(device => ship.ShipLinearVelocity = new Vector2(0f, -100f));
            Assert.True(UpdateUntil(() => ship.IsCrashed));

            FeedbackPlayer pad = GameSession.Instance.GetAudioManager();
            Assert.Equal(new[] { 1f, 1f }, new[] { pad.leftPulse.Strength, pad.rightPulse.Strength });
            Assert.Equal(1000, pad.leftPulse.Duration);
            // The session's tick winds the pulse down with the time that passes.
            Assert.True(UpdateUntil(() => pad.leftPulse.Strength == 0f && pad.rightPulse.Strength == 0f));
            Assert.True(UpdateUntil(() => IsPlaying("crashed_song1")));

            QuitToMainMenu();
        }

        private ShipController StartPlay(MainMenuScreen menu)
        {
            while (menu.SelectedEntry != 0)
                PressUndrawn(Keys.Up);
            PressUndrawn(Keys.Enter);
            Assert.True(UpdateUntil(() => game.Screens.Last() is LanderScreen));
            return Field<ShipController>(game.Screens.Last(), "Spaceship");
        }

        // Back, then the pause menu's last entry, Quit.
        private void QuitToMainMenu()
        {
            PressUndrawn(Keys.Escape);
            Assert.True(UpdateUntil(() => game.Screens.Last() is PauseMenuScreen));
            PressUndrawn(Keys.Up);
            PressUndrawn(Keys.Enter);
            Assert.True(UpdateUntil(() => game.Screens.Last() is MainMenuScreen));
        }

        // Frames updated but not drawn (music and rumble run in Update): drawing, above all play, ends now and then in a
        // native crash of the software GL driver here, which is not what these tests are about. Each frame lasts a few
        // milliseconds, as the game's drawn frames do: the music's fades count whole milliseconds of the frame's time.
        private bool UpdateUntil(Func<bool> condition)
        {
            game.Run(device => game.Game.SuppressDraw());
            return game.RunFramesUntil(() => { game.Game.SuppressDraw(); System.Threading.Thread.Sleep(2); return condition(); });
        }

        private void PressUndrawn(Keys key)
        {
            game.Run(device => game.Game.SuppressDraw());
            game.Press(key);
        }

        private static bool IsPlaying(string song)
        {
            return MediaPlayer.State == MediaState.Playing && MediaPlayer.Queue.ActiveSong.Name == "Music/" + song;
        }

        private static short[] Samples(byte[] pcm)
        {
            return Enumerable.Range(0, pcm.Length / 2).Select(i => BitConverter.ToInt16(pcm, 2 * i)).ToArray();
        }
    }
}
