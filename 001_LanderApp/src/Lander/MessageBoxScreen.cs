using System;
using FarseerPhysics.DemoBaseXNA.Screens;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Input;

namespace Lander
{
    public sealed class MessageBoxScreen : GameMenuScreen
    {
        private TransformMenu _background;
        private RevealingText _text;
        private Sprite _playButton;
        private Sprite _cancelButton;

        public MessageBoxScreen(string text)
            : base(string.Empty)
        {
            GameSession session = GameSession.Instance;

            _background = new TransformMenu(session.GetRenderContext(), 1, session.GetLanderAtlas());
            _background.Bounds = new Rectangle(0, 0, 1280, 720);

            _text = _background.AddOverlay(0, 0, Color.White, 24, 0, 0);
            _text.AutoWrap = true;
            _text.SetText(text);
            _text.Scale = SortOrder.Descending;

            _text.Position = new Vector2(640, 270);
            _text.LineSpacing = 20;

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
            GameSession.Instance.GetAudioManager().PlayFeedbackOne();

            if (Played != null)
                Played(this, new PlayerIndexEventArgs(playerIndex));

            ExitScreen();
        }

        void Cancel(PlayerIndex playerIndex)
        {
            GameSession.Instance.GetAudioManager().PlayFeedbackTwo();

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

            if (input.IsNewButtonPress(Buttons.A) || input.IsNewKeyPress(Keys.Enter))
                Play(input.DefaultPlayerIndex);

            if (input.CurrentMouseState.LeftButton == ButtonState.Pressed &&
                 input.LastMouseState.LeftButton == ButtonState.Released)
            {
                InputElement result = null;
                float x = input.CurrentMouseState.X;
                float y = input.CurrentMouseState.Y;
                _background.TryMoveFocus(PlayerIndex.One, x, y, Buttons.A, ref result);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GameSession session = GameSession.Instance;
            SpriteRenderer renderer = session.GetRenderContext();

            Matrix projection = Matrix.Identity;
            renderer.Begin((RenderContext)session.GetSecondaryTarget().GetCamera(), ref projection);

            _background.DrawLayer(PlayerIndex.One, 0, ScreenManager.GraphicsDevice, gameTime);
            session.GetRenderContext().End();

            base.Draw(gameTime);
        }

        void PlayClicked(Sprite sender, ButtonBinding e)
        {
            Play(e.Player);
        }

        void CancelClicked(Sprite sender, ButtonBinding e)
        {
            Cancel(e.Player);
        }

        void StartClicked(Sprite sender, ButtonBinding e)
        {
            Play(e.Player);
        }
    }
}
