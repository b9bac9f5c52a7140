/*
 * Holds one screen's transition values. Each Update clamps Progress to the range -1 to 1, marks
 * the state active when Progress is not zero, and eases Speed, Smoothing and a private offset
 * toward their targets. StateBuffer holds a fixed-length array of these states.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Geometry;
namespace Lander {
	public struct ScreenTransitionState {
		public bool IsActive;
		public float ElapsedMilliseconds;
		public float Speed;
		public float Target;
		public float Smoothing;
		public float Alpha;
		public float Progress;
		public float Unused;
		float offset;
		float offsetTarget;
		public int Indent;
		public Microsoft.Xna.Framework.Vector2 Position;
		internal void Update(Microsoft.Xna.Framework.GameTime gameTime) {
			// IsActive is set before clamping, so any nonzero Progress counts as active.
			IsActive = Progress != 0;
			if (Progress < -1) {
				Progress = -1;
			} else if (Progress > 1) {
				Progress = 1;
			}
			if (!IsActive) {
				Progress = 0;
				ElapsedMilliseconds = 0f;
				Alpha = 0f;
				Target = 0f;
			} else {
				ElapsedMilliseconds += (float) gameTime.ElapsedGameTime.TotalMilliseconds;
				Alpha = 1f;
				// On the first active frame, Speed and Smoothing jump to 2 and 0.1 before easing
				// starts.
				if (!wasActive) {
					Speed = 2f;
					Smoothing = 0.1f;
				}
				Target = 1f;
			}
			wasActive = IsActive;
			// Each call moves these values 30% or 20% of the remaining distance toward their
			// targets.
			Speed = ScalarMath.LerpClamped(Speed, Target, 0.3f);
			Smoothing = ScalarMath.LerpClamped(Smoothing, Alpha, 0.2f);
			offset = ScalarMath.LerpClamped(offset, offsetTarget, 0.2f);
			// The indent shrinks as Progress grows and is rounded down to a multiple of 10.
			// Progress 0.55 gives 36 pixels, stored as 30; Progress 1 gives 0 and -1 gives 160.
			float indentPixels = 80 - Progress * 80;
			Indent = 10 * ((int) indentPixels / 10);
		}
		bool wasActive;
	}//ScreenTransitionState
	public sealed class StateBuffer {
		public readonly ScreenTransitionState[] States;
		public StateBuffer(int count) {
			States = new ScreenTransitionState[count];
		}
	}//StateBuffer
}//Lander
