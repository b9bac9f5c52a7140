/*
 * Loads the UI atlas resource and builds a sprite sheet from it, using names taken from the
 * SpriteTypes enum.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Daldevio.Engine.Resources;
using App.Input;

namespace Lander
{
    public sealed class UiSpriteAtlas : SpriteMapRenderer
    {
        /// <summary>
        /// Must equal the number of SpriteTypes members, which is 11.
        /// </summary>
        private const int TypeCount = 11;

        public static string[] SpriteNames;

        static UiSpriteAtlas()
        {
            SpriteNames = new string[TypeCount];
            // Names follow enum order, so SpriteNames[i] is the name of SpriteTypes value i. For
            // example, index 7 gives MenuB.
            for (int i = 0; i < TypeCount; i++)
                SpriteNames[i] = ((SpriteTypes)i).ToString();
        }

        public UiSpriteAtlas()
        {
        }

        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            spriteMapResource = content.Load<SpriteMapResource>("Images/UIAtlas");
            spriteSheet = new SpriteSheet(base.get_MapResource(), SpriteNames);
        }

        public enum SpriteTypes
        {
            BBGAbout,
            BBGLogo,
            Credits,
            Feedback,
            License,
            Logo,
            Loading,
            MenuB,
            MissionAccomplished,
            Resuming,
            Support,
        }
    }
}
