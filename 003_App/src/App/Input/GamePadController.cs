/*
 * Turns one player's gamepad into cursor movement, button reports and rotation input for an
 * IInputSource. Update is the per-frame entry point: it refreshes the snapshots, picks whose pad
 * to read (its own or a requested player's), checks the pad type, then runs pointer processing and
 * finally refreshes the keyboard. Pointer processing reports face-button presses and releases,
 * steps through elements with the D-pad, turns right-stick rotation into discrete axis steps, and
 * moves the cursor with the left stick. Two controllers can be paired: the owned one stops
 * polling, and the owner reads the owned player's pad through RequestedPlayer.
 */
#region Using Statements
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Storage;
#endregion

namespace App.Input
{
/// <summary>
/// Helper for reading input from a player's gamepad and keyboard. This class
/// tracks the current and previous state of the devices and moves the
/// player's cursor accordingly.
/// </summary>
public sealed class GamePadController
{

        public const int MaxPlayerCount = 4;

        PlayerIndex ControllingPlayer;
        GamePadCapabilities gamePadCapabilities;
        GamePadType gamePadType;
        /// <summary>
        /// Set as a side effect of IsValidGamepad from the detected pad type, and Layer.Invalid
        /// when the type is unsupported.
        /// </summary>
        public Layer CurrentCursor;
        /// <summary>
        /// Snapshot of the pad actually read this frame, which may belong to RequestedPlayer;
        /// controllingSnapshot below always tracks ControllingPlayer's own pad.
        /// </summary>
        public InputSnapshot Snapshot;
        InputSnapshot controllingSnapshot;
        /// <summary>
        /// Set when another player has taken over this controller; while it has a value, Update
        /// returns right after refreshing controllingSnapshot.
        /// </summary>
        public PlayerIndex? OwnerPlayer;
        /// <summary>
        /// Player whose pad this controller reads in place of its own; the requested player's
        /// controller has OwnerPlayer pointing back here.
        /// </summary>
        public PlayerIndex? RequestedPlayer;
        float cursorY;
        /// <summary>
        /// Running right-stick angle in radians carried between frames by StepRotation; whole
        /// AnalogSpinRate steps are removed as they are counted.
        /// </summary>
        float angularPosition;
        StickInput stickInput;
        InputSource inputSourceMode;
        ControlMode controlMode;
        IInputSource inputSystem;
        Matrix CursorTransform;
        KeyboardState previousKeyboard;
        KeyboardState currentKeyboard;
        /// <summary>
        /// Optional per-frame hook. Returning default(Phase) skips all pointer processing, and any
        /// phase other than Phase.Update skips it as well.
        /// </summary>
        public Func<GamePadController, GameTime, Phase> CustomUpdate;
        /// <summary>
        /// Passed to StepRotation as its signal; zeroed on D-pad navigation and whenever the right
        /// stick leaves the dead zone, so the next full step sets the sign mapping again.
        /// </summary>
        int lapCount;
        /// <summary>
        /// Remembers which axis was last pressed on its own: true after a horizontal-only press,
        /// false after a vertical-only press. DPadIsDirectionPressed uses it to settle frames where
        /// both axes are newly pressed.
        /// </summary>
        bool resetDPad;
        /// <summary>
        /// Screen units of cursor travel per frame at full left-stick deflection.
        /// </summary>
        float cursorSpeed = 11f;
        float cursorX = 60f;

        /// <summary>
        /// Constructs a new input state.
        /// </summary>
        public GamePadController(IInputSource source, PlayerIndex playerIndex)
        {
            inputSystem = source;
            ControllingPlayer = playerIndex;
            inputSourceMode = InputSource.Primary;
            // Any mode other than Absolute lets Update run ProcessPointerInputControllers.
            controlMode = ControlMode.Relative;

            stickInput = new StickInput();
            stickInput.Player = playerIndex;
        }


        const float ScrollStep = 10f;
        const float MaxScrollMagnitude = 64f;
        /// <summary>
        /// Squared dead-zone radius, so stick vectors shorter than about 0.05 count as centred.
        /// </summary>
        const float AnalogDeadZoneSquared = 0.0025000002f;
        const float AnalogPointerSpeed = 0.05f;
        const float DigitalPointerSpeed = 0.1f;
        /// <summary>
        /// Radians of right-stick rotation that make one axis step in StepRotation.
        /// </summary>
        const float AnalogSpinRate = 1.1f;
        const float PlayerInputRadius = 200.0f;
        /// <summary>
        /// Scales the left-stick angle change, in radians, into stickInput.InputX in
        /// ComputeRotation.
        /// </summary>
        const float PlayerMinMovement = 50.0f;
        /// <summary>
        /// Scales the X/B turn in ProcessButton, multiplied by GameClock.FrameTickValue.
        /// </summary>
        const float DigitalSpinRate = 0.1f;

        /// <summary>
        /// Checks for a standard gamepad.
        /// </summary>
        public bool IsStandardPad
        {
            get
            {
                return gamePadType == GamePadType.GamePad;
            }
        }


        /// <summary>
        /// Checks for a drum kit.
        /// </summary>
        public bool IsSpecialPad
        {
            get
            {
                return gamePadType == GamePadType.DrumKit;
            }
        }


        /// <summary>
        /// Checks for a guitar controller.
        /// </summary>
        public bool IsPointerPad
        {
            get
            {
                return (gamePadType == GamePadType.Guitar) ||
                       (gamePadType == GamePadType.AlternateGuitar);
            }
        }


        /// <summary>
        /// Gets or sets the horizontal screen position of the player cursor.
        /// </summary>
        public float CursorX
        {
            get { return cursorX; }
            set { cursorX = value; }
        }
        /// <summary>
        /// Gets or sets the vertical screen position of the player cursor.
        /// </summary>
        public float CursorY
        {
            get { return cursorY; }
            set { cursorY = value; }
        }

        /// <summary>
        /// Gets the current screen position of the player cursor.
        /// </summary>
        public Vector2 CursorPosition
        {
            get { return new Vector2(CursorX, CursorY); }
        }

        /// <summary>
        /// Gets the current virtual position of the player cursor.
        /// </summary>
        public Vector3 CursorTranslation
        {
            get { return CursorTransform.Translation; }
        }

        /// <summary>
        /// Gets the current transformation of the player cursor.
        /// </summary>
        public void GetCursorTransform(out Matrix m)
        {
            m = CursorTransform;
        }

        /// <summary>
        /// Set the cursor's screen coordinates and current virtual position from an element.
        /// </summary>
        public void MoveCursorFromView(InputElement element)
        {
            // The transform is copied even when the hit test below fails; in that case only the
            // screen coordinates keep their old values.
            element.GetTransform(out CursorTransform);

            Point pt = new Point();
            if (element.HitTest(ref pt) == false)
            {
                return;
            }

            // The hit point is relative to the owning batch, so adding the batch origin gives
            // screen coordinates.
            ISpriteBatch batch = element.owner;
            CursorX = batch.Origin.X + pt.X;
            CursorY = batch.Origin.Y + pt.Y;
        }

        /// <summary>
        /// Pairs this controller with slot as its owner. Any previous owner first has its request
        /// cleared by being passed null. A slot equal to this player, or none, leaves the
        /// controller unowned.
        /// </summary>
        void ScreenPointerHookProcessed(Nullable<PlayerIndex> slot)
        {
            if (OwnerPlayer.HasValue)
            {
                PlayerInputManager.Instance.GetPlayer(OwnerPlayer.Value).LockScreenPointerHookProcessed(null);
            }

            if (slot.HasValue)
            {
                if (slot.Value != ControllingPlayer)
                {
                    OwnerPlayer = slot;
                    // The owner records this player as its RequestedPlayer, so its ActivePlayer,
                    // and therefore its Snapshot and keyboard, switch to this player's devices.
                    PlayerInputManager.Instance.GetPlayer(slot.Value).LockScreenPointerHookProcessed(ControllingPlayer);
                    return;
                }
            }

            OwnerPlayer = null;
        }

        /// <summary>
        /// Stores the player this controller reads from. A previously requested player first has
        /// its OwnerPlayer cleared so it starts polling again; passing null ends the pairing on
        /// both sides.
        /// </summary>
        void LockScreenPointerHookProcessed(Nullable<PlayerIndex> slot)
        {
            if (RequestedPlayer.HasValue)
            {
                PlayerInputManager.Instance.GetPlayer(RequestedPlayer.Value).ClearScreenPointerHook();
            }

            RequestedPlayer = slot;
        }

        void ClearScreenPointerHook()
        {
            OwnerPlayer = null;
        }


        /// <summary>
        /// Check if the button has just been pressed.
        /// </summary>
        bool IsPressed(Buttons button)
        {
            // Compares the previous and current snapshots, so this is true on exactly one frame
            // per press. It depends on Snapshot having been updated first in Update.
            return Snapshot.PreviousGamePad.IsButtonUp(button) && Snapshot.GamePad.IsButtonDown(button);
        }


        /// <summary>
        /// Check if the button has just been released.
        /// </summary>
        bool IsReleased(Buttons button)
        {
            return Snapshot.PreviousGamePad.IsButtonDown(button) && Snapshot.GamePad.IsButtonUp(button);
        }


        /// <summary>
        /// Check if the button is currently down.
        /// </summary>
        bool ButtonIsHeld(Buttons button)
        {
            return Snapshot.GamePad.IsButtonDown(button);
        }


        /// <summary>
        /// Checks if the controlling player is active in the window.
        /// </summary>
        bool IsGamepadInput
        {
            get
            {
                return EngineContext.Window.IsSignedIn(ControllingPlayer);
            }
        }

        /// <summary>
        /// Gets the player whose gamepad is read.
        /// </summary>
        PlayerIndex ActivePlayer
        {
            get
            {
                // A pending request overrides the controller's own player, so an owner reads the
                // owned player's pad.
                PlayerIndex? requested = RequestedPlayer;
                if (requested.HasValue)
                {
                    return requested.Value;
                }
                return ControllingPlayer;
            }
        }


        /// <summary>
        /// Helper for checking if a gamepad is connected and has a
        /// supported device type.
        /// </summary>
        bool IsValidGamepad(PlayerIndex playerIndex)
        {
            // Besides answering, this overwrites the cached capabilities, pad type and
            // CurrentCursor, which the IsStandardPad-style properties read later in the frame.
            gamePadCapabilities = GamePad.GetCapabilities(playerIndex);
            gamePadType = gamePadCapabilities.GamePadType;

            switch (gamePadType)
            {
                case GamePadType.GamePad:
                    CurrentCursor = Layer.Middle;
                    break;

                case GamePadType.DrumKit:
                    CurrentCursor = Layer.Foreground;
                    break;

                case GamePadType.Guitar:
                    CurrentCursor = Layer.Overlay;
                    break;

                case GamePadType.AlternateGuitar:
                    CurrentCursor = Layer.Background;
                    break;

                default:
                    CurrentCursor = Layer.Invalid;
                    return false;
            }

            return true;
        }


        void UpdateKeyboard()
        {
            previousKeyboard = currentKeyboard;
            // Reads the keyboard of ActivePlayer, so a paired owner follows the requested player's
            // keyboard as well.
            currentKeyboard = Keyboard.GetState(ActivePlayer);
        }


        bool WasKeyReleased(Keys key)
        {
            // Only meaningful if UpdateKeyboard runs once per frame; Update calls it last, and
            // only when the controller is not owned and the player is signed in.
            return previousKeyboard.IsKeyDown(key) && currentKeyboard.IsKeyUp(key);
        }


        /// <summary>
        /// Updates the state of the input device.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Refreshed before the ownership check so the controlling player's own state stays
            // current even while another player owns it.
            controllingSnapshot.Update(ControllingPlayer);

            // A player that is owned by another one is not polled.
            if (OwnerPlayer.HasValue)
                return;

            PlayerIndex activeControllingPlayer = ActivePlayer;

            // Read the capabilities of the gamepad
            IsValidGamepad(activeControllingPlayer);

            if (IsValidGamepad(activeControllingPlayer) == false)
            {
                if (RequestedPlayer.HasValue == false)
                {
                    return;
                }

                // The requested player's pad is unusable, so the pairing is dropped and this
                // controller falls back to its own pad. It stops for this frame if that pad is
                // unusable too.
                LockScreenPointerHookProcessed(null);

                activeControllingPlayer = ControllingPlayer;

                if (IsValidGamepad(activeControllingPlayer) == false)
                    return;
            }

            // Must come before pointer processing, because every press, release and stick test
            // reads this snapshot's current and previous states.
            Snapshot.Update(activeControllingPlayer);

            if (IsGamepadInput == false)
                return;

            if (controlMode != ControlMode.Absolute)
            {
                ProcessPointerInputControllers(gameTime);
            }

            UpdateKeyboard();
        }


        /// <summary>
        /// Reports a button press or release and rotates with the thumbstick
        /// while the button is held.
        /// </summary>
        bool ProcessButton(Buttons button, GameTime gameTime)
        {
            // On a fresh press the cursor position and button are recorded in stickInput before
            // the press is reported, so later rotation starts from the pressed point.
            if (IsPressed(button))
            {
                stickInput.SetInput(CursorX, CursorY);
                stickInput.PressedButtons = button;
                inputSystem.ButtonPressedAt(ControllingPlayer, CursorX, CursorY, button);
            }
            else if (IsReleased(button))
            {
                inputSystem.ButtonReleasedAt(ControllingPlayer, CursorX, CursorY, button);
            }

            IInputSource source = inputSystem;
            InputElement pad = source.GetPadState(ControllingPlayer);
            if (pad == null)
            {
                return false;
            }

            Priority priority;
            bool turnLeft, turnRight, pressed;
            float turnDirection;

            // Holding the button while the pad element also reports it down turns left-stick
            // rotation into InputX. For example, a quarter turn gives about 1.57 rad × 50 ≈ 78.5.
            // stickInput is bound only when ComputeRotation returns High. Returning true tells the
            // caller a hold is in progress.
            if (ButtonIsHeld(button) && IsStandardPad && pad.IsButtonDown(button))
            {
                GamePadThumbSticks sticks = Snapshot.GamePad.ThumbSticks;
                priority = ComputeRotation(sticks.Left, Snapshot.PreviousGamePad.ThumbSticks.Left, ref stickInput);
                if (priority == Priority.High)
                {
                    inputSystem.Bind(stickInput);
                }
                return true;
            }

            // Each call handles one button, so at most one of these is true: X while held turns
            // one way, B while held turns the other.
            turnLeft = button == Buttons.X && ButtonIsHeld(Buttons.X);
            turnRight = button == Buttons.B && ButtonIsHeld(Buttons.B);

            if (turnLeft ^ turnRight)
            {
                // True when either X or B was newly pressed this frame, not only the button being
                // processed.
                pressed = IsPressed(Buttons.X) || IsPressed(Buttons.B);
                turnDirection = turnLeft ? -1f : 1f;

                stickInput.SetInput(CursorX, CursorY);
                stickInput.Direction = Vector2.UnitX;
                stickInput.IsActive = pressed;
                stickInput.IsDirect = true;
                // Adds ±DigitalSpinRate × FrameTickValue per frame while the button is held, with
                // −1 for X and +1 for B.
                stickInput.InputX += turnDirection * DigitalSpinRate * GameClock.FrameTickValue;
                inputSystem.Bind(stickInput);
            }

            return false;
        }


        /// <summary>
        /// Moves the cursor with the left thumbstick of a standard gamepad.
        /// </summary>
        void ProcessGamePadController(GameTime gameTime)
        {
            if (IsGamepadInput == false)
            {
                return;
            }

            if (IsStandardPad)
            {
                // Stick Y is positive when pushed up while screen Y grows downward, hence the
                // subtraction below. Example: stick (0.5, 0.5) at speed 11 moves the cursor by
                // (+5.5, −5.5).
                Vector2 leftThumbstick = Snapshot.GamePad.ThumbSticks.Left;

                if (leftThumbstick.X != 0f)
                {
                    CursorX = CursorX + leftThumbstick.X * cursorSpeed;
                }

                if (leftThumbstick.Y != 0f)
                {
                    CursorY = CursorY - leftThumbstick.Y * cursorSpeed;
                }
            }

            // Runs even for non-standard pads, so the transform still follows positions set
            // elsewhere.
            UpdateCursorTransform();
        }


        /// <summary>
        /// Recomputes the cursor transformation from its screen position.
        /// </summary>
        void UpdateCursorTransform()
        {
            IInputSource source = inputSystem;
            ISpriteBatch batch = source.GetBatch(ControllingPlayer);
            if (batch == null)
            {
                // Falls back to the primary batch when the player has no batch of its own.
                batch = source.GetPrimaryBatch(ControllingPlayer);
            }

            int index = source.MapIndex((int)ControllingPlayer);
            // Cursor position relative to the batch origin, multiplied by the batch's view matrix.
            // With XNA's row-vector matrices the translation is applied first.
            Matrix translation = Matrix.CreateTranslation(
                CursorX - batch.Origin.X,
                CursorY - batch.Origin.Y,
                0f);
            Matrix view;
            batch.GetMatrix(index, out view);
            CursorTransform = translation * view;

            inputSystem.SetSensitivity(ControllingPlayer, CursorX, CursorY);
        }


        /// <summary>
        /// Read pointer input from the gamepad.
        /// </summary>
        void ProcessPointerInputControllers(GameTime gameTime)
        {
            if (IsGamepadInput == false)
            {
                return;
            }

            Phase phase = Phase.Update;
            if (CustomUpdate != null)
            {
                phase = CustomUpdate(this, gameTime);
                // A hook can veto the whole frame's pointer processing by returning the default
                // Phase.
                if (phase == default(Phase))
                {
                    return;
                }
            }

            // Read gamepad input.
            GamePadState currentState = Snapshot.GamePad;
            GamePadState prevState = Snapshot.PreviousGamePad;

            if (phase != Phase.Update)
            {
                return;
            }

            inputSystem.GetPrimaryBatch(ControllingPlayer);

            Vector2 rightThumbstickDir = currentState.ThumbSticks.Right;
            Vector2 prevRightThumbstickDir = prevState.ThumbSticks.Right;

            Vector2 currentCanvasOffset =
                new Vector2(CursorX,
                            CursorY);

            // Buttons and D-pad are handled only when the source has a current element for this
            // player or reports a button count of -1.
            if (inputSystem.GetCurrent(ControllingPlayer) != null
                || inputSystem.CountButtons(ControllingPlayer) == -1)
            {
                // Process gamepad buttons.
                bool playerHook = ProcessButton(Buttons.A, gameTime);
                // |= evaluates every call, so all four face buttons have their presses and
                // releases reported even after one has returned true.
                playerHook |= ProcessButton(Buttons.B, gameTime);
                playerHook |= ProcessButton(Buttons.X, gameTime);
                playerHook |= ProcessButton(Buttons.Y, gameTime);

                // During a hold the D-pad buttons also get press/release reporting and rotation.
                // The return below then skips D-pad navigation, right-stick stepping and
                // left-stick movement for the frame.
                if (playerHook)
                {
                    ProcessButton(Buttons.DPadDown, gameTime);
                    ProcessButton(Buttons.DPadLeft, gameTime);
                    ProcessButton(Buttons.DPadRight, gameTime);
                    ProcessButton(Buttons.DPadUp, gameTime);
                }

                if (playerHook)
                {
                    return;
                }

                Vector2 dPadValue;
                if (DPadIsDirectionPressed(out dPadValue))
                {
                    IInputSource source = inputSystem;
                    // The D-pad direction is passed with the cursor position. Zeroing lapCount
                    // makes the next right-stick step pick its direction mapping again.
                    source.ReadStick(ControllingPlayer, ref currentCanvasOffset, ref dPadValue);
                    source.Reset(ControllingPlayer);

                    lapCount = 0;

                    if (source.GetStatus(ControllingPlayer) != null)
                    {
                        // Snaps the cursor to the current pad element when the source has a status
                        // for it; otherwise the pad element is cleared.
                        UpdateCursorFromPad();
                    }
                    else
                    {
                        source.SetPad(ControllingPlayer, null);
                    }
                }
            }

            if (IsStandardPad)
            {
                int angularSteps;
                // Turns right-stick rotation since last frame into whole steps and updates
                // angularPosition and lapCount in place.
                LoadState state = StepRotation(rightThumbstickDir,
                                    prevRightThumbstickDir,
                                    ref angularPosition,
                                    ref lapCount,
                                    out angularSteps);

                switch (state)
                {
                    // The stick has just left the dead zone, so the stick reading starts fresh
                    // with the step sign reset.
                    case LoadState.Loading:
                        inputSystem.ReadSticks(ControllingPlayer, ref currentCanvasOffset, ref rightThumbstickDir);
                        inputSystem.Reset(ControllingPlayer);
                        lapCount = 0;
                        break;

                    case LoadState.Loaded:
                        // Each negative step issues ReadAxis with +1 and each positive step
                        // ReadAxis with −1. Because of how StepRotation uses the signal, the first
                        // direction turned after a reset always produces +1 calls.
                        while (angularSteps < 0)
                        {
                            inputSystem.ReadAxis(ControllingPlayer, 1, ref currentCanvasOffset);
                            angularSteps++;
                        }

                        while (angularSteps > 0)
                        {
                            inputSystem.ReadAxis(ControllingPlayer, -1, ref currentCanvasOffset);
                            angularSteps--;
                        }
                        break;

                    case LoadState.Failed:
                        // StepRotation gives Failed when the two directions are exactly parallel
                        // or opposite, including a stick held perfectly still.
                        inputSystem.Reset(ControllingPlayer);
                        break;
                }

                // Any state other than the enum's default value snaps the cursor back onto the
                // current pad element.
                if (state != default(LoadState))
                {
                    UpdateCursorFromPad();
                }
            }

            // Left-stick movement and the transform update run last, after any snapping above.
            ProcessGamePadController(gameTime);
        }

        bool DPadIsDirectionPressed(out Vector2 direction)
        {
            GamePadDPad currentDPad = Snapshot.GamePad.DPad;
            GamePadDPad prevDPad = Snapshot.PreviousGamePad.DPad;

            // Each direction counts only on the frame it goes from released to pressed.
            bool dPadLeft = currentDPad.Left == ButtonState.Pressed
                         && prevDPad.Left == ButtonState.Released;

            bool dPadRight = currentDPad.Right == ButtonState.Pressed
                          && prevDPad.Right == ButtonState.Released;

            bool dPadUp = currentDPad.Up == ButtonState.Pressed
                       && prevDPad.Up == ButtonState.Released;

            bool dPadDown = currentDPad.Down == ButtonState.Pressed
                         && prevDPad.Down == ButtonState.Released;

            bool dPadXPressed = dPadLeft || dPadRight;
            bool dPadYPressed = dPadUp || dPadDown;

            // When both axes are newly pressed together, the axis last pressed on its own wins;
            // initially that is vertical. Example: resetDPad true (left last), Up+Left pressed
            // together gives (−1, 0).
            if (dPadYPressed)
            {
                if (dPadXPressed)
                {
                    dPadYPressed = !resetDPad;
                    dPadXPressed = resetDPad;
                }
                else
                {
                    resetDPad = false;
                }
            }
            else if (dPadXPressed)
            {
                resetDPad = true;
            }

            float dPadValueX0 = (dPadXPressed && dPadLeft) ? -1 : 0;
            float dPadValueX1 = (dPadXPressed && dPadRight) ? 1 : 0;
            float dPadValueY0 = (dPadYPressed && dPadUp) ? 1 : 0;
            float dPadValueY1 = (dPadYPressed && dPadDown) ? -1 : 0;

            // Reports any new press even when the result is zero, as when Left and Right are
            // pressed together: (−1 + 1, 0) = (0, 0).
            bool dPadIsDown = dPadLeft || dPadUp || dPadRight || dPadDown;

            Vector2 dPadValue = new Vector2();
            dPadValue.X = dPadValueX0 + dPadValueX1;
            // Up is +1 and Down −1, matching stick orientation rather than screen Y.
            dPadValue.Y = dPadValueY0 + dPadValueY1;

            direction = dPadValue;

            return dPadIsDown;
        }


        /// <summary>
        /// Moves the cursor onto the point of the current pad element.
        /// </summary>
        void UpdateCursorFromPad()
        {
            InputElement pad = inputSystem.GetPadState(ControllingPlayer);
            if (pad != null)
            {
                Point pt = new Point();
                ISpriteBatch batch = pad.owner;
                // The cursor moves only when the element reports a hit point; the point is
                // relative to the element's owner batch.
                if (pad.HitTest(ref pt))
                {
                    CursorX = pt.X + batch.Origin.X;
                    CursorY = pt.Y + batch.Origin.Y;
                }
            }
        }


        /// <summary>
        /// Measures the signed left-stick turn between two frames. It returns Low when the stick is
        /// centred, Normal when it has just left the dead zone or the dot product falls outside
        /// [−1, 1], and High after adding the angle × 50 to input.InputX and storing the raw,
        /// unnormalised stick as input.Direction.
        /// </summary>
        public static Priority ComputeRotation(
            Vector2 currentPosition,
            Vector2 previousPosition,
            ref StickInput input)
        {
            Vector2 direction = currentPosition;

            if (currentPosition.LengthSquared() > AnalogDeadZoneSquared)
            {
                if (previousPosition.LengthSquared() > AnalogDeadZoneSquared)
                {
                    currentPosition.Normalize();
                    previousPosition.Normalize();

                    float dotProduct = Vector2.Dot(currentPosition, previousPosition);

                    if (dotProduct >= -1f && dotProduct <= 1f)
                    {
                        // Check for whether the direction is +ve or -ve
                        Vector2 crossProduct = new Vector2(-previousPosition.Y, previousPosition.X);

                        float result = Vector2.Dot(currentPosition, crossProduct);
                        float angle = (float)Math.Acos(dotProduct);
                        float angularDelta = result > 0f ? -angle : angle;

                        input.InputX += angularDelta * PlayerMinMovement;
                        input.Direction = direction;

                        return Priority.High;
                    }
                }

                return Priority.Normal;
            }

            return Priority.Low;
        }

        /// <summary>
        /// Returns Cancelled when the stick just re-entered the dead zone, Unloaded while it stays
        /// there, Loading when it just left (with signal reset), Failed for exactly parallel or
        /// opposite directions, and otherwise Loaded after accumulating the signed angle and
        /// extracting whole AnalogSpinRate steps.
        /// </summary>
        public static LoadState StepRotation(
            Vector2 currentPosition,
            Vector2 previousPosition,
            ref float angularPosition,
            ref int signal,
            out int angularPositionPointerDelta)
        {
            angularPositionPointerDelta = 0;

            if (currentPosition.LengthSquared() <= AnalogDeadZoneSquared)
            {
                if (previousPosition.LengthSquared() > AnalogDeadZoneSquared)
                {
                    return LoadState.Cancelled;
                }

                return LoadState.Unloaded;
            }

            if (previousPosition.LengthSquared() <= AnalogDeadZoneSquared)
            {
                signal = 0;
                angularPositionPointerDelta = 0;

                return LoadState.Loading;
            }

            currentPosition.Normalize();
            previousPosition.Normalize();

            float dotProduct = Vector2.Dot(currentPosition, previousPosition);

            // Acos is undefined outside [−1, 1]; the ends are excluded too, so a stick that has
            // not changed direction gives Failed rather than a zero turn.
            if (dotProduct <= -1f || dotProduct >= 1f)
            {
                return LoadState.Failed;
            }

            // Check for whether the direction is +ve or -ve
            Vector2 crossProduct = new Vector2(-previousPosition.Y, previousPosition.X);

            float result = Vector2.Dot(currentPosition, crossProduct);
            float angle = (float)Math.Acos(dotProduct);

            if (result > 0f)
            {
                angularPosition += -angle;
            }
            else
            {
                angularPosition += angle;
            }

            // The first overflow fixes signal to its own direction, so that step is always −1.
            // Example: position 0.5 plus 0.8 gives 1.3, signal becomes 1, delta −1, position 0.2.
            // A later negative overflow with signal 1 then yields +1.
            while (angularPosition > AnalogSpinRate)
            {
                if (signal == 0)
                {
                    signal = 1;
                }

                angularPositionPointerDelta -= signal;
                angularPosition -= AnalogSpinRate;
            }

            // Mirror of the loop above. With signal −1 a negative overflow gives −1 and a positive
            // overflow +1, so direction reversals keep opposite signs.
            while (angularPosition < -AnalogSpinRate)
            {
                if (signal == 0)
                {
                    signal = -1;
                }

                angularPositionPointerDelta += signal;
                angularPosition += AnalogSpinRate;
            }

            return LoadState.Loaded;
        }


        public enum ControlMode
        {
            Absolute = 0,
            Relative = 1
        }


        public enum InputSource
        {
            Primary = 0,
            Secondary = 1
        }


}

}
