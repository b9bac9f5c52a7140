using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lander
{
    internal interface IScreenComponent
    {
        bool GetIsActive();

        void Initialize();

        void LoadContent2();

        void Update2();

        void UnloadContent();
    }
}
