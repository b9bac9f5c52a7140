/*
 * Shows the end-of-game result: a banner, a logo, a "Final Score" overlay and a menu hint, all
 * centered at x 640 and stacked down the screen. A fresh press of B or Back closes it.
 */
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using App.Input;

namespace Lander
{
    internal sealed class ScoreScreen : GameMenuScreen
    {
        public ScoreScreen(int score) : base("")
        {
            Sprite banner = CreateSprite(UiSpriteAtlas.SpriteTypes.MissionAccomplished, 640, 360);
            ((Element)banner).IsVisible = true;
            Sprite logo = CreateSprite(UiSpriteAtlas.SpriteTypes.Logo, 640, 172);
            ((Element)logo).IsVisible = true;
            RevealingText scoreLabel = this.Layer.AddOverlay(0, 1, Color.White, 30, 0, 0);
            scoreLabel.Position = new Vector2(640f, 448f);
            scoreLabel.SetText("Final Score: " + score.ToString());
            scoreLabel.Scale = SortOrder.Descending;
            Sprite menuHint = CreateSprite(UiSpriteAtlas.SpriteTypes.MenuB, 640, 548);
            ((Element)menuHint).IsVisible = true;
        }

        public override void HandleInput(InputHelper input)
        {
            // Only a new press counts, so a button still held from earlier input does not close
            // the screen.
            if (!input.IsNewButtonPress(Buttons.B) && !input.IsNewButtonPress(Buttons.Back))
            {
                return;
            }
            base.ExitScreen();
        }
    }
}
