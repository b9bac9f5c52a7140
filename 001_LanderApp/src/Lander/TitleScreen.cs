using Daldevio.Engine.Resources;
using FarseerPhysics;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using App.Input;

namespace Lander
{
    internal sealed class TitleScreen : GameplayScreen
    {
        private Sprite upperButton;

        private Sprite lowerButton;

        private Sprite titleSprite;

        private RevealingText pressStartLabel;

        public bool IsPaused;

        private float pulseScale = 0.5f;

        private float pulseStep = 0.01f;

        private float pulseMax = 1.5f;

        private float pulseMin = 0.5f;

        public TitleScreen() : base((SpriteMapRenderer)GameSession.Instance.GetUiAtlas(), 2)
        {
            this.upperButton = this.CreateBody(5);
            this.upperButton.SetX(640);
            this.upperButton.SetY(310);
            this.lowerButton = this.CreateBody(1);
            this.lowerButton.SetX(640);
            this.lowerButton.SetY(520);
            this.titleSprite = this.CreateBody(6, 1);
            this.pressStartLabel = ((MenuBase)this.world).AddOverlay(0, 1, Color.White, 30, 0, 0);
            this.pressStartLabel.SetText("Press Start");
            this.pressStartLabel.Position = new Vector2(640f, 410f);
            this.pressStartLabel.Scale = SortOrder.Descending;
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            this.pressStartLabel.Visible = this.IsPaused;
            ((Element)this.titleSprite).IsVisible = !this.IsPaused;
            if (!this.IsPaused)
            {
                Matrix transform = Matrix.CreateScale(this.pulseScale);
                transform.M41 = 640f;
                transform.M42 = 410f;
                this.world.SetTransform(1, ref transform);
                this.pulseScale += this.pulseStep;
                if (this.pulseScale > this.pulseMax)
                {
                    this.pulseScale = this.pulseMin;
                }
            }
            base.Draw(gameTime);
        }

        public override void HandleInput(InputHelper input)
        {
            PlayerIndex playerIndex = default(PlayerIndex);
            if (input.IsNewButtonPress(Buttons.Start, default(Nullable<PlayerIndex>), out playerIndex))
            {
                GameSession.Instance.optionalPlayer = new Nullable<PlayerIndex>(playerIndex);
            }
        }
    }
}
