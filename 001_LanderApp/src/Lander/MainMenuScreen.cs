using System;
using FarseerPhysics.DemoBaseXNA.Screens;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Lander
{
    public sealed class MainMenuScreen : GameMenuScreen
    {
        private Background _background;
        private ContentManager2 _text;
        private Sprite _playButton;
        private Sprite _cancelButton;

        public MainMenuScreen(string text)
            : base(string.Empty)
        {
            GameSession session = GameSession.Instance;

            _background = new Background(session.GetRenderContext(), 1, session.GetBackgroundRenderer());
            _background.SetScreenSize(new Rectangle(0, 0, 800, 480));

            _text = _background.CreateTextRender(0, 0, Color.White, 24, 0, 0);
            _text.HasShadow = true;
            _text.SetText(text);
            _text.Alignment = TextAlignment.Middle;

            _text.Position = new Vector2(640, 270);
            _text.MaxLetterCount = 20;

            this.TransitionOnTime = TimeSpan.FromSeconds(0.2);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public void CreateMenuButtons()
        {
            _playButton = new Sprite(_background, 0, 20);
            _playButton.Clicked += PlayClicked;
            _playButton.SetX(440);
            _playButton.SetY(548);

            _cancelButton = new Sprite(_background, 0, 21);
            _cancelButton.Clicked += CancelClicked;
            _cancelButton.SetX(840);
            _cancelButton.SetY(548);
        }

        public void CreateStartButton()
        {
            _playButton = new Sprite(_background, 0, 22);
            _playButton.Clicked += StartClicked;
            _playButton.SetX(640);
            _playButton.SetY(548);
        }

        void Play(PlayerIndex playerIndex)
        {
            GameSession.Instance.GetAudioManager().PlaySound_CoinPortalUse();

            if (Played != null)
                Played(this, new PlayerIndexEventArgs(playerIndex));

            ExitScreen();
        }

        void Cancel(PlayerIndex playerIndex)
        {
            GameSession.Instance.GetAudioManager().PlaySound_MenuBack();

            if (Cancelled != null)
                Cancelled(this, new PlayerIndexEventArgs(playerIndex));

            ExitScreen();
        }

        public event EventHandler<PlayerIndexEventArgs> Played;

        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        public override void LoadContent()
        {
        }

        public override void HandleInput(InputHelper input)
        {
            if (input.IsNewButtonPress(Buttons.B) || input.IsNewKeyPress(Keys.Escape))
                Cancel(input.DefaultPlayerIndex);

            if (input.IsNewButtonPress(Buttons.A) || input.IsNewKeyPress(Keys.Escape))
                Play(input.DefaultPlayerIndex);

            if (input.CurrentMouseState.LeftButton == ButtonState.Pressed &&
                 input.LastMouseState.LeftButton == ButtonState.Released)
            {
                PickResult result = null;
                float x = input.CurrentMouseState.X;
                float y = input.CurrentMouseState.Y;
                _background.OnInput(PlayerIndex.One, x, y, Buttons.A, ref result);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GameSession session = GameSession.Instance;
            SpriteRenderer renderer = session.GetRenderContext();

            Matrix projection = Matrix.Identity;
            renderer.Projection(session.GetSecondaryTarget().GetProjection(), ref projection);

            _background.Draw(PlayerIndex.One, 0, ScreenManager.GraphicsDevice, gameTime);
            session.GetRenderContext().Reset();

            base.Draw(gameTime);
        }

        void PlayClicked(Sprite sender, PointerEventArgs e)
        {
            Play(e.PlayerIndex);
        }

        void CancelClicked(Sprite sender, PointerEventArgs e)
        {
            Cancel(e.PlayerIndex);
        }

        void StartClicked(Sprite sender, PointerEventArgs e)
        {
            Play(e.PlayerIndex);
        }
    }
}
