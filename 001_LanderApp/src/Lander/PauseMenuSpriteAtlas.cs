using Daldevio.Engine.Resources;
using FarseerPhysics;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Input;

namespace Lander
{
    internal sealed class PauseMenuSpriteAtlas : SpriteMapRenderer
    {
        public enum SpriteTypes
        {
            keepgoing,

            restart,

            quit
        }

        private const int SpriteCount = 3;

        public static string[] ItemNames;

        static PauseMenuSpriteAtlas()
        {
            PauseMenuSpriteAtlas.ItemNames = new string[3];
            for (int num = 0; num < 3; num++)
            {
                PauseMenuSpriteAtlas.ItemNames[num] = ((PauseMenuSpriteAtlas.SpriteTypes)num).ToString();
            }
        }

        public PauseMenuSpriteAtlas() : base()
        {
        }

        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            this.spriteMapResource = content.Load<SpriteMapResource>("PauseMenuAtlas");
            this.spriteSheet = new SpriteSheet(base.get_MapResource(), PauseMenuSpriteAtlas.ItemNames);
        }
    }
}
