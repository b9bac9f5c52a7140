using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lander
{
    internal interface IPausableScreen
    {
        bool CanTryAgain();

        void CancelPause();

        void Resume();

        void Quit();

        void TryAgain();
    }
}
