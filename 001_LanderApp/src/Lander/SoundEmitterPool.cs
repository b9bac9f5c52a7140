/*
 * Keeps a fixed array of sound-slot handles and passes stop, pause, play and query calls to
 * EffectsManager. Every slot is passed by ref, so EffectsManager can update the stored handle in
 * place. All slots start empty, marked by ushort.MaxValue.
 */
using App.Input;

namespace Lander
{
	/// <summary>
	/// Identifies a sound slot; ushort.MaxValue marks an empty slot.
	/// </summary>
	public struct SlotId
	{
		public ushort Value;

		public static SlotId CreateEmpty()
		{
			return new SlotId { Value = ushort.MaxValue };
		}
	}

	/// <summary>
	/// Holds references to all sound slots that can be played simultaneously.
	/// </summary>
	public sealed class SoundEmitterPool
	{
		#region Public Member
		/// <summary>
		/// A public array so its elements can be passed by ref. An index outside 0 to size-1 throws
		/// in every method that takes one.
		/// </summary>
		public SlotId[] Slots;
		#endregion

		#region Construction
		public SoundEmitterPool(int size)
		{
			Slots = new SlotId[size];
			for (int i = 0; i < size; i++)
			{
				Slots[i] = SlotId.CreateEmpty();
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Stops all slots.
		/// </summary>
		public void ResetAll()
		{
			for (int i = 0; i < Slots.Length; i++)
			{
				EffectsManager.RequestStop(ref Slots[i]);
			}
		}

		internal void ResetSlot(int index)
		{
			EffectsManager.RequestStop(ref Slots[index]);
		}

		/// <summary>
		/// Pauses or resumes all used slots.
		/// </summary>
		internal void SetAllPaused(bool paused)
		{
			for (int i = 0; i < Slots.Length; i++)
			{
				// Empty slots are skipped here, while ResetAll passes every slot to RequestStop.
				if (Slots[i].Value != ushort.MaxValue)
				{
					EffectsManager.SetPaused(ref Slots[i], paused);
				}
			}
		}

		internal void Activate(int index, GamePhase phase, ref EmitterState emitter)
		{
			EffectsManager.TriggerEffect(ref Slots[index], phase, ref emitter);
		}

		/// <summary>
		/// The emitter is taken by value, so Play works on this method's copy and the caller's
		/// variable stays unchanged.
		/// </summary>
		internal void Activate(int index, EffectsManager.FxAudio effect, EmitterState emitter)
		{
			EffectsManager.Play(ref Slots[index], effect, ref emitter);
		}

		internal void Activate(int index, EffectsManager.FxAudio effect, ref EmitterState emitter)
		{
			EffectsManager.Play(ref Slots[index], effect, ref emitter);
		}

		internal void Activate(int index, EffectsManager.FxAudio effect, float volume)
		{
			// A default emitter with only the volume set.
			EmitterState emitter = default(EmitterState);
			emitter.Volume = volume;
			EffectsManager.Play(ref Slots[index], effect, ref emitter);
		}

		internal void SetVolume(int index, float volume)
		{
			EffectsManager.SetLoopDelay(ref Slots[index], volume);
		}

		internal bool IsPlaying(int index)
		{
			return EffectsManager.IsPlaying(ref Slots[index]);
		}
		#endregion
	}
}
