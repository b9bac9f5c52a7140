using System;
using Microsoft.Xna.Framework;
namespace App.Input
{
		public static class GameClock
		{
			public const long TickDivisor = 10000L;
			public static bool IsOddPhase;
			public static long ScaledTicks;
			public static long LastTickCount;
			public static int FrameTicks;
			public static float FrameTickValue;
			public static float FrameSeconds;
			public static void Update(GameTime e)
			{
				int num = Environment.TickCount;
				FrameTicks = (int)((long)num - LastTickCount);
				FrameTickValue = (float)FrameTicks;
				FrameSeconds = FrameTickValue / 1000f;
				LastTickCount = (long)num;
				ScaledTicks = LastTickCount;
				IsOddPhase = (!(ScaledTicks / 100L % 4L == 0L));
			}
		}
}
