/*
 * Selecting a menu entry shows its content sprite and hides whichever one was shown before, so at
 * most one content sprite is visible at a time through _ActiveContent. The sprite click handlers
 * take the clicked sprite and its button binding.
 */
using FarseerPhysics.DemoBaseXNA.Screens;
using App.Input;

namespace Lander
{
    partial class AboutScreen
    {
        private void AddMenuEntry(string text, Sprite content)
        {
            MenuEntry entry = new MenuEntry(text);
            entry.EnableSelection = true;
            // The anonymous delegate captures this call's content, so each entry switches to its
            // own sprite.
            entry.Selected += delegate { SetActiveEntry(content); };
            MenuEntries.Add(entry);
        }

        protected Sprite CreateSprite(UiSpriteAtlas.SpriteTypes type, int x, int y)
        {
            return base.CreateSprite((int)type, x, y);
        }

        protected void SetActiveEntry(Sprite entry)
        {
            // On the first call nothing has been shown yet, so there is nothing to hide.
            if (_ActiveContent != null)
                _ActiveContent.IsVisible = false;
            _ActiveContent = entry;
            entry.IsVisible = true;
        }

        public void OnLicenseSelected(Sprite sprite, ButtonBinding args)
        {
        }

        public void OnGameSelected(Sprite sprite, ButtonBinding args)
        {
        }

        public void OnSupportSelected(Sprite sprite, ButtonBinding args)
        {
        }

        public void OnFeedbackSelected(Sprite sprite, ButtonBinding args)
        {
        }
    }
}
