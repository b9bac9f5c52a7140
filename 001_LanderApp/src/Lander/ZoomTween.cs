/*
 * Eases a normalized zoom value, current, toward target on each frame and maps it linearly onto
 * start..end as Position. Advance is meant to run once per frame. While the zoom is moving it
 * eases Velocity and Decay toward 1, and once settled it eases them toward 0. It clears IsActive
 * at the end, so each frame must set it again. Setting Current, Target or Scale restarts the
 * sinceChange timer behind IsExpired.
 */
using System;
using Microsoft.Xna.Framework;
using Geometry;

namespace Lander
{
	/// <summary>
	/// Eases a zoom level towards its target between a lower and an upper limit.
	/// </summary>
	internal struct ZoomTween
	{
		bool wasActive;
		public bool IsActive;
		public float ElapsedMs;
		public float Smoothing;
		public float Velocity;
		public float TargetBlend;
		public float Decay;
		public float Weight;

		public float current;

		public float Position;
		float target;
		public float scale;
		float range;
		float start;
		float end;
		int sinceChange;

		/// <summary>
		/// IsExpired turns true once more than this many milliseconds pass through Advance without
		/// a set of Current, Target or Scale, or a successful TryStart.
		/// </summary>
		static int expiryMs = 1000;

		public float Current
		{
			get { return current; }
			set
			{
				current = value;
				sinceChange = 0;
			}
		}

		public float Target
		{
			get { return target; }
			set
			{
				target = value;
				sinceChange = 0;
			}
		}

		public float Scale
		{
			get { return scale; }
			set
			{
				scale = value;
				sinceChange = 0;
				if (GameSession.Instance.GetSettings().AutoZoom)
				{
					target = value;
				}
			}
		}

		public bool IsExpired
		{
			get { return sinceChange > expiryMs; }
		}

		internal void Advance(GameTime gameTime)
		{
			sinceChange += gameTime.ElapsedGameTime.Milliseconds;

			// Within 0.05 of the target, the smoothing factor goes back to 0.2.
			var settled = Math.Abs(current - target) < .05f;
			if (settled)
			{
				Smoothing = 0.2f;
			}

			IsActive |= !settled;
			current = ScalarMath.LerpClamped(current, target, Smoothing);

			// current is clamped to 0..1 before the mapping. For example, start 1, end 3 and
			// current 0.5 give Position 2.
			if (current < 0)
			{
				current = 0;
			}
			else if (current > 1)
			{
				current = 1;
			}

			Position = start + range * current;
			if (!IsActive)
			{
				ElapsedMs = 0f;
				Weight = 0f;
				TargetBlend = 0;
			}
			else
			{
				ElapsedMs += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
				Weight = 1f;
				// On the first active frame after an idle one, Velocity and Decay jump to fixed
				// values before easing toward 1.
				if (!wasActive)
				{
					Velocity = 2f;
					Decay = 0.1f;
				}
				TargetBlend = 1f;
			}
			wasActive = IsActive;

			Velocity = ScalarMath.LerpClamped(Velocity, TargetBlend, 0.3f);
			Decay = ScalarMath.LerpClamped(Decay, Weight, 0.2f);
			IsActive = false;
		}

		internal void SetRange(float start, float end)
		{
			this.start = start;
			this.end = end;
			range = end - start;
		}

		internal bool TryStart(float s)
		{
			// Accepts s only inside start..end inclusive. Current and target then both become the
			// eased value, so the next Advance starts out settled.
			if ((s >= start) && (s <= end))
			{
				this.Smoothing = 0.2f;
				this.sinceChange = 0;
				this.Position = s;
				this.IsActive = true;
				this.current = Easing.SineStep(this.Position, this.start, this.end);
				this.target = this.current;
				return true;
			}
			this.IsActive = false;
			return false;
		}

		public void ResetDefaults()
		{
			Smoothing = 0.005f;
			Current = 0f;
			Target = 0.4f;
		}
	}
}
