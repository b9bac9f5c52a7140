/*
 * Wraps the XNA MediaPlayer in a static player driven by Play and a per-frame Update. When a
 * different track is requested during playback, it is queued. Update then fades the volume down,
 * stops playback, waits out the delay given to Play, and requests the queued track. A request made
 * while nothing plays becomes a StartSong job on the session scheduler. StartSong loads the song
 * through a cache keyed by "Music/" plus the name. Update also pauses or resumes playback as the
 * Music setting changes and fades the volume up to MusicVolume. Every MediaPlayer call is wrapped
 * so that its exceptions are swallowed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Daldevio.LanderApp;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Geometry;

namespace Lander
{
    static class MusicPlayer
    {
        static ContentManager content;
        static Song song;
        static string songName;
        static bool repeat;
        static bool queued = false;
        static string queuedName = null;
        static bool queuedRepeat;
        /// <summary>
        /// Seconds left before a queued track may start; set by Play and counted down in Update.
        /// </summary>
        static float targetworld;
        static System.Threading.Tasks.Task task = Geometry.JobScheduler.EmptyHandle;
        static float volume = 0.3f;
        /// <summary>
        /// Volume change per elapsed millisecond. At 16 ms a frame that is 0.16, so a fade from 0
        /// to the default 0.3 takes two frames.
        /// </summary>
        static float fadeAmount = 10f / 1000f;
        #region Known File Caches
        static Dictionary<string, Song> knownSongs = new Dictionary<string, Song>();
        /// <summary>
        /// Last seen Music setting, used to detect when it is switched off or back on.
        /// </summary>
        static bool enabled = true;
        #endregion

        public static float MusicVolume
        {
            get { return volume; }
            set
            {
                volume = value;
                // While nothing is playing, the new volume is only stored; StartSong and the
                // fade-in in Update apply it later.
                if (IsPlaying)
                    try
                    {
                        MediaPlayer.Volume = value;
                    }
                    catch (Exception e)
                    {
                    }
            }
        }

        public static bool IsPlaying
        {
            // Needs both a song started by this class and a Playing state, so StopMusic makes this
            // false.
            get { return song != null && MediaPlayer.State == MediaState.Playing; }
        }

        internal static void Initialize(ContentManager content)
        {
            MusicPlayer.content = content;
            MediaPlayer.MediaStateChanged += handleMediaStateChanged;
        }

        public static void Reset()
        {
        }

        public static void Update(GameTime gameTime)
        {
            var mySettings = GameSession.Instance.GetSettings();
            if (mySettings == null) return;

            // The delay counts down even on frames where the game lacks media control.
            targetworld -= gameTime.ElapsedGameTime.Milliseconds / 1000f;

            if (!MediaPlayer.GameHasControl) return;

            var enabledNow = mySettings.Music;
            if (!enabledNow)
            {
                // Pauses when the setting has just been turned off or when playback is running;
                // enabled is updated so a later re-enable triggers Resume.
                if (enabledNow != enabled || MediaPlayer.State == MediaState.Playing)
                {
                    enabled = enabledNow;
                    if (MediaPlayer.State == MediaState.Playing)
                        try
                        {
                            MediaPlayer.Pause();
                        }
                        catch (Exception)
                        {
                        }
                }
                return;
            }
            if (!enabled)
            {
                enabled = true;
                if (MediaPlayer.State == MediaState.Paused)
                    try
                    {
                        MediaPlayer.Resume();
                    }
                    catch (Exception)
                    {
                    }
            }
            var instant = MediaPlayer.Volume;

            // With nothing queued, the volume is raised toward MusicVolume and clamped so it never
            // overshoots.
            if (!queued)
            {
                if (instant < volume)
                {
                    instant = Math.Min(volume, instant += fadeAmount * gameTime.ElapsedGameTime.Milliseconds);
                    try
                    {
                        MediaPlayer.Volume = instant;
                    }
                    catch (Exception)
                    {
                    }
                }
                return;
            }
            // With a track queued, the current one fades out toward zero first.
            if (instant > 0)
            {
                instant = ScalarMath.Saturate(instant -= fadeAmount * gameTime.ElapsedGameTime.Milliseconds);
                try
                {
                    MediaPlayer.Volume = instant;
                }
                catch (Exception)
                {
                }
            }
            // Playback is stopped only once the fade has reached exactly zero.
            if (instant == 0 && MediaPlayer.State != MediaState.Stopped)
            {
                try
                {
                    MediaPlayer.Stop();
                }
                catch (Exception)
                {
                }
            }
            if (MediaPlayer.State != MediaState.Stopped) return;

            // The queued track waits until the Play delay has run out.
            if (targetworld > 0) return;
            // Playback is stopped now, so RequestSong schedules StartSong; StartSong then clears
            // queued through StopMusic.
            RequestSong(queuedName, queuedRepeat);

        }

        static void handleMediaStateChanged(object sender, EventArgs e)
        {
        }

        internal static void Play(string trackName, bool trackRepeat)
        {
            Play(trackName, trackRepeat, 0);
        }

        public static void Play(string trackName, bool trackRepeat, float fadeOut)
        {
            if (!MediaPlayer.GameHasControl) return;

            targetworld = fadeOut;
            RequestSong(trackName, trackRepeat);
        }

        #region Actually Load Songs
        /// <summary>
        /// Preloads songs under the same "Music/" key that StartSong looks up; a repeated name
        /// replaces its entry.
        /// </summary>
        public static void LoadSongs(params string[] songs)
        {
            foreach (var song in songs)
            {
                var path = "Music/" + song;
                knownSongs[path] = content.Load<Song>(path);
            }
        }
        #endregion

        #region Private Song Handling
        static void RequestSong(string trackName, bool trackRepeat)
        {
            if (MediaPlayer.State == MediaState.Playing)
            {
                // A request for the track already playing, with the same repeat flag, is ignored.
                if (trackName.CompareTo(songName) == 0 && trackRepeat == repeat) return;
                queued = true;
                queuedName = trackName;
                queuedRepeat = trackRepeat;
                return;
            }
            var inf = new PendingTrack() { Track = trackName, Repeat = trackRepeat };
            // Starting is deferred to a scheduler job that runs StartSong with the pending track.
            GameSession.Instance.GetScheduler().Enqueue(task, StartSong, 0u, inf);
        }

        static void StartSong(uint instance, CallbackArgs data)
        {
            var inf = (PendingTrack)data;
            StopMusic();
            songName = inf.Track;
            repeat = inf.Repeat;
            var path = "Music/" + songName;
            // Songs are taken from the cache when present; otherwise they are loaded once and
            // stored.
            if (!knownSongs.TryGetValue(path, out song)) { song = content.Load<Song>(path); knownSongs[path] = song; }
            try
            {
                // A repeating track starts silent and is faded in by Update, while a one-shot
                // track starts at full volume.
                if (repeat) MediaPlayer.Volume = 0;
                else MediaPlayer.Volume = volume;
                MediaPlayer.Play(song);
                MediaPlayer.IsRepeating = repeat;
            }
            catch (Exception e)
            {
            }
        }

        public static void StopMusic()
        {
            // The queue is cleared even when no song is playing.
            queued = false;
            if (song == null) return;
            try
            {
                MediaPlayer.Stop();
            }
            catch (Exception e)
            {
            }
            song = null;
        }
        #endregion

        /// <summary>
        /// Carries the requested track name and repeat flag through the scheduler to StartSong.
        /// </summary>
        private sealed class PendingTrack : CallbackArgs, IDisposable
        {
            public string Track;
            public bool Repeat;

            public void Dispose()
            {
            }
        }
    }
}
