/*
 * Keeps one controller object for each of four player slots, all built over the same input source,
 * and updates them together each frame. The constructor stores itself in the static Instance
 * field, which the static helpers IsButtonHeld and IsPlayerActive read, so those helpers need a
 * manager to have been constructed first. The two keyboard methods open the system on-screen
 * keyboard and hand the entered text to a callback. They differ only in that ShowKeyboard first
 * passes the text through FileNameSanitizer.SanitizeFileName.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Geometry;

namespace App.Input
{
    public sealed class PlayerInputManager
    {
        private const int PlayerCount = 4;
        /// <summary>
        /// Set by every constructor call, so with more than one manager the static helpers use the
        /// one built last.
        /// </summary>
        public static PlayerInputManager Instance;

        private IInputSource inputSource;
        private GamePadController[] players = new GamePadController[PlayerCount];

        public PlayerInputManager(IInputSource source)
        {
            inputSource = source;
            Instance = this;
            for (int index = 0; index < PlayerCount; index++)
            {
                players[index] = new GamePadController(inputSource, (PlayerIndex)index);
            }
        }

        public GamePadController GetPlayer(PlayerIndex player)
        {
            // PlayerIndex values are used directly as array positions, so only the four slots
            // filled by the constructor are valid.
            return players[(int)player];
        }

        public void Update(GameTime gameTime)
        {
            for (int index = 0; index < PlayerCount; index++)
            {
                players[index].Update(gameTime);
            }
        }

        public void ShowKeyboard(PlayerIndex player, string title, string description, string defaultText, Action<string> onResult, object state)
        {
            AsyncCallback callback;
            // Any exception thrown while opening the keyboard is swallowed, and onResult is then
            // never called.
            try
            {
                // While the guide is already showing, the request is dropped and onResult is not
                // called.
                if (Guide.IsVisible)
                {
                    return;
                }
                // This delegate runs when the keyboard closes, outside the surrounding try block,
                // so exceptions from EndShowKeyboardInput or onResult are not caught here.
                callback = delegate (IAsyncResult result)
                {
                    string text = Guide.EndShowKeyboardInput(result);
                    string normalized = FileNameSanitizer.SanitizeFileName(text);
                    onResult(normalized);
                };
                IAsyncResult pending = Guide.BeginShowKeyboardInput(player, title, description, defaultText, callback, state);
            }
            catch (Exception)
            {
            }
        }

        public void ShowKeyboardSafe(PlayerIndex player, string title, string description, string defaultText, Action<string> onResult, object state)
        {
            AsyncCallback callback;
            try
            {
                if (Guide.IsVisible)
                {
                    return;
                }
                callback = delegate (IAsyncResult result)
                {
                    string text = Guide.EndShowKeyboardInput(result);
                    onResult(text);
                };
                IAsyncResult pending = Guide.BeginShowKeyboardInput(player, title, description, defaultText, callback, state);
            }
            catch (Exception)
            {
            }
        }

        internal static bool IsButtonHeld(PlayerIndex player, Buttons button)
        {
            GamePadController controller = Instance.GetPlayer(player);
            // Reads the controller's stored Snapshot rather than polling the pad again.
            return controller.Snapshot.GamePad.IsButtonDown(button);
        }

        public static bool IsPlayerActive(PlayerIndex player)
        {
            GamePadController controller = Instance.GetPlayer(player);
            return controller.CurrentCursor == Layer.Middle;
        }
    }
}
