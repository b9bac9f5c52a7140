// Stand-in for FrameRateCounter of the Farseer Physics samples (FarseerPhysics.DemoBaseXNA.Components),
// written from the game's calls: the game only sets the colour of its text and never adds the counter.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.DemoBaseXNA.Components
{
	public static class FrameRateCounter
	{
		public static Color TextColor = Color.White;
	}
}
