/*
 * Builds the About screen from a menu layer, five content sprites stacked at one position, and a
 * top black box. Each content sprite is tied to a menu entry, and SetActiveEntry switches
 * visibility between them. The game description is made active before the entries are added, so it
 * is what shows first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.DemoBaseXNA;
using FarseerPhysics.DemoBaseXNA.Screens;
using App.Input;

namespace Lander
{
    internal sealed partial class AboutScreen : GameMenuScreen
    {
        /// <summary>
        /// All five content sprites are placed at this same point, so they overlap and only their
        /// visibility decides which one is seen.
        /// </summary>
        private const int ContentPositionX = 896;
        private const int ContentPositionY = 352;

        private Sprite _BBGAbout;
        private Sprite _Credits;
        private Sprite _Support;
        private Sprite _ActiveContent;
        private Sprite _License;
        private Sprite _Feedback;
        private Sprite _TopBlackBox;

        /// <summary>
        /// Operation constructor.
        /// </summary>
        public AboutScreen()
            : base("About")
        {
            Layer = new TransformMenu(GameSession.Instance.GetRenderContext(), 1, (SpriteMapRenderer)GameSession.Instance.GetUiAtlas());

            _Feedback = CreateSprite(UiSpriteAtlas.SpriteTypes.Feedback, ContentPositionX, ContentPositionY);
            _Feedback.Clicked = OnFeedbackSelected;
            _Feedback.IsActive = true;

            _License = CreateSprite(UiSpriteAtlas.SpriteTypes.License, ContentPositionX, ContentPositionY);
            _License.Clicked = OnLicenseSelected;

            _Credits = CreateSprite(UiSpriteAtlas.SpriteTypes.Credits, ContentPositionX, ContentPositionY);

            _BBGAbout = CreateSprite(UiSpriteAtlas.SpriteTypes.BBGAbout, ContentPositionX, ContentPositionY);
            _BBGAbout.Clicked = OnGameSelected;

            _Support = CreateSprite(UiSpriteAtlas.SpriteTypes.Support, ContentPositionX, ContentPositionY);
            _Support.Clicked = OnSupportSelected;

            // _ActiveContent is still null here, so this call only shows the game sprite.
            SetActiveEntry(_BBGAbout);

            // The black box is placed apart at (640, 648) and made visible directly, so switching
            // entries does not hide it.
            _TopBlackBox = CreateSprite(UiSpriteAtlas.SpriteTypes.MenuB, 640, 648);
            _TopBlackBox.IsVisible = true;

            // Create our menu entries.
            AddMenuEntry("The Game", _BBGAbout);
            // The order of these calls sets the order of the menu entries.
            AddMenuEntry("Credits", _Credits);
            AddMenuEntry("Support", _Support);
            AddMenuEntry("License", _License);
            AddMenuEntry("Feedback", _Feedback);
        }
    }
}
