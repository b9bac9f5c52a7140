/*
 * Keeps one GamerStorageManager per player slot and decides from gamepad polling and sign-in
 * events which slots are live. A slot that is not live joins when Start is released on a supported
 * controller type; a live slot without a signed-in gamer drops out when its pad disconnects. Such
 * a change, a sign-in, a sign-out, or a MarkDisconnected call reported on the next poll each lead
 * to a call of the onInputDevicesChanged callback. Storage requests and container reads and writes
 * are passed through to the slot of the given player index.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;


namespace App.Input
{
    public sealed class ControllerManager 
    {
        GamerStorageManager[] _playerInputStates;

        /// <summary>
        /// Set by MarkDisconnected and consumed by the next PollGamePads, which then raises the
        /// device-change callback.
        /// </summary>
        bool _reassigningPlayerDevices;
        /// <summary>
        /// Per slot, whether a supported pad had Start held on the previous poll; sized for the
        /// largest player count, so playerCount must not exceed GamePadController.MaxPlayerCount.
        /// </summary>
        bool[] _lastKnownStartPressed = new bool[GamePadController.MaxPlayerCount];
        public bool AllDisconnected;

        Action _onInputDevicesChanged;

        
        /// <summary>
        /// Slots start not live; IsEnabled records only whether the pad was connected at
        /// construction.
        /// </summary>
        public ControllerManager(int playerCount, Action onInputDevicesChanged)
        {
            _onInputDevicesChanged = onInputDevicesChanged;
            _playerInputStates = new GamerStorageManager[playerCount];

            for (var i = 0; i < playerCount; i++)
            {
                var playerInput = new GamerStorageManager();
                _playerInputStates[i] = playerInput;

                var playerIndex = (PlayerIndex)i;
                var gamepadState = GamePad.GetState(playerIndex);
                playerInput.IsLive = false;
                playerInput.IsEnabled = gamepadState.IsConnected;
            }
        }


        #region Gamer signin profile search operations

        /// <summary>
        /// Each call adds the handlers again, so calling it twice makes each event handled twice.
        /// </summary>
        public void SubscribeSignInEvents()
        {
            SignedInGamer.SignedIn += OnSignedIn;
            SignedInGamer.SignedOut += OnSignedOut;
        }

        public void PollGamePads(PlayerInputManager playerInputManager)
        {
            // The pending flag is taken and cleared before the loop, so a MarkDisconnected request
            // is reported once.
            var needToReassignDevices = _reassigningPlayerDevices;
            _reassigningPlayerDevices = false;

            for (var i = 0; i < _playerInputStates.Length; i++)
            {
                var playerInput = _playerInputStates[i];

                playerInput.ShowStorageFailureMessage();

                var playerIndex = (PlayerIndex)i;
                playerInputManager.GetPlayer(playerIndex);

                var capabilities = GamePad.GetState(playerIndex);

                if (playerInput.IsLive == false)
                {
                    var pressedStart = capabilities.IsButtonDown(Buttons.Start);

                    var hasValidSigningInput = pressedStart && IsSigningInputValidFor(playerIndex);
                    // Joining is edge-triggered: with Start held on a GamePad at one poll and up
                    // at the next, the stored true meets a false and the slot goes live.
                    if (_lastKnownStartPressed[i])
                    {
                        // The slot joins once Start is released on a supported controller.
                        if (hasValidSigningInput == false)
                        {
                            playerInput.IsLive = true;
                            needToReassignDevices = true;
                        }
                    }

                    // Only a held Start on a supported type is remembered, so holding Start on an
                    // unsupported device never arms the join.
                    _lastKnownStartPressed[i] = hasValidSigningInput;
                    continue;
                }

                // Slots with a signed-in gamer stay live regardless of pad connection; sign-out
                // handles them instead.
                if (playerInput.HasSignedInGamer)
                {
                    continue;
                }

                // Reset the slot when its controller has been disconnected.
                var isConnected = capabilities.IsConnected;
                if (isConnected == false)
                {
                    playerInput.IsLive = false;
                    needToReassignDevices = true;
                }
            }

            // The callback runs at most once per poll, however many slots changed.
            if (needToReassignDevices)
            {
                _onInputDevicesChanged();
            }
        }

        private bool IsSigningInputValidFor(PlayerIndex playerIndex)
        {
            // Drum kits and guitars may join as well as standard pads; any other type is rejected.
            var gamePadType = GamePad.GetCapabilities(playerIndex).GamePadType;

            switch(gamePadType)
            {
                case GamePadType.GamePad:
                case GamePadType.DrumKit:
                case GamePadType.Guitar:
                case GamePadType.AlternateGuitar:
                    return true;
                default:
                    return false;
            }
        }

        public void OnSignedOut(object sender, SignedOutEventArgs arguments)
        {
            var gamer = arguments.Gamer;

            // The gamer's PlayerIndex picks the slot, so it must be below playerCount.
            var playerId = (int)gamer.PlayerIndex;
            _playerInputStates[playerId].ResetAndNotify();

            _onInputDevicesChanged();
        }


        public void OnSignedIn(object sender, SignedInEventArgs arguments)
        {
            var gamer = arguments.Gamer;

            var playerId = (int)gamer.PlayerIndex;
            var playerInput = _playerInputStates[playerId];
            playerInput.SetSignedInGamer(gamer);

            _onInputDevicesChanged();
        }

        public GamerStorageManager GetSlot(PlayerIndex playerIndex)
        {
            return _playerInputStates[(int)playerIndex];
        }

        public void RequestStorage(PlayerIndex playerIndex, DeviceFilter deviceFilter)
        {
            _playerInputStates[(int)playerIndex].RequestStorageDevice(playerIndex, deviceFilter, null);
        }

        public void RequestStorage(PlayerIndex playerIndex, DeviceFilter deviceFilter, Action callback)
        {
            _playerInputStates[(int)playerIndex].RequestStorageDevice(playerIndex, deviceFilter, callback);
        }

        public void RequestStorageDevice(PlayerIndex playerIndex, Action<StorageDevice> onDeviceSelected)
        {
            _playerInputStates[(int)playerIndex].ShowStorageSelector(playerIndex, onDeviceSelected);
        }

        #endregion

        internal void MarkDisconnected(PlayerIndex playerIndex)
        {
            GetSlot(playerIndex).IsLive = false;

            _reassigningPlayerDevices = true;

            // Recomputed after the slot goes down, so it is true only when no slot is live.
            AllDisconnected = AnyConnected() == false;
        }

        public bool AnyConnected()
        {
            for(int i = 0; i < _playerInputStates.Length; i++)
            {
                var playerInput = _playerInputStates[i];

                if (playerInput.IsLive)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reports the slot's live flag, not whether a gamer profile is signed in.
        /// </summary>
        public bool IsSignedIn(PlayerIndex x)
        {
            var gamerInputState = _playerInputStates[(int)x];
            return gamerInputState.IsLive;
        }

        /// <summary>
        /// Reading and writing are handed to the slot of the given player, which returns the
        /// AsyncResult.
        /// </summary>
        public AsyncResult<TValue> LoadContainer<TValue>(PlayerIndex playerIndex, string attributeContext, string attributeID) where TValue : class
        {
            var playerInput = _playerInputStates[(int)playerIndex];
            return playerInput.ReadFile<TValue>(playerIndex, attributeContext, attributeID);
        }

        public AsyncResult<TValue> SaveContainer<TValue>(PlayerIndex activePlayerIndex, AsyncResult<TValue> sharedAttribute, string attributeContext, string attributeID) where TValue : class
        {
            var playerInput = _playerInputStates[(int)activePlayerIndex];
            var sharedInputAttribute = playerInput.WriteFile<TValue>(activePlayerIndex, sharedAttribute, attributeContext, attributeID);

            return sharedInputAttribute;
        }
    }
}
