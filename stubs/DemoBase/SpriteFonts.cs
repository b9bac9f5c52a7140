// Stand-in for SpriteFonts and IDemoScreen of the Farseer Physics samples (FarseerPhysics.DemoBaseXNA),
// written from the game's calls.
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace FarseerPhysics.DemoBaseXNA
{
	/// <summary>The screen manager's fonts, loaded from the game's content.</summary>
	public class SpriteFonts
	{
		public SpriteFonts(ContentManager content)
		{
			MenuSpriteFont = content.Load<SpriteFont>("Fonts/MenuFont");
		}

		public SpriteFont MenuSpriteFont { get; private set; }
	}

	/// <summary>A screen that names itself in a menu.</summary>
	public interface IDemoScreen
	{
		string GetTitle();

		string GetDetails();
	}
}
