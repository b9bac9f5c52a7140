/*
 * Shows a help menu whose four entries each swap in one help picture from the help atlas. All the
 * pictures sit at the same point, and ShowSprite keeps only the last chosen one visible by
 * tracking it in last_sprite. The Objective picture is shown when the screen opens. A separate
 * MenuB sprite lower on the screen is shown once and never swapped.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.DemoBaseXNA;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.DemoBaseXNA.Screens;
using Microsoft.Xna.Framework.Input;
using Daldevio.LanderApp;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.GamerServices;
using App.Input;

namespace Lander
{
    sealed class HelpScreen : GameMenuScreen
    {
        /// <summary>
        /// Every help picture is placed at this same point, so they overlap and only the one passed
        /// to ShowSprite is visible.
        /// </summary>
        const int PictureX = 856;
        const int PictureY = 360;
        Sprite objective_sprite;
        Sprite how_to_fly_sprite;
        Sprite landing_sprite;
        Sprite fuelair_sprite;
        /// <summary>
        /// The help picture currently visible; null until the first ShowSprite call.
        /// </summary>
        Sprite last_sprite;
        Sprite menub_sprite;

        public HelpScreen()
            : base("Help")
        {
            // Create our menu entries.
            MenuEntry objective = new MenuEntry("Objective");
            objective.EnableSelection = true;
            objective.Selected += objectiveMenuEntrySelected;
            MenuEntry how_to_fly = new MenuEntry("How to Fly");
            how_to_fly.EnableSelection = true;
            how_to_fly.Selected += how_to_flyMenuEntrySelected;
            MenuEntry hud = new MenuEntry("HUD");
            hud.EnableSelection = true;
            hud.Selected += hudMenuEntrySelected;
            MenuEntry landing = new MenuEntry("Landing");
            landing.EnableSelection = true;
            landing.Selected += landingMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(objective);
            // The menu lists Landing before HUD, even though the HUD entry was created first.
            MenuEntries.Add(how_to_fly);
            MenuEntries.Add(landing);
            MenuEntries.Add(hud);

            Layer = new TransformMenu(GameSession.Instance.GetRenderContext(), 1, (SpriteMapRenderer)GameSession.Instance.GetHelpAtlas());

            landing_sprite = CreateSprite(HelpSpriteAtlas.SpriteTypes.Landing, PictureX, PictureY);
            how_to_fly_sprite = CreateSprite(HelpSpriteAtlas.SpriteTypes.HowToFly, PictureX, PictureY);
            objective_sprite = CreateSprite(HelpSpriteAtlas.SpriteTypes.Objective, PictureX, PictureY);
            fuelair_sprite = CreateSprite(HelpSpriteAtlas.SpriteTypes.FuelAir, PictureX, PictureY);
            // Showing Objective here also records it in last_sprite, so the first menu pick hides
            // it.
            ShowSprite(objective_sprite);

            // MenuB is made visible directly rather than through ShowSprite, so it never becomes
            // last_sprite and stays on screen while pictures change.
            menub_sprite = CreateSprite(HelpSpriteAtlas.SpriteTypes.MenuB, 640, 648);
            ((Element)menub_sprite).IsVisible = true;
        }

        protected Sprite CreateSprite(HelpSpriteAtlas.SpriteTypes spritename, int x, int y)
        {
            // The atlas enum value is cast to int and used as the sprite index in the base method.
            return base.CreateSprite((int)spritename, x, y);
        }

        protected void ShowSprite(Sprite sprite)
        {
            // Skips hiding on the first call, when no picture has been shown yet.
            if(last_sprite != null)
            {
                ((Element)last_sprite).IsVisible = false;
            }
            last_sprite = sprite;
            ((Element)sprite).IsVisible = true;
        }

        void objectiveMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ShowSprite(objective_sprite);
        }

        void how_to_flyMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ShowSprite(how_to_fly_sprite);
        }

        void hudMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // The HUD entry shows the FuelAir picture.
            ShowSprite(fuelair_sprite);
        }


        void landingMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ShowSprite(landing_sprite);
        }

    }
}
