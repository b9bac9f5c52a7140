/*
 * Scalar helpers for stepping a value toward a target, clamping into ranges, clamped and inverse
 * linear interpolation, and a tolerance comparison.
 */
using Microsoft.Xna.Framework;

namespace Geometry
{
	public static class ScalarMath
	{
		#region Interpolation

		/// <param name="current">Current value.</param>
		/// <param name="target">Target value.</param>
		/// <param name="delta">Change applied to <code>current</code>.</param>
		/// <returns>Modified <code>current</code> value.</returns>
		public static float MoveTowards(float current, float target, float delta)
		{
			// The value steps by delta and snaps to target instead of overshooting: current 0.8,
			// target 1 and delta 0.5 give 1.3, which is snapped to 1. Equal values are returned
			// unchanged.
			if (current > target)
			{
				current -= delta;
				if (current < target)
				{
					current = target;
				}
			}
			else if (current < target)
			{
				current += delta;
				if (current > target)
				{
					current = target;
				}
			}

			return current;
		}

		/// <param name="current">Current value.</param>
		/// <param name="target">Target value.</param>
		/// <param name="delta">Change applied to <code>current</code>.</param>
		/// <param name="lowerBound">Minimum allowed value.</param>
		/// <param name="upperBound">Maximum allowed value.</param>
		/// <returns>Modified <code>current</code> value.</returns>
		public static float MoveTowards(float current, float target, float delta, float lowerBound, float upperBound)
		{
			if (current > target)
			{
				current -= delta;
				if (current < target)
				{
					current = target;
				}
			}
			else if (current < target)
			{
				current += delta;
				if (current > target)
				{
					current = target;
				}
			}

			// The range clamp is applied after the step, so it overrides target when target lies
			// outside [lowerBound, upperBound].
			return Clamp(current, lowerBound, upperBound);
		}

		public static float Saturate(float value)
		{
			if (value < 0)
			{
				return 0.0f;
			}
			else if (value > 1)
			{
				return 1.0f;
			}

			return value;
		}

		public static float Clamp11(float value)
		{
			if (value < -1.0f)
			{
				return -1.0f;
			}
			else if (value > 1.0f)
			{
				return 1.0f;
			}

			return value;
		}

		public static int MaxNonNegative(int value, int max)
		{
			// A negative value or a negative max both give 0: (5,3) gives 3, (-2,3) gives 0 and
			// (2,-1) gives 0.
			if (value < 0
				|| max < 0)
			{
				return 0;
			}
			else if (value > max)
			{
				return max;
			}

			return value;
		}

		public static float MaxNonNegative(float value, float max)
		{
			if (value < 0
				|| max < 0)
			{
				return 0;
			}
			else if (value > max)
			{
				return max;
			}

			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}
			else if (value > max)
			{
				return max;
			}
			else
			{
				return value;
			}
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			else if (value > max)
			{
				return max;
			}
			else
			{
				return value;
			}
		}

		public static float LerpClamped(float a, float b, float t)
		{
			// A t outside [0,1] returns an endpoint exactly rather than extrapolating.
			if (t <= 0)
				return a;

			if (t >= 1)
				return b;

			return MathHelper.Lerp(a, b, t);
		}

		#endregion

		#region Comparison

		public static bool IsCloserThan(float a, float b, float tolerance)
		{
			// The squared difference is compared with the squared tolerance, so the tolerance's
			// sign is ignored and the test is strict: a=1, b=1.5 and tolerance 0.5 give 0.25 <
			// 0.25, which is false.
			float vx = b - a, lx = vx * vx,
				vt = tolerance, lt = vt * vt;

			return lx < lt;
		}

		#endregion

		#region Conversion

		/// <summary>
		/// Maps a value from the range [min, max] to the range [0, 1].
		/// For example, InverseLerp(4.5, 3, 5) returns 0.75.
		/// </summary>
		public static float InverseLerp(float value, float min, float max)
		{
			// The result is not clamped, so values outside [min, max] map below 0 or above 1; min
			// equal to max divides by zero and gives infinity or NaN.
			return (value - min) / (max - min);
		}

		#endregion
	}
}
