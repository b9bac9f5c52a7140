/*
 * Holds one player's stick state as public fields: the raw input, a target, a smoothed copy, a
 * Direction vector, and two mode flags. Other code fills these fields. TryGetDirection reports
 * whether Direction leaves the dead zone and normalizes it. TryMapAngle turns Direction's angle
 * into a value in 0..1, or, in direct mode, nudges the value by the horizontal gap between target
 * and input.
 */
using System;
using Microsoft.Xna.Framework;
using Geometry;

namespace App.Input
{
	public sealed class StickInput
	{
		public PlayerIndex Player; 
        public Microsoft.Xna.Framework.Input.Buttons PressedButtons;

        public float InputX;
        public float InputY;
        public float TargetX;
        public float TargetY;
        public float SmoothedX;
        public float SmoothedY;

        public Vector2 Direction;

        public bool IsActive;
        public bool IsDirect;

        /// <summary>
        /// A squared length of 1/64 means the stick must move more than 0.125 to count.
        /// </summary>
        static float DeadZoneSquared = 1f / 64f;
        static float EdgeMargin = 0.15f;
        static float EdgeTolerance = 0.05f;

		public void ResetSmoothing()
		{
			SmoothedX = InputX;
			SmoothedY = InputY;
		}

		/// <summary>
		/// Copies the value into input, target and smoothed alike and clears both flags, so no
		/// smoothing lag follows.
		/// </summary>
		internal void SetInput(float x, float y)
		{
			IsDirect = false;
			IsActive = false;
			TargetX = x;
			TargetY = y;
			InputX = x;
			InputY = y;
			SmoothedX = x;
			SmoothedY = y;
		}

		public bool TryGetDirection(out Vector2 direction)
		{
			direction = Direction;
			bool moved = direction.LengthSquared() > DeadZoneSquared;
			if (moved)
				direction.Normalize();
			return moved;
		}

        public bool TryMapAngle(ref float value)
        {
            if (IsDirect)
            {
                // The value moves by 0.005 per unit of horizontal gap between target and input,
                // then goes through ScalarMath.Saturate.
                value -= (TargetX - InputX) * 0.005f;
                value = ScalarMath.Saturate(value);
                return true;
            }
            Vector2 direction = Direction;
            bool inRange = direction.LengthSquared() > DeadZoneSquared;
            if (inRange)
            {
                direction.Normalize();
                // Atan2(X, Y) measures from the +Y axis. For example, (0, 1) gives angle 0, turn
                // 0.5, and mapped 0.5·1.3 − 0.15 = 0.5. (0, −1) gives turn 1 and mapped 1.15,
                // which exceeds 1.05 and is rejected.
                float angle = (float)Math.Atan2((double)direction.X, (double)direction.Y);
                float turn = (angle + (float)Math.PI) / (2f * (float)Math.PI);
                float mapped = turn * (1f + EdgeMargin * 2f) - EdgeMargin;
                if (mapped < -EdgeTolerance || mapped > 1f + EdgeTolerance)
                {
                    value = 0f;
                    inRange = false;
                }
                else
                {
                    value = ScalarMath.Saturate(mapped);
                }
            }
            else
            {
                value = 0f;
            }
            return inRange;
        }
	}
}
