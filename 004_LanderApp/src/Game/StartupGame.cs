/*
 * Defines a sealed MainGame subclass that only calls the base constructor.
 */
using Microsoft.Xna.Framework;

namespace Game
{
    public sealed class StartupGame : MainGame
    {
        public StartupGame() : base()
        {
        }
    }
}
