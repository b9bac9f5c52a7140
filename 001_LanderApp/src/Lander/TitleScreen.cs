/*
 * Shows two logos with a pulsing loading label until the public IsLoaded flag becomes true, then
 * shows "Press Start" text instead. A fresh Start press records the pressing pad's index in the
 * session's optionalPlayer.
 */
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
        private Sprite logo;

        private Sprite bbgLogo;

        private Sprite loadingLabel;

        private RevealingText pressStartLabel;

        public bool IsLoaded;

        private float pulseScale = 0.5f;

        private float pulseStep = 0.01f;

        private float pulseMax = 1.5f;

        private float pulseMin = 0.5f;

        public TitleScreen() : base((SpriteMapRenderer)GameSession.Instance.GetUiAtlas(), 2)
        {
            this.logo = this.CreateBody(5);
            this.logo.SetX(640);
            this.logo.SetY(310);
            this.bbgLogo = this.CreateBody(1);
            this.bbgLogo.SetX(640);
            this.bbgLogo.SetY(520);
            this.loadingLabel = this.CreateBody(6, 1);
            this.pressStartLabel = ((MenuBase)this.world).AddOverlay(0, 1, Color.White, 30, 0, 0);
            this.pressStartLabel.SetText("Press Start");
            this.pressStartLabel.Position = new Vector2(640f, 410f);
            this.pressStartLabel.Scale = SortOrder.Descending;
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Visibility is recomputed every draw. While loading, transform index 1 is scaled by
            // pulseScale about (640, 410). The scale grows by 0.01 per draw from 0.5 and wraps
            // back once it exceeds 1.5, so one pulse takes about 101 draws.
            this.pressStartLabel.Visible = this.IsLoaded;
            ((Element)this.loadingLabel).IsVisible = !this.IsLoaded;
            if (!this.IsLoaded)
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

        /// <summary>
        /// Only stores which pad pressed Start; this method does not leave or change the screen.
        /// </summary>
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
