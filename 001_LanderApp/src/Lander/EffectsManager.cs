/*
 * Plays the lander's visual and sound effects from one static hub. Initialize must run first: it
 * builds one GPU particle renderer per FxParticleSystem member and one beam renderer per
 * FxBeamSystem member, loads the audio bank and starts a mono mixer. TriggerEffect picks a
 * per-phase trigger that emits particles and, for one phase, starts sound in the caller's slot.
 * Sounds live as SoundVoice objects in a fixed 64-entry pool that callers address through a
 * SlotId, and Update, called each frame, mixes the registered voices into 16-bit buffers queued on
 * the audio instance.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using EngineCore;
using EngineResources;
using Microsoft.Xna.Framework.Graphics;
using App.Input;
using Geometry;

namespace Lander
{
    public static class EffectsManager
    {
        /// <summary>
        /// Upper bound on the length of each faded copy built by ZipFxSample; longer samples are
        /// cut to this many values.
        /// </summary>
        const int MaxFxSamples = 3000;

        /// <summary>
        /// Capacity of the voice pool; because Play checks Count + 1 against this length, it
        /// refuses to allocate once 63 entries are in use.
        /// </summary>
        const int MaxSounds = 64;

        /// <summary>
        /// Sentinel stored in SlotId.Value when the caller holds no voice.
        /// </summary>
        const ushort NoSlot = ushort.MaxValue;

        /// <summary>
        /// Array sizes are the last enum member plus one, which holds only while each enum starts
        /// at zero, stays contiguous and keeps the named member last.
        /// </summary>
        const int FxAudioCount = (int)FxAudio.Warning + 1;
        const int FxParticleSystemCount = (int)FxParticleSystem.ExplosionSmoke + 1;
        const int fxBeamSystemCount = (int)FxBeamSystem.Beam + 1;

        /// <summary>
        /// Lowered member names are the lookup keys into the loaded audio bank, and member values
        /// index samples.
        /// </summary>
        public enum FxAudio
        {
            TestTone,
            Attitude,
            ImpactSoft1,
            ImpactPad1,
            Klaxon,
            ScoreItem,
            ScoreTick,
            Thrust1,
            Thrust2,
            Explosion,
            UIFeedback1,
            UIFeedback2,
            Warning,
        }

        /// <summary>
        /// Each member name plus "Settings" names the content asset for its renderer, and the
        /// member value indexes fxParticleSystems.
        /// </summary>
        public enum FxParticleSystem
        {
            BeamImpact,
            BeamImpactShard,
            Exhaust01xHeat,
            Exhaust01xSmoke,
            Exhaust02xHeat,
            Exhaust02xSmoke,
            Explosion,
            ExplosionSmoke,
        }

        public enum FxBeamSystem
        {
            Beam,
        }

        /// <summary>
        /// samples holds the loaded resource per FxAudio value, null where the bank has no match;
        /// zippedSamples holds the faded copies ZipFxSample builds.
        /// </summary>
        static AudioResource[] samples;
        static short[][] zippedSamples;

        static Node effectsNode;
        static GraphicsDeviceManager graphicsManager;
        static AudioMixer backgroundSound;
        /// <summary>
        /// Indexed by GamePhase cast to int; Initialize fills four entries, so TriggerEffect
        /// requires a phase value from 0 to 3.
        /// </summary>
        static EffectTrigger[] fxHandlers = new EffectTrigger[4];

        static GpuParticleRenderer[] fxParticleSystems = new GpuParticleRenderer[FxParticleSystemCount];
        static BeamRenderer[] fxBeamSystems = new BeamRenderer[fxBeamSystemCount];
        /// <summary>
        /// Pool of voices addressed by the ushort in a SlotId; entries are released both by
        /// StopAudio and by AudioMixer.
        /// </summary>
        static RotatedItemList<SoundVoice> fxSounds = new RotatedItemList<SoundVoice>(MaxSounds);

        /// <summary>
        /// The order in Initialize maps phase 0 to explosion particles, 1 to impact, 2 to exhaust
        /// and 3 to explosion with sound; only that last handler uses slot.
        /// </summary>
        public static void TriggerEffect(ref SlotId slot, GamePhase phase, ref EmitterState emitter)
        {
            EffectTrigger handler = fxHandlers[(int)phase];
            handler.Trigger(ref slot, ref emitter);
        }

        /// <summary>
        /// Compiled out unless LOGTIMES is defined, so calls and their argument evaluation vanish
        /// in other builds.
        /// </summary>
        [System.Diagnostics.Conditional("LOGTIMES")]
        static void Log(string v)
        {
            TraceLog.Log(v);
        }

        /// <summary>
        /// Must run once before any other member, since every other method dereferences the arrays,
        /// the node and the mixer created here.
        /// </summary>
        public static void Initialize(Game game, GraphicsDeviceManager graphics, ContentManager content, PhasedDispatcher messageBus)
        {
            effectsNode = new Node(messageBus);
            graphicsManager = graphics;
            fxHandlers[0] = new ExplosionEffectTrigger();
            fxHandlers[1] = new ImpactEffectTrigger();
            fxHandlers[2] = new ExhaustEffectTrigger();
            fxHandlers[3] = new ExplosionAudioTrigger();

            for (int i = 0; i < FxParticleSystemCount; i++)
            {
                // The renderer's settings asset is found by name, e.g. BeamImpact loads
                // "BeamImpactSettings".
                fxParticleSystems[i] = new GpuParticleRenderer(game, content, ((FxParticleSystem)i).ToString() + "Settings", effectsNode);
            }

            for (int i = 0; i < fxBeamSystemCount; i++)
            {
                fxBeamSystems[i] = new BeamRenderer(game, content, ((FxBeamSystem)i).ToString() + "Settings");
                fxBeamSystems[i].Initialize();
                // Beam renderers are registered in the game's component collection; particle
                // renderers are not, and are drawn only through DrawParticles.
                game.Components.Add(fxBeamSystems[i]);
            }

            // Creating the mixer starts its sound instance playing at once.
            backgroundSound = new AudioMixer();
            AudioResources resources = content.Load<AudioResources>("Audio/LanderAudio");

            // Keys are lowered so the lookup below ignores case; two resources whose names differ
            // only in case would make Add throw.
            Dictionary<string, AudioResource> loadedSamples = new Dictionary<string, AudioResource>();

            foreach (AudioResource r in resources.Resources)
                loadedSamples.Add(r.Name.ToLowerInvariant(), r);

            samples = new AudioResource[FxAudioCount];
            zippedSamples = new short[FxAudioCount][];

            // Starts at 1, so TestTone is never loaded and its entry stays null; Play then returns
            // without sound for it.
            for (int i = 1; i < FxAudioCount; i++)
            {
                var name = ((FxAudio)i).ToString().ToLowerInvariant();

                // TryGetValue sets the out element to null on a miss; only matched samples get a
                // faded copy.
                samples[i] = null;
                if (loadedSamples.TryGetValue(name, out samples[i]))
                    ZipFxSample(i);
            }
        }

        /// <summary>
        /// Copies up to the first 3000 values with a quadratic fade-in over the first half and full
        /// level after. Gain is (index × 2 / count)² capped at 1: with count 3000, index 750 gives
        /// 0.5² = 0.25 and index 1500 onward gives 1. An empty sample yields an empty copy because
        /// the loop never runs.
        /// </summary>
        static void ZipFxSample(int sampleNo)
        {
            short[] sample = samples[sampleNo].Buffer;

            int count = sample.Length;
            if (count > MaxFxSamples)
                count = MaxFxSamples;

            float step = 2f / count;
            short[] ns = new short[count];
            zippedSamples[sampleNo] = ns;
            int sampleIndex = 0;
            int zippedIndex = 0;
            while (zippedIndex < count)
            {
                float steff = zippedIndex * step;
                if (steff > 1)
                    steff = 1;

                steff = steff * steff;

                // sampleIndex and zippedIndex advance together, so the copy reads and writes the
                // same position.
                int sample2 = (int)(sample[sampleIndex]);
                short s = (short)(sample2 * steff);
                ns[sampleIndex] = s;

                ++sampleIndex;
                ++zippedIndex;
            }
        }

        public static void DrawParticles(BatchContext rc)
        {
            for (int i = 0; i < FxParticleSystemCount; i++)
            {
                fxParticleSystems[i].Draw(rc);
            }
        }

        public static void DrawBeams(App.Input.Camera camera)
        {
            for (int i = 0; i < fxBeamSystemCount; i++)
            {
                fxBeamSystems[i].DrawBeams(camera);
            }
        }

        /// <summary>
        /// Audio mixing happens from this call: it tops up the instance's queue to three pending
        /// buffers.
        /// </summary>
        internal static void Update(GameTime gameTime)
        {
            backgroundSound.Update(gameTime);
        }

        /// <summary>
        /// Resets every particle renderer; no sound state is touched.
        /// </summary>
        public static void ResetParticles()
        {
            for (int i = 0; i < FxParticleSystemCount; i++)
            {
                fxParticleSystems[i].Reset();
            }
        }

        /// <summary>
        /// Overload for callers holding the emitter by value; forwards a reference to its local
        /// copy.
        /// </summary>
        internal static void Play(ref SlotId slot, FxAudio audio, EmitterState emitter)
        {
            Play(ref slot, audio, ref emitter);
        }

        /// <summary>
        /// If the slot already plays the same effect and has not finished, only its volume is
        /// refreshed. Any other sound in the slot is stopped and the slot cleared, so a new voice
        /// gets allocated. A missing resource leaves the slot empty.
        /// </summary>
        internal static void Play(ref SlotId slot, FxAudio audio, ref EmitterState emitter)
        {
            if (slot.Value != NoSlot)
            {
                SoundVoice current = fxSounds.items[slot.Value];
                if (current.Effect == audio && !current.Finished)
                {
                    current.Update(ref emitter);
                    return;
                }

                StopAudio(ref slot);
            }

            AudioResource resource = samples[(int)audio];
            if (resource == null)
                return;

            if (slot.Value == NoSlot)
            {
                // With 64 entries this stops allocation once 63 are in use.
                if (fxSounds.Count + 1 >= fxSounds.items.Length)
                    return;

                slot.Value = fxSounds.Allocate();
                if (slot.Value == NoSlot)
                    return;
            }

            SoundVoice voice = fxSounds.Get(slot.Value);
            // First use of a pool entry creates the voice, whose constructor starts it and
            // registers it with the mixer; later uses restart the existing object.
            if (voice == null)
            {
                voice = new SoundVoice(slot.Value, audio, ref emitter);
                fxSounds.items[slot.Value] = voice;
                return;
            }

            voice.Start(audio, ref emitter);
        }

        /// <summary>
        /// Requests a fade-out; the pool entry is released here only when the voice has already
        /// finished, otherwise the mixer releases it once the fade reaches silence. The caller's
        /// slot is cleared either way, so it cannot touch the fading voice again.
        /// </summary>
        internal static void StopAudio(ref SlotId slot)
        {
            if (slot.Value != NoSlot)
            {
                SoundVoice voice = fxSounds.items[slot.Value];
                voice.RequestStop();
                if (voice.Finished)
                    fxSounds.Release(slot.Value);
                slot.Value = NoSlot;
            }
        }

        /// <summary>
        /// Same fade-out and slot clearing as StopAudio.
        /// </summary>
        internal static void RequestStop(ref SlotId slot)
        {
            StopAudio(ref slot);
        }

        /// <summary>
        /// Requires the slot to hold a voice, since it indexes the pool without comparing against
        /// NoSlot.
        /// </summary>
        internal static void SetLoopDelay(ref SlotId slot, float seconds)
        {
            SoundVoice voice = fxSounds.items[slot.Value];
            voice.SetLoopDelay(seconds);
        }

        /// <summary>
        /// A held slot whose voice has faded out after a stop or reached the end of a one-shot
        /// sample reports false.
        /// </summary>
        internal static bool IsPlaying(ref SlotId slot)
        {
            if (slot.Value == NoSlot)
                return false;

            SoundVoice voice = fxSounds.items[slot.Value];
            return !voice.Finished;
        }

        /// <summary>
        /// Requires a held slot; the change reaches the output through SoundVoice.Update, which
        /// fades volume toward zero or back to full.
        /// </summary>
        internal static void SetPaused(ref SlotId slot, bool paused)
        {
            SoundVoice voice = fxSounds.items[slot.Value];
            voice.Paused = paused;
        }

        /// <summary>
        /// Per-phase effect; slot is the caller's sound slot, used only by triggers that play
        /// audio.
        /// </summary>
        abstract class EffectTrigger
        {
            public abstract void Trigger(ref SlotId slot, ref EmitterState emitter);
        }

        /// <summary>
        /// Emits three heat and two smoke particles from the first exhaust pair per call.
        /// </summary>
        sealed class ImpactEffectTrigger : EffectTrigger
        {
            const int HeatParticles = 3;
            const int SmokeParticles = 2;

            public override void Trigger(ref SlotId slot, ref EmitterState emitter)
            {
                fxParticleSystems[(int)FxParticleSystem.Exhaust01xHeat].EmitMany(ref emitter, HeatParticles);
                fxParticleSystems[(int)FxParticleSystem.Exhaust01xSmoke].EmitMany(ref emitter, SmokeParticles);
            }
        }

        /// <summary>
        /// Emits one heat particle from the second exhaust pair per call, with no smoke.
        /// </summary>
        sealed class ExhaustEffectTrigger : EffectTrigger
        {
            const int HeatParticles = 1;

            public override void Trigger(ref SlotId slot, ref EmitterState emitter)
            {
                fxParticleSystems[(int)FxParticleSystem.Exhaust02xHeat].EmitMany(ref emitter, HeatParticles);
            }
        }

        /// <summary>
        /// Emits five explosion and three smoke particles and starts or refreshes the explosion
        /// sound; repeated calls keep one voice through Play's same-effect check.
        /// </summary>
        sealed class ExplosionAudioTrigger : EffectTrigger
        {
            const int ExplosionParticles = 5;
            const int SmokeParticles = 3;

            public override void Trigger(ref SlotId slot, ref EmitterState emitter)
            {
                fxParticleSystems[(int)FxParticleSystem.Explosion].EmitMany(ref emitter, ExplosionParticles);
                fxParticleSystems[(int)FxParticleSystem.ExplosionSmoke].EmitMany(ref emitter, SmokeParticles);
                Play(ref slot, FxAudio.Explosion, ref emitter);
            }
        }

        /// <summary>
        /// Seven explosion and three smoke particles, with no sound and the slot left untouched.
        /// </summary>
        sealed class ExplosionEffectTrigger : EffectTrigger
        {
            const int ExplosionParticles = 7;
            const int SmokeParticles = 3;

            public override void Trigger(ref SlotId slot, ref EmitterState emitter)
            {
                fxParticleSystems[(int)FxParticleSystem.Explosion].EmitMany(ref emitter, ExplosionParticles);
                fxParticleSystems[(int)FxParticleSystem.ExplosionSmoke].EmitMany(ref emitter, SmokeParticles);
            }
        }

        /// <summary>
        /// Mixes active voices into a mono 44.1 kHz stream. Each block sums 2048 samples into an
        /// int buffer, so overlapping voices can exceed the 16-bit range until Zip scales and
        /// clamps them.
        /// </summary>
        sealed class AudioMixer
        {
            public const int MixBufferLength = 2048;
            public const int OutputBufferLength = 4096;

            /// <summary>
            /// soundList holds pool handles of voices being mixed; killedSoundList collects those
            /// done during one block so removal happens after iteration.
            /// </summary>
            List<ushort> soundList = new List<ushort>();
            List<ushort> killedSoundList = new List<ushort>();
            byte[] singleBuffer = new byte[OutputBufferLength];
            int[] soundBuffer = new int[MixBufferLength];
            static float overallVolume = 0.8f;

            /// <summary>
            /// Write cursor into soundBuffer; reset to 0 per voice and advanced by every MixVoice
            /// call, so a voice's successive chunks in one block land back to back.
            /// </summary>
            int index;

            public DynamicSoundEffectInstance instance;

            public AudioMixer()
            {
                instance = new DynamicSoundEffectInstance(44100, AudioChannels.Mono);

                instance.Volume = 1;

                instance.Play();
            }

            static byte[] emptyBuffer = new byte[OutputBufferLength];

            /// <summary>
            /// Queues four silent blocks of 2048 samples, about 0.19 s at 44.1 kHz.
            /// </summary>
            void SubmitEmptyBuffers()
            {
                instance.SubmitBuffer(emptyBuffer);
                instance.SubmitBuffer(emptyBuffer);
                instance.SubmitBuffer(emptyBuffer);
                instance.SubmitBuffer(emptyBuffer);
            }

            /// <summary>
            /// Keeps three blocks pending: each pass clears the int buffer, lets each voice add its
            /// samples, drops voices that report done, then converts and submits.
            /// </summary>
            void OnBufferNeeded(object sender, EventArgs e)
            {
                while (instance.PendingBufferCount < 3)
                {
                    for (int i = 0; i < soundBuffer.Length; i++)
                        soundBuffer[i] = 0;

                    killedSoundList.Clear();

                    for (int i = 0; i < soundList.Count; i++)
                    {
                        ushort handle = soundList[i];
                        SoundVoice sound = fxSounds.Get(handle);
                        index = 0;
                        if (!sound.Mix(this))
                            killedSoundList.Add(handle);
                    }

                    for (int i = 0; i < killedSoundList.Count; i++)
                    {
                        ushort handle = killedSoundList[i];
                        soundList.Remove(handle);
                        // Only voices stopped on request give back their pool entry; an ended
                        // one-shot keeps it until StopAudio or Play on its slot releases it.
                        if (fxSounds.Get(handle).stopRequested)
                            fxSounds.Release(handle);
                    }

                    Zip(soundBuffer, singleBuffer);

                    instance.SubmitBuffer(singleBuffer);
                }
            }

            /// <summary>
            /// Applies the 0.8 master level, clamps to 16 bits and writes little-endian: 40000 ×
            /// 0.8 = 32000 fits, while 50000 × 0.8 = 40000 clamps to 32767, written as FF then 7F.
            /// </summary>
            private void Zip(int[] soundBuffer, byte[] singleBuffer)
            {
                int index = 0;
                for (int i = 0; i < soundBuffer.Length; i++)
                {
                    int sample = (int)(soundBuffer[i] * overallVolume);
                    if (sample > short.MaxValue)
                        sample = short.MaxValue;
                    else if (sample < short.MinValue)
                        sample = short.MinValue;

                    singleBuffer[index++] = (byte)(sample & 0x00ff);
                    singleBuffer[index++] = (byte)((sample & 0xff00) >> 8);
                }
            }

            /// <summary>
            /// When current and target gain are both 1 the samples are added unchanged; otherwise
            /// gain moves by 100/32767 per sample from previousVolume toward volume. Example:
            /// previous 0, target 0.5 gives target 16383; gain climbs 100, 200, … and clamps to
            /// 16383 on the 164th sample, about 3.7 ms at 44.1 kHz.
            /// </summary>
            internal void MixVoice(SoundVoice sound, int pos, short[] buffer, int offset2, int count)
            {
                // With sound effects off in settings nothing is added, but voices still advance
                // their positions in Mix.
                if (GameSession.Instance.GetSettings().SoundFX == false)
                    return;
                if (sound.volume == 1 && sound.previousVolume == sound.volume)
                {
                    int end = offset2 + count;
                    for (int i = offset2; i < end; i++)
                    {
                        soundBuffer[index++] += buffer[i];
                    }
                    return;
                }

                // left is the target gain and right the running gain, both scaled so 32767 means
                // 1.
                int left = (int)(sound.volume * short.MaxValue);
                int right = (int)(sound.previousVolume * short.MaxValue);
                short direction;
                if (left < right)
                    direction = -100;
                else if (left > right)
                    direction = 100;
                else
                    direction = 0;

                right += direction;

                int[] targetBuffer = soundBuffer;
                int i2;
                // Ends early once the running gain reaches exactly full scale; the remaining
                // samples then go through the unscaled copy below.
                for (i2 = 0; i2 < count && right != short.MaxValue; i2++)
                {
                    if (direction < 0)
                    {
                        if (right <= left)
                        {
                            right = left;
                            direction = 0;
                        }
                    }
                    else if (direction > 0)
                    {
                        if (right >= left)
                        {
                            right = left;
                            direction = 0;
                        }
                    }
                    else
                    {
                        right = left;
                    }

                    // Reaching zero ends the call without adding the rest of the chunk and records
                    // previousVolume 0, which Mix uses to finish a stopped voice.
                    if (right <= 0)
                    {
                        right = 0;
                        sound.previousVolume = 0;
                        return;
                    }
                    int di = i2 + offset2;
                    short s = buffer[di];

                    // Integer gain, sample × gain / 32767: 10000 at gain 16383 becomes 4999; both
                    // factors stay within 16 bits, so the product fits in int.
                    int v1 = s * right;
                    int v2 = short.MaxValue;
                    int v3 = v1 / v2;
                    targetBuffer[pos + index++] += v3;

                    right += direction;
                }

                // Saved as a fraction so the next chunk resumes the ramp from here.
                sound.previousVolume = right / (float)short.MaxValue;

                while (i2 < count)
                {
                    int v1 = i2 + offset2;
                    short s = buffer[v1];
                    ++i2;

                    targetBuffer[pos + index++] += s;
                }
            }

            /// <summary>
            /// A handle must not be registered twice; Start calls this, so a voice must be out of
            /// the list before it is restarted.
            /// </summary>
            internal void AddVoice(ushort handle)
            {
                Guard.Assert(soundList.IndexOf(handle) == -1);
                soundList.Add(handle);
            }

            internal void RemoveVoice(ushort handle)
            {
                soundList.Remove(handle);
            }

            internal void Update(GameTime gameTime)
            {
                OnBufferNeeded(null, null);
            }
        }

        /// <summary>
        /// One playback of an FxAudio sample tied to a pool handle. Stop and pause change only the
        /// target volume, and MixVoice's per-sample ramp carries every change to the output, so
        /// starts and stops fade in and out.
        /// </summary>
        sealed class SoundVoice : IDisposable
        {
            public FxAudio Effect;
            int position;
            internal bool stopRequested;
            internal float volume;
            internal float previousVolume;
            ushort handle;
            /// <summary>
            /// delayRemaining counts silent samples still owed before the next loop pass; loopDelay
            /// is the gap, in samples, scheduled after each pass.
            /// </summary>
            int delayRemaining;
            int loopDelay;
            bool finished;
            bool paused;
            /// <summary>
            /// Pause fade factor in 0..1, moved by FadeStep per Update call.
            /// </summary>
            float fade = 1f;

            static float FadeStep = 0.01f;

            public SoundVoice(ushort handle, FxAudio effect, ref EmitterState emitter)
            {
                this.handle = handle;
                Start(effect, ref emitter);
            }

            internal bool Finished
            {
                get { return finished; }
            }

            public bool Paused
            {
                get { return paused; }
                set
                {
                    if (paused == value)
                        return;
                    paused = value;
                }
            }

            /// <summary>
            /// Converts seconds to samples at the resource's rate, doubled for stereo: 0.5 s at
            /// 22050 Hz mono gives 11025.
            /// </summary>
            internal void SetLoopDelay(float seconds)
            {
                AudioResource resource = samples[(int)Effect];
                float delay = resource.SampleRate * seconds;
                int channels = resource.AudioChannels == AudioChannels.Stereo ? 2 : 1;
                loopDelay = (int)(delay * channels);
            }

            /// <summary>
            /// previousVolume 0 makes the first block ramp up from silence.
            /// </summary>
            internal void Start(FxAudio effect, ref EmitterState emitter)
            {
                finished = false;
                paused = false;
                stopRequested = false;
                Effect = effect;
                AudioResource resource = samples[(int)Effect];
                // Squaring gives a steeper curve: emitter volume 0.5 becomes 0.25.
                volume = emitter.Volume * emitter.Volume;
                previousVolume = 0f;
                position = 0;
                loopDelay = resource.LoopDelay;
                backgroundSound.AddVoice(handle);
            }

            /// <summary>
            /// Only unregisters from the mixer; the pool entry is not released here.
            /// </summary>
            public void Dispose()
            {
                backgroundSound.RemoveVoice(handle);
            }

            /// <summary>
            /// Runs on each Play of a live voice; at step 0.01, 100 calls take the fade from full
            /// to silent.
            /// </summary>
            internal void Update(ref EmitterState emitter)
            {
                if (paused)
                    fade = ScalarMath.Saturate(fade - FadeStep);
                else
                    fade = ScalarMath.Saturate(fade + FadeStep);

                volume = emitter.Volume * emitter.Volume * fade;
            }

            /// <summary>
            /// Produces one 2048-sample block for this voice and returns false once nothing remains
            /// to play, which tells the mixer to drop it.
            /// </summary>
            internal bool Mix(AudioMixer mixer)
            {
                if (finished)
                    return false;

                // A stop sets the target to zero and keeps mixing until the ramp leaves
                // previousVolume at zero; only then is the voice finished.
                if (stopRequested)
                {
                    if (previousVolume == 0f)
                    {
                        finished = true;
                        return false;
                    }
                    volume = 0f;
                }

                // A fully faded pause neither mixes nor advances, so playback resumes from the
                // same position.
                if (paused && volume == 0f)
                    return true;

                int length = AudioMixer.MixBufferLength;
                // A gap longer than a block consumes the whole block; a shorter one shrinks the
                // mixed samples by the gap so the block still totals 2048.
                if (delayRemaining > 0)
                {
                    if (delayRemaining > AudioMixer.MixBufferLength)
                    {
                        delayRemaining -= AudioMixer.MixBufferLength;
                        return true;
                    }
                    length -= delayRemaining;
                }

                AudioResource resource = samples[(int)Effect];
                int total = resource.Buffer.Length;
                int remaining = total - position;
                // Example with a 5000-sample looping buffer, no loop delay and position 4000: 1000
                // tail samples are mixed, then 1048 from the start, leaving position 1048. Without
                // looping, or with a loop delay, only the 1000 are mixed and position becomes 0.
                if (remaining >= length)
                {
                    MixSamples(mixer, resource.Buffer, position, length);
                    position += length;
                }
                else
                {
                    MixSamples(mixer, resource.Buffer, position, remaining);
                    if (resource.Loop && loopDelay <= 0)
                    {
                        int rest = length - remaining;
                        if (rest > 0)
                        {
                            // Whole repeats cover buffers shorter than the rest of the block.
                            for (; rest > total; rest -= total)
                                MixSamples(mixer, resource.Buffer, 0, total);

                            if (rest > 0)
                                MixSamples(mixer, resource.Buffer, 0, rest);
                        }
                        position = rest;
                    }
                    else
                    {
                        position = 0;
                    }
                }

                delayRemaining = 0;
                // Position 0 marks the end of a pass: gain restarts from silence, one-shots
                // finish, and loops schedule loopDelay samples of gap before the next pass.
                position %= total;
                if (position == 0)
                {
                    previousVolume = 0f;
                    if (!resource.Loop)
                    {
                        volume = 0f;
                        finished = true;
                        return false;
                    }
                    delayRemaining = loopDelay;
                }
                return true;
            }

            /// <summary>
            /// Passes delayRemaining as pos, so on the ramped path samples are written past the
            /// pending gap.
            /// </summary>
            void MixSamples(AudioMixer mixer, short[] buffer, int offset, int count)
            {
                mixer.MixVoice(this, delayRemaining, buffer, offset, count);
            }

            /// <summary>
            /// Only sets the flag; the fade and the finish happen in later Mix calls.
            /// </summary>
            internal void RequestStop()
            {
                stopRequested = true;
            }
        }
    }
}
