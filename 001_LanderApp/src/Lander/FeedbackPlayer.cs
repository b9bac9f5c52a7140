using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using App.Input;
using Geometry;

namespace Lander
{
    /// <summary>
    /// Plays the UI feedback sounds and drives the two vibration motors.
    /// </summary>
    internal sealed class FeedbackPlayer : IDisposable
    {
        #region Common contents
        /// <summary>
        /// The pulse of the left motor.
        /// </summary>
        public VibrationPulse leftPulse;

        /// <summary>
        /// The pulse of the right motor.
        /// </summary>
        public VibrationPulse rightPulse;

        /// <summary>
        /// Two sound slots for the feedback sounds.
        /// </summary>
        private SoundEmitterPool _SoundPool = new SoundEmitterPool(2);

        /// <summary>
        /// The emitter the feedback sounds are played from.
        /// </summary>
        private EmitterState _Emitter = new EmitterState() { Volume = 1f };

        /// <summary>
        /// A vibration pulse of one motor.
        /// </summary>
        public struct VibrationPulse
        {
            /// <summary>
            /// How many milliseconds are left
            /// </summary>
            public int Duration;

            /// <summary>
            /// The channel of the pulse
            /// </summary>
            public int Channel;

            /// <summary>
            /// The vibration intensity
            /// </summary>
            public float Strength;

            /// <summary>
            /// The rate at which the vibration should decay.
            /// </summary>
            private float _Decay;

            /// <summary>
            /// Sets the pulse to a new operation
            /// </summary>
            public void Start(int channel, float intensity, int duration, float decay)
            {
                Channel = channel;
                Strength = ScalarMath.Saturate(intensity);
                Duration = duration;
                _Decay = decay;
            }

            /// <summary>
            /// Advances the pulse.
            /// </summary>
            internal void Advance(int milliSecs)
            {
                Strength -= _Decay * milliSecs / 1000f;
                if (Strength < 0)
                {
                    Strength = 0;
                    Duration = 0;
                }
                Duration -= milliSecs;
                if (Duration <= 0)
                {
                    Duration = 0;
                    Channel = -1;
                    Strength = 0;
                }
            }
        }
        #endregion

        #region UI Sound and vibration
        /// <summary>
        /// Plays the first UI feedback sound.
        /// </summary>
        public void PlayFeedbackOne()
        {
            StartPulse();
            _SoundPool.ResetSlot(0);
            _SoundPool.Activate(0, EffectsManager.FxAudio.UIFeedback1, ref _Emitter);
        }

        /// <summary>
        /// Plays the second UI feedback sound.
        /// </summary>
        public void PlayFeedbackTwo()
        {
            StartPulse();
            _SoundPool.ResetSlot(1);
            _SoundPool.Activate(1, EffectsManager.FxAudio.UIFeedback2, ref _Emitter);
        }

        public void StartPulse()
        {
        }

        public void StartPulse(int channel)
        {
        }

        /// <summary>
        /// Starts a pulse on both motors.
        /// </summary>
        public void StartPulse(int channel, float intensity, int duration, float decay)
        {
            leftPulse.Start(channel, intensity, duration, decay);
            rightPulse.Start(channel, intensity, duration, decay);
        }

        /// <summary>
        /// Starts a pulse on both motors that does not decay.
        /// </summary>
        public void StartPulse(int channel, float intensity, int duration)
        {
            StartPulse(channel, intensity, duration, 0f);
        }
        #endregion

        #region UI Effect updates
        /// <summary>
        /// Updates the vibrations.
        /// </summary>
        /// <param name="milliSecs">The amount of milliseconds that has elapsed since the
        /// last call to UpdateVibration</param>
        public void UpdateVibration(int milliSecs)
        {
            leftPulse.Advance(milliSecs);
            rightPulse.Advance(milliSecs);

            if (!GameSession.Instance.GetSettings().Vibration)
            {
                GamePad.SetVibration(GameSession.Instance.optionalPlayer.Value, 0f, 0f);
                return;
            }
            GamePad.SetVibration(GameSession.Instance.optionalPlayer.Value, leftPulse.Strength, rightPulse.Strength);
        }

        public void Dispose()
        {
            _SoundPool.ResetAll();
        }
        #endregion
    }
}
