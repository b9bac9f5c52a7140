using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Lander
{
    internal sealed class ScoreScreen : GameMenuScreen
    {
        public ScoreScreen(int score) : base("")
        {
            Sprite banner = CreateSprite(UiSpriteAtlas.SpriteTypes.MissionAccomplished, 640, 360);
            ((DrawableSprite)banner).IsVisible = true;
            Sprite logo = CreateSprite(UiSpriteAtlas.SpriteTypes.Logo, 640, 172);
            ((DrawableSprite)logo).IsVisible = true;
            ContentManager2 scoreLabel = this.Layer.CreateText(0, 1, Color.White, 30, 0, 0);
            scoreLabel.Position = new Vector2(640f, 448f);
            scoreLabel.SetText("Final Score: " + score.ToString());
            scoreLabel.Alignment = TextAlignment.Center;
            Sprite menuHint = CreateSprite(UiSpriteAtlas.SpriteTypes.MenuB, 640, 548);
            ((DrawableSprite)menuHint).IsVisible = true;
        }

        public override void HandleInput(InputHelper input)
        {
            if (!input.IsNewButtonPress(Buttons.B) && !input.IsNewButtonPress(Buttons.Back))
            {
                return;
            }
            base.ExitScreen();
        }
    }
}
