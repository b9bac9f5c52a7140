/*
 * Options menu in which four entries flip and report session settings flags through lambdas, and a
 * fifth resets the high scores through the high score screen. Cancelling saves the settings and
 * then removes the screen.
 */
using Microsoft.Xna.Framework;

using FarseerPhysics.Factories;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

using FarseerPhysics.DemoBaseXNA.ScreenSystem;

using Daldevio.Framework;
using Daldevio.Engine.Resources;

using Daldevio.Engine.Hidef;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Common;

using Daldevio.LanderApp;
#pragma warning disable 1591

namespace Lander
{
    sealed class OptionsScreen : GameMenuScreen
    {
        private Sprite background;

        public OptionsScreen()
			: base( "Options" )
        {
            // The lambdas capture this settings object, so toggles change it in place, and the
            // changes are saved only in OnCancel.
            var options = GameSession.Instance.GetSettings();

            // Each toggle action negates its flag, and the matching getter reads the flag back.
            AddDynamicEntry( "Sound effects on", "Sound effects off",
                     () => options.SoundFX = !options.SoundFX,
                     () => options.SoundFX );

            AddDynamicEntry( "Music on", "Music off",
                     () => options.Music = !options.Music,
                     () => options.Music);

            AddDynamicEntry( "Vibration on", "Vibration off",
                     () => options.Vibration = !options.Vibration,
                     () => options.Vibration);

            AddDynamicEntry( "Auto zoom on", "Auto zoom off",
                     () => options.AutoZoom = !options.AutoZoom,
                     () => options.AutoZoom);

            AddEntry( "Reset Scores", "Reset the scores?", () => ResetScores() );

            // Background sprite from the UI atlas, created with 640 and 648 and made visible at
            // once.
            background = CreateSprite(UiSpriteAtlas.SpriteTypes.MenuB, 640, 648);
            background.IsVisible = true;
        }

        private void ResetScores()
        {
            GameSession.Instance.GetHighScoreScreen().ResetScores();
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            // Settings are saved before the screen is removed; leaving the screen by any path
            // other than cancel skips this save.
            GameSession.Instance.GetSettings().Save(false);

            // The screen removes itself from ScreenManager before the base cancel handling runs.
            ScreenManager.RemoveScreen(this);
            base.OnCancel(playerIndex);
        }
    }
}
