/*
 * Runs one lander game session as a screen. The constructor hooks session events and takes shared
 * renderers, the physics world and the star field, and LoadContent then sets the sprites, the
 * gravity controller and level 1. Each frame, HandleInput turns gamepad and touch input into
 * thruster, zoom, pause, retry and level-advance decisions. Update steps the ship, the zoom tween,
 * the landing tally and the physics world, then streams terrain chunks around the camera. Draw
 * renders the world with a Y-flipped transform and then draws the screen-space overlay. Save and
 * Load write and read state in one fixed order, and RequestRestart makes the next ResetLevel apply
 * the loaded state.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Controllers;
using Daldevio.Engine.Resources;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using FarseerPhysics.DemoBaseXNA.Components;
using FarseerPhysics.DemoBaseXNA;
using Microsoft.Xna.Framework.GamerServices;
using Daldevio.LanderApp;
using App.Input;
using Geometry;
#endregion

namespace Lander
{
    /// <summary>
    /// A game screen that is also registered with the session as a save record, and can be paused
    /// and disposed. Most of its state is shared between HandleInput, Update and Draw through the
    /// fields below.
    /// </summary>
    internal sealed class LanderScreen : GameScreen, IGameObject, GameObjectType, IPausableScreen, IDemoScreen, IDisposable
    {
        /// <summary>
        /// Added to the zoom bar's left edge in LoadContent, so the knob's range starts 40 pixels
        /// right of where the bar is drawn.
        /// </summary>
        private const int topMargin = 40;

        /// <summary>
        /// Physics world shared with the session; Update steps it only when the screen is unpaused,
        /// uncovered and focused.
        /// </summary>
        public World World;
        /// <summary>
        /// When true, each physics step is exactly 1/FixedStepRate seconds; otherwise the elapsed
        /// frame time is used, capped at 1/MaxStepRate. LoadContent sets it to true.
        /// </summary>
        public bool UseFixedStep;

        private UpdateContext updateContext;
        private SpriteRenderer spriteRenderer;
        private BatchContext primaryTarget;
        private LanderSpriteAtlas backgroundRenderer;
        /// <summary>
        /// Draw renders the explosion sprite only when this is zero or more, and every visible
        /// Update resets it to -1.
        /// </summary>
        private float explosionOffset;
        /// <summary>
        /// Current zoom tween value, copied in Update; Draw also uses it to scale the explosion
        /// sprite.
        /// </summary>
        private float zoomLevel;
        private ShipController Spaceship;
        /// <summary>
        /// Crash state from the previous Update, used to detect changes, and read by HandleInput to
        /// enter the retry branch.
        /// </summary>
        private bool wasCrashed;
        /// <summary>
        /// Set to true whenever the crash state flips, so an input already held at that moment is
        /// ignored; retry needs confirm to be released and then pressed again.
        /// </summary>
        private bool confirmHeld;
        private SpriteItemResource thrustControlSprite;
        private SpriteItemResource rotateLeftSprite;
        private SpriteItemResource rotateRightSprite;
        private SpriteItemResource explosionSprite;
        private SpriteItemResource zoomBarSprite;
        private SpriteItemResource zoomKnobSprite;
        private MenuBase overlay;
        /// <summary>
        /// Snapshot of the session camera centre, taken by RemoveFarChunks and read by
        /// MaintainGroundArea to pick chunk indices.
        /// </summary>
        private Vector2 cameraPosition;
        private TerrainSettings terrainSettings;
        private Texture2D groundTexture;
        private ParticleGrid starField;
        private Gravity1DController Gravity1;
        private ShipHud hud;
        /// <summary>
        /// Starts at 1 in LoadContent and rises by one per advanced level. HandleInput ends the
        /// game after level 20, and after level 2 in trial mode.
        /// </summary>
        private int Level;
        /// <summary>
        /// Set by RequestRestart and consumed by the next ResetLevel, which clears it before
        /// rebuilding terrain.
        /// </summary>
        private bool restartPending;
        /// <summary>
        /// Makes sure the high score is submitted once per landing tally; ResetLevel clears it and
        /// Save writes it.
        /// </summary>
        private bool successRecorded;
        private int zoomStepIndex;
        private PauseMenuScreen pauseMenu;
        private LandingTally tally;
        /// <summary>
        /// Incremented every Draw; its value modulo the explosion sprite's frame count picks the
        /// animation frame.
        /// </summary>
        private int frameCounter;
        /// <summary>
        /// Static, so it counts across all instances: only the first two Draw calls of the process
        /// end with an extra clear to black.
        /// </summary>
        private static int Counter;
        /// <summary>
        /// Filled by Load and applied by RestoreSavedState when a restart is pending.
        /// </summary>
        private SaveData SaveInitials;

        /// <summary>
        /// A rate of 60 gives fixed steps of 1/60 s.
        /// </summary>
        public float FixedStepRate = 60;
        /// <summary>
        /// Caps variable steps: a 50 ms frame gives 0.05 s, which is cut to 1/30 ≈ 0.0333 s.
        /// </summary>
        public float MaxStepRate = 30;

        private Random Random = new Random();
        /// <summary>
        /// Entry 0 follows the left trigger and entry 1 the right trigger; their Progress values
        /// are fed to the ship's thrusters each unpaused Update.
        /// </summary>
        private StateBuffer Thrusters = new StateBuffer(2);
        private ZoomTween zoomTween = default(ZoomTween);
        /// <summary>
        /// Terrain chunks keyed by chunk index along X; MaintainGroundArea keeps the camera's chunk
        /// and its two neighbours present.
        /// </summary>
        private Dictionary<int, TerrainDecal> GroundChunks = new Dictionary<int, TerrainDecal>();

        /// <summary>
        /// Divided by the current zoom to get the camera's target tolerance, so at zoom 0.25 the
        /// tolerance is 4 units and at zoom 2 it is 0.5.
        /// </summary>
        private float CameraTolerance = 1;

        /// <summary>
        /// Pairs a ground-distance threshold with the zoom tween scale to use once the ship is
        /// closer than that threshold.
        /// </summary>
        private struct ZoomStep
        {
            public float Threshold;
            public float Amount;

            public ZoomStep(float threshold, float amount)
            {
                Threshold = threshold;
                Amount = amount;
            }
        }

        /// <summary>
        /// Scanned in order and the first threshold greater than the distance wins. A distance of
        /// 15 skips 10 and matches 20, giving 0.45. At 50 or more nothing matches and Scale keeps
        /// its previous value, so the entries must stay in ascending threshold order.
        /// </summary>
        private ZoomStep[] ZoomSteps = new ZoomStep[]
        {
            new ZoomStep(10, 1.5f),
            new ZoomStep(20, 0.45f),
            new ZoomStep(50, 0.3f),
        };

        /// <summary>
        /// Scratch buffer of six vertices (two triangles), refilled by WriteQuad for each overlay
        /// sprite before it is drawn.
        /// </summary>
        private VertexPositionColorTexture[] quadVertex0 = new VertexPositionColorTexture[6];

        private static Guid screenGuid = new Guid("{DEBA9C6C-D04C-43E1-A05C-1F2C8918EEC9}");
        /// <summary>
        /// Passed to TryGetRandomPoint when a chunk is first enabled, to decide whether it gets a
        /// landing pad.
        /// </summary>
        private static float padChance = 0.9f;
        /// <summary>
        /// With a 1152-pixel reference width, the zoom bar is drawn from x = 1152 - 280 = 872.
        /// </summary>
        private static int zoomBarOffset = 280;
        private static int zoomBarTop = 128;
        private static int hudRight = 416;

        /// <summary>
        /// Subscribes to phase, pause and visibility events, which Dispose removes again. It then
        /// takes the shared render targets and world from the session and builds the ship and its
        /// HUD.
        /// </summary>
        public LanderScreen()
        {
            GameSession session = GameSession.Instance;
            // Dispose removes this handler with a newly created delegate; that works because
            // delegates with the same target and method compare equal.
            session.Phases.PhaseChanged += new Action<PhaseTracker.Phase, PhaseTracker.Phase>(OnPhaseChanged);

            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.Zero;

            session.AddPauseChangedHandler(new Action<bool>(OnPauseChanged));
            session.RegisterSaveRecord(this);
            session.AddVisibilityChangedHandler(new Action<IVisibilityListener>(OnVisibilityChanged));

            primaryTarget = session.GetPrimaryTarget();
            spriteRenderer = session.GetRenderContext();
            updateContext = session.GetUpdateContext();
            starField = session.GetStarField();
            backgroundRenderer = session.GetLanderAtlas();

            World = GameSession.Instance.GetWorld();

            Spaceship = new ShipController(World, backgroundRenderer);
            hud = new ShipHud(Spaceship);

            terrainSettings = new TerrainSettings();
            // MaintainGroundArea measures chunk indices from Origin.X.
            terrainSettings.Origin = new Vector2(10f, -200f);
        }

        public int LevelNumber { get { return Level; } }

        public Guid ScreenGuid { get { return screenGuid; } }
        public bool IsRestartPending { get { return restartPending; } }
        private void OnPauseChanged(bool e) { }

        /// <summary>
        /// Update sets the phase to Closing on every visible frame, and ShowPauseMenu sets it to
        /// Running. Leaving Closing clears the ship and all session objects. Entering Closing from
        /// Running, as when resuming from pause, keeps the difficulty; entering from any other
        /// phase resets it. Either way it makes sure a player index is set, because HandleInput
        /// reads optionalPlayer.Value and that throws when it is empty.
        /// </summary>
        private void OnPhaseChanged(PhaseTracker.Phase previous, PhaseTracker.Phase current)
        {
            if ((previous == PhaseTracker.Phase.Closing) && (current != PhaseTracker.Phase.Closing))
            {
                Spaceship.Clear();
                GameSession.Instance.GetObjects().Clear();
                return;
            }
            if (current == PhaseTracker.Phase.Closing)
            {
                if (previous != PhaseTracker.Phase.Running)
                    ResetDifficulty();
                if (!GameSession.Instance.optionalPlayer.HasValue)
                    GameSession.Instance.optionalPlayer = new PlayerIndex?(GameSession.Instance.activePlayer);
            }
        }

        /// <summary>
        /// Sets the player, applies trial lives and sets the base gravity for the mode: Easy and
        /// Practice -6, Hard -10, Expert -12. Other modes keep the current strength. Gravity1 must
        /// already be assigned, which LoadContent does just before its own call.
        /// </summary>
        private void ResetDifficulty()
        {
            GameSession session = GameSession.Instance;
            session.optionalPlayer = new PlayerIndex?(session.activePlayer);
            hud.ApplyTrialLives();

            switch (session.Mode)
            {
                case GameModes.Easy:
                    Gravity1.Strength = -6;
                    break;
                case GameModes.Hard:
                    Gravity1.Strength = -10;
                    break;
                case GameModes.Expert:
                    Gravity1.Strength = -12;
                    break;
                case GameModes.Practice:
                    Gravity1.Strength = -6;
                    break;
            }
        }

        /// <summary>
        /// After this runs Spaceship is null, so Update, Draw and HandleInput must not run on this
        /// screen again.
        /// </summary>
        public void Dispose()
        {
            Spaceship.Dispose();
            hud.Dispose();

            Spaceship = null;

            GameSession.Instance.RemovePauseChangedHandler(new Action<bool>(OnPauseChanged));
            GameSession.Instance.Phases.PhaseChanged -= new Action<PhaseTracker.Phase, PhaseTracker.Phase>(OnPhaseChanged);
            GameSession.Instance.RemoveVisibilityChangedHandler(new Action<IVisibilityListener>(OnVisibilityChanged));
        }

        public string GetTitle()
        { return "Play!"; }
        public string GetDetails()
        { return "Win!"; }

        public override void LoadContent()
        {
            FrameRateCounter.TextColor = Color.White;

            base.LoadContent();

            // Fixed stepping at 60 Hz is forced here, overriding the field initialisers.
            UseFixedStep = true;
            FixedStepRate = 60;

            GameSession session = GameSession.Instance;

            thrustControlSprite = backgroundRenderer.get_Drawer().GetSpriteItem(19);
            rotateLeftSprite = backgroundRenderer.get_Drawer().GetSpriteItem(16);
            rotateRightSprite = backgroundRenderer.get_Drawer().GetSpriteItem(17);
            explosionSprite = backgroundRenderer.get_Drawer().GetSpriteItem(15);
            zoomBarSprite = backgroundRenderer.get_Drawer().GetSpriteItem(24);
            zoomKnobSprite = backgroundRenderer.get_Drawer().GetSpriteItem(23);

            groundTexture = session.GetGroundTexture();

            // left = 1152 - 280 + 40 = 912, so the zoom knob moves between x = 912 and x = 1152.
            var left = 1152 - zoomBarOffset + topMargin;

            zoomTween.SetRange(left, left + 240f);

            overlay = new TransformMenu(session.GetRenderContext(), 1, (SpriteMapRenderer)backgroundRenderer);

            // The controller is fetched before ResetDifficulty, because that method writes its
            // Strength.
            Gravity1 = GameSession.Instance.GetGravityController();
            ResetDifficulty();

            // Level is set before ResetLevel(false), which does not advance it, so play starts at
            // level 1.
            Level = 1;
            ResetLevel(false);
        }

        /// <summary>
        /// Restarts the ship, camera, terrain, zoom and tally, then either restores a pending save
        /// or, when advanceLevel is true, increases gravity and the level number. It finishes by
        /// telling the HUD the level's parameters.
        /// </summary>
        private void ResetLevel(bool advanceLevel)
        {
            EffectsManager.ResetParticles();
            Spaceship.Restart();

            base.ScreenManager.Camera.TargetPosition = Spaceship.ShipPosition;
            base.ScreenManager.Camera.Position = Spaceship.ShipPosition;

            // The flag is cleared before any further work, so one RequestRestart is applied to
            // only one reset.
            bool restored = restartPending;
            restartPending = false;

            if (restored)
            {
                // A failed restore turns into a level advance. RestoreSavedState has already
                // copied Level and gravity from the save, so saved level 3 becomes level 4, with
                // gravity one mode step past the saved strength.
                restored = RestoreSavedState();
                if (!restored)
                    advanceLevel = true;
            }
            // Session objects such as landing pads are reset only on a fresh level; a restored
            // level keeps them.
            if (!restored)
                GameSession.Instance.GetObjects().Reset();

            RemoveFarChunks();
            ScaleScreen();
            successRecorded = false;

            if (tally != null)
            {
                tally.Dispose();
                tally = null;
            }

            MusicPlayer.Play("gameplay_song1", true);

            // Gravity is negative, so subtracting makes it stronger. Expert goes -12, -14, -16 and
            // then stays at -16 because of the clamp; Hard goes -10, -11.5, -13, -14.5, -16.
            if ((!restored) && (advanceLevel))
            {
                switch (GameSession.Instance.Mode)
                {
                    case GameModes.Easy:
                        Gravity1.Strength -= 1;
                        break;
                    case GameModes.Hard:
                        Gravity1.Strength -= 1.5f;
                        break;
                    case GameModes.Expert:
                        Gravity1.Strength -= 2;
                        break;
                    case GameModes.Practice:
                        Gravity1.Strength -= 0.5f;
                        break;
                }
                if (Gravity1.Strength < -16)
                    Gravity1.Strength = -16;
                Level++;
            }
            LevelInfo levelInfo = new LevelInfo();
            // Burn rates are multiplied by 100 before they are passed to the HUD.
            levelInfo.SideBurnRate = Spaceship.sideBurnRate * 100f;
            levelInfo.MainBurnRate = Spaceship.mainBurnRate * 100f;
            levelInfo.Gravity = Gravity1.Strength;
            levelInfo.Level = Level;

            hud.OnLevelStarted(levelInfo);
        }

        /// <summary>
        /// Sets the camera's zoom range to 0.25..2, starts at the fully zoomed-out 0.25, resets the
        /// zoom tween and snaps the camera to the ship. Update maps the tween's 0..1 value onto
        /// this range.
        /// </summary>
        private void ScaleScreen()
        {
            float maxZoom = 0.25f;
            float minZoom = 2;

            base.ScreenManager.Camera.MinZoom = maxZoom;
            base.ScreenManager.Camera.MaxZoom = minZoom;
            base.ScreenManager.Camera.Zoom = maxZoom;

            base.ScreenManager.Camera.MoveRate = new Vector2(5, 5);
            base.ScreenManager.Camera.MinPosition = new Vector2(-10000, -10000);
            base.ScreenManager.Camera.MaxPosition = new Vector2(10000, 10000);
            base.ScreenManager.Camera.TargetPositionTolerance = new Vector2(0, 0);
            base.ScreenManager.Camera.SmoothingSpeed = 0.5f;

            zoomTween.ResetDefaults();
            base.ScreenManager.Camera.Position = Spaceship.ShipPosition;
        }

        /// <summary>
        /// Snapshots the camera centre, then disposes at most one chunk: the first chunk in
        /// dictionary enumeration order whose IsExpired() is false. Its entry is removed under the
        /// chunk's Priority() key. Removal happens after the loop because changing a Dictionary
        /// inside its own foreach throws. MaintainGroundArea then recreates any missing neighbour.
        /// </summary>
        public void RemoveFarChunks()
        {
            cameraPosition = GameSession.Instance.Camera.Center;

            int removedKey = int.MaxValue;
            bool found = false;
            foreach (TerrainDecal chunk in GroundChunks.Values)
            {
                if (!chunk.IsExpired() && !found)
                {
                    removedKey = chunk.Priority();
                    found = true;
                    chunk.Dispose();
                }
            }
            if (found)
                GroundChunks.Remove(removedKey);

            MaintainGroundArea();
        }

        /// <summary>
        /// Picks the camera's chunk index and makes sure that chunk and its two neighbours exist
        /// and are enabled, placing at most one pad per chunk. Every one of the three chunks is
        /// refreshed on each call.
        /// </summary>
        private void MaintainGroundArea()
        {
            // The int cast truncates toward zero. With a width of 100, camera X = 250 gives (250 -
            // 10) / 100 = 2.4, so chunk 2. Camera X = -50 gives -0.6, which truncates to 0 and is
            // then decremented to -1 by the next check.
            var minChunk = (int)((cameraPosition.X - terrainSettings.Origin.X) / terrainSettings.Width);

            if (cameraPosition.X < 0)
                minChunk--;

            for (int i = minChunk - 1; i <= minChunk + 1; i++)
            {
                TerrainDecal chunk;
                if (!GroundChunks.TryGetValue(i, out chunk))
                {
                    // A new chunk is only stored on this pass; pad placement waits for a later
                    // call, once the chunk reports IsBuilt.
                    var newChunk = new TerrainDecal(primaryTarget, GameSession.Instance.GetGroundTexture(), World, terrainSettings, i, i);
                    GroundChunks[i] = newChunk;

                    if (restartPending)
                        newChunk.IsEnabled = true;
                }
                else if (chunk.IsBuilt && !chunk.IsEnabled)
                {
                    // If a landing pad with this chunk's id already exists, for example one kept
                    // through a restore, the chunk is enabled without adding a second pad.
                    foreach (ISceneNode node in GameSession.Instance.GetObjects().GetObjects())
                    {
                        LandingPad existingPad = node as LandingPad;
                        if (existingPad == null)
                            continue;
                        if (existingPad.PadId() == i)
                        {
                            chunk.IsEnabled = true;
                            break;
                        }
                    }
                    if (!chunk.IsEnabled)
                    {
                        Vector2 padPosition;
                        if (chunk.TryGetRandomPoint(Random, padChance, out padPosition))
                        {
                            LandingPad pad = new LandingPad(World, backgroundRenderer, padPosition, i);
                            GameSession.Instance.GetObjects().Add(pad);
                        }
                        // The chunk is enabled even when no pad point was found, so pad placement
                        // is tried only once per chunk.
                        chunk.IsEnabled = true;
                    }
                }
                GroundChunks[i].Refresh();
            }
        }

        /// <summary>
        /// Any touch not in the Invalid state counts, so a finger resting on the screen reads as
        /// pressed on every frame. The A button counts only on a new press. The crash retry path
        /// relies on confirmHeld to turn this into a single press.
        /// </summary>
        private bool IsConfirmPressed(InputHelper input)
        {
            TouchCollection touches = TouchPanel.GetState();
            foreach (TouchLocation touch in touches)
            {
                if (touch.State != TouchLocationState.Invalid)
                    return true;
            }
            if (input.IsNewButtonPress(Buttons.A))
                return true;
            return false;
        }

        /// <summary>
        /// Setting IsActive makes Update treat the game as paused until Resume, Quit or TryAgain
        /// clears it. Setting the phase to Running means the next visible Update's switch to
        /// Closing keeps the current difficulty.
        /// </summary>
        public void ShowPauseMenu()
        {
            pauseMenu = new PauseMenuScreen(this);
            GameSession.Instance.IsActive = true;
            GameSession.Instance.GetAudioManager().StartPulse();
            GameSession.Instance.Phases.CurrentPhase = PhaseTracker.Phase.Running;
            base.ScreenManager.AddScreen(pauseMenu, GameSession.Instance.optionalPlayer);
        }

        /// <summary>
        /// Reads session.optionalPlayer.Value, so a player index must already be set. Input is
        /// handled in priority order: pause, then the landing tally, then a crash or timeout, and
        /// only then flight controls.
        /// </summary>
        public override void HandleInput(InputHelper input)
        {
            GameSession session = GameSession.Instance;

            input.DefaultPlayerIndex = session.optionalPlayer.Value;
            input.ExclusivePlayerIndex = new PlayerIndex?(session.optionalPlayer.Value);

            // A missing gamepad for the active player opens the pause menu just as the Back button
            // does.
            bool noGamePad = !input.GamePadWasConnected[(int)session.optionalPlayer.Value];

            PlayerIndex playerIndex;
            if (noGamePad ||
                input.IsNewButtonPress(Buttons.Back, session.optionalPlayer, out playerIndex))
            {
                ShowPauseMenu();
                return;
            }

            // While a tally exists, all flight input is ignored and the view zooms fully out. Once
            // the tally has finished, the score is submitted once, and confirm either ends a trial
            // at level 2, ends the game after level 20, or advances to the next level.
            if (tally != null)
            {
                zoomTween.Target = 1f;
                if (tally.IsFinished())
                {
                    if (!successRecorded)
                    {
                        session.GetHighScoreScreen().Submit(hud.GetScore(), false);
                        successRecorded = true;
                        MusicPlayer.Play("success_song1", true);
                    }
                    if (IsConfirmPressed(input))
                    {
                        if (Guide.IsTrialMode && Level == 2)
                        {
                            MessageBoxScreen menu = new MessageBoxScreen("Thank you for trying out MoonLander!\nWe hope you like it.\n\nThe full version includes all difficulty modes, persistent high scores and 6 ships per game.");
                            menu.CreateStartButton();
                            base.ScreenManager.AddScreen(menu, session.optionalPlayer);
                            EndGame();
                            return;
                        }
                        if (Level == 20)
                        {
                            ScoreScreen scoreScreen = new ScoreScreen(hud.GetScore());
                            base.ScreenManager.AddScreen(scoreScreen, session.optionalPlayer);
                            EndGame();
                            return;
                        }
                        ResetLevel(true);
                    }
                }
                return;
            }

            // After a crash or slow timeout, input waits until IsCrashTimeout. Then a fresh
            // confirm uses up one ship: with ShipCount at 0 it becomes -1 and the game ends,
            // otherwise the same level restarts.
            if (wasCrashed || Spaceship.IsSlowTimeout)
            {
                if (Spaceship.IsCrashTimeout)
                {
                    bool pressed = IsConfirmPressed(input);
                    if (!confirmHeld && pressed)
                    {
                        hud.ShipCount--;
                        if (hud.ShipCount < 0)
                        {
                            EndGame();
                            return;
                        }
                        ResetLevel(false);
                        return;
                    }
                    confirmHeld = pressed;
                }
                return;
            }

            // Distance-based zoom scaling changes only while the zoom tween is not running.
            if (zoomTween.IsExpired)
            {
                for (int i = 0; i < ZoomSteps.Length; i++)
                {
                    ZoomStep step = ZoomSteps[i];
                    if (Spaceship.nearestGroundDistance < step.Threshold)
                    {
                        zoomStepIndex = i;
                        zoomTween.Scale = step.Amount;
                        break;
                    }
                }
            }

            if (input.GamePadWasConnected[(int)session.optionalPlayer.Value])
            {
                var gp = input.CurrentGamePadState;

                var leftTrigger = Easing.FilterTrigger(gp.Triggers.Left);
                var rightTrigger = Easing.FilterTrigger(gp.Triggers.Right);

                Thrusters.States[0].Progress = leftTrigger;
                Thrusters.States[1].Progress = rightTrigger;

                // A trigger at 0.25 gives 400 × 0.75 = 300; a fully pulled trigger gives 0.
                Thrusters.States[0].Unused = 400 * (1f - leftTrigger);
                Thrusters.States[1].Unused = 400 * (1f - rightTrigger);

                // The stick axis is negated, so pushing the stick fully right gives a balance of
                // -1.
                Spaceship.thrustBalance = -gp.ThumbSticks.Left.X;

                if (input.IsNewButtonPress(Buttons.A))
                {
                    if (Spaceship.CanOverdrive)
                    {
                        Spaceship.StartOverdrive();
                    }
                }
                // The bound is checked before each 0.1 step, so repeated presses stop once Target
                // reaches the end of 0..1.
                if ((input.IsNewButtonPress(Buttons.LeftShoulder)) && (zoomTween.Target > 0))
                {
                    zoomTween.Target -= 0.1f;
                }
                if ((input.IsNewButtonPress(Buttons.RightShoulder)) && (zoomTween.Target < 1))
                {
                    zoomTween.Target += 0.1f;
                }

                base.ScreenManager.Camera.MoveRate = new Vector2(5, 5);
                base.ScreenManager.Camera.MinPosition = new Vector2(-10000, -10000);
                base.ScreenManager.Camera.MaxPosition = new Vector2(10000, 10000);
            }
            // Tolerance shrinks as zoom grows, so the camera follows the ship more tightly when
            // zoomed in.
            base.ScreenManager.Camera.TargetPositionTolerance = new Vector2(CameraTolerance / base.ScreenManager.Camera.Zoom,
                CameraTolerance / base.ScreenManager.Camera.Zoom);
        }

        public bool CanTryAgain()
        {
            return hud.ShipCount > 0;
        }

        /// <summary>
        /// Clearing IsActive is what unpauses Update.
        /// </summary>
        public void Resume()
        {
            GameSession.Instance.IsActive = false;
            pauseMenu = null;
        }

        public void CancelPause()
        {
            Resume();
        }

        public void Quit()
        {
            GameSession.Instance.IsActive = false;
            pauseMenu = null;
            EndGame();
        }

        /// <summary>
        /// Submits the score with true, where the tally path uses false, then stops HUD audio and
        /// exits the screen.
        /// </summary>
        private void EndGame()
        {
            GameSession.Instance.GetHighScoreScreen().Submit(hud.GetScore(), true);
            hud.StopAudio();
            base.ExitScreen();
        }

        /// <summary>
        /// Uses up one ship and restarts the current level without advancing it or checking the
        /// ship count.
        /// </summary>
        public void TryAgain()
        {
            GameSession.Instance.IsActive = false;
            pauseMenu = null;
            hud.ShipCount--;
            ResetLevel(false);
        }

        /// <summary>
        /// Visible-frame work covers phase, tally, zoom, ship stepping and crash music. The physics
        /// step needs the screen unpaused and both uncovered and focused. Afterwards the camera is
        /// snapped to the ship, and thruster positions, the session camera, terrain and stars are
        /// updated.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            bool visible;
            // A covered screen is never visible. When another screen has focus, this one still
            // counts as visible only while the game window itself is inactive.
            if (coveredByOtherScreen)
                visible = false;
            else if (otherScreenHasFocus)
                visible = !base.ScreenManager.Game.IsActive;
            else
                visible = true;

            GameSession session = GameSession.Instance;
            // Paused means the pause menu has set IsActive, or the system Guide is showing.
            bool paused = session.IsActive || Guide.IsVisible;

            if (visible)
            {
                session.Phases.CurrentPhase = PhaseTracker.Phase.Closing;
                Thrusters.States[0].IsActive = Thrusters.States[1].IsActive = false;
                explosionOffset = -1f;

                if (Spaceship.IsStillLanded)
                {
                    // The tally is created only on the first still-landed frame, with the
                    // remaining reserve and main fuel as its two lines.
                    if (tally == null)
                    {
                        MusicPlayer.StopMusic();
                        tally = new LandingTally(hud, 2);
                        tally.Add("Air", (int)Spaceship.ReserveFuel, 1f);
                        tally.Add("Fuel", (int)Spaceship.MainFuel, 1f);
                    }
                    tally.Update(gameTime);
                }

                zoomTween.Advance(gameTime);
                float minZoom = base.ScreenManager.Camera.MinZoom;
                float maxZoom = base.ScreenManager.Camera.MaxZoom;
                zoomLevel = zoomTween.Current;
                // Linear map from tween value to camera zoom: with MinZoom 0.25 and MaxZoom 2, a
                // value of 0.5 gives 1.75 × 0.5 + 0.25 = 1.125.
                float zoom = (maxZoom - minZoom) * zoomLevel + minZoom;
                base.ScreenManager.Camera.Zoom = zoom;

                if (!paused)
                {
                    Thrusters.States[0].Update(gameTime);
                    Thrusters.States[1].Update(gameTime);
                    Spaceship.SetThrusterInput(0, Thrusters.States[0].Progress);
                    Spaceship.SetThrusterInput(1, Thrusters.States[1].Progress);
                    Spaceship.Step();
                }

                bool crashed = Spaceship.IsCrashed;
                // Acts only when the crash state changes, so crash music starts once per crash and
                // confirmHeld is armed only at that moment.
                if (crashed != wasCrashed)
                {
                    wasCrashed = crashed;
                    confirmHeld = true;
                    if (!crashed)
                        MusicPlayer.Play("gameplay_song1", true);
                    else
                        MusicPlayer.Play("crashed_song1", true, 1f);
                }

                base.ScreenManager.Camera.TargetPosition = Spaceship.ShipPosition;
                Spaceship.UpdateThrusterSounds();
                hud.Update(gameTime);
            }

            if (!paused)
            {
                if (!coveredByOtherScreen && !otherScreenHasFocus)
                {
                    if (World != null)
                    {
                        if (UseFixedStep)
                        {
                            World.Step(1f / FixedStepRate);
                        }
                        else
                            World.Step(Math.Min((float)gameTime.ElapsedGameTime.TotalMilliseconds * .001f, (1f / MaxStepRate)));
                    }
                }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Snapping both target and position after base.Update overrides the camera's
            // smoothing, so the view stays locked on the ship.
            base.ScreenManager.Camera.TargetPosition = Spaceship.ShipPosition;
            base.ScreenManager.Camera.Position = Spaceship.ShipPosition;

            if (visible || !paused)
            {
                for (int i = 0; i < 2; i++)
                {
                    Thrusters.States[i].Position = Spaceship.GetThrusterWorldPoint(i);
                }

                session.Camera.Center = base.ScreenManager.Camera.Position;
                // Each axis takes the inverse of the combined view and projection scale. That is
                // the world distance covering one clip-space unit, which is half the visible width
                // and height, given that clip space spans -1..1.
                session.Camera.Extents = new Vector2(1f / (Camera2D.View.M11 * Camera2D.Projection.M11),
                    1f / (Camera2D.View.M22 * Camera2D.Projection.M22));

                // Runs after the session camera is updated, so the terrain chunks follow this
                // frame's camera centre.
                RemoveFarChunks();
                starField.Push(Spaceship.ShipPosition);
            }
        }

        /// <summary>
        /// First pass: world-space terrain, stars, screen content, session objects and ship, then
        /// particles and the beam pass. Second pass: a pixel-space overlay with depth testing off,
        /// drawing the zoom bar, knob, explosion, HUD and either the tally or the menu layer. The
        /// original depth-stencil state is restored at the end.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            RenderContext effect = (RenderContext)primaryTarget.GetCamera();
            effect.Projection = Camera2D.Projection;
            effect.View = Camera2D.View;
            effect.Apply();
            effect.Time = gameTime;

            updateContext.Time = gameTime;

            // The -1 on M22 flips Y, so world Y points up on screen.
            Matrix transformedMatrix = Matrix.Identity;
            transformedMatrix.M11 = 1;
            transformedMatrix.M22 = -1;
            transformedMatrix.M33 = 1; //This is the magic! This will transform from Cartesian space to Screen space.

            spriteRenderer.Begin(effect, ref transformedMatrix);
            GameSession.Instance.GetBeamPass().Prepare();
            primaryTarget.GraphicsDevice.Clear(Color.Black);

            foreach (TerrainDecal gc in GroundChunks.Values)
            {
                gc.Render();
            }

            starField.Draw();
            base.Draw(gameTime);

            // Session objects are added as children of the shared update context for the world
            // pass and removed again once the overlay pass begins.
            GameSession.Instance.GetObjects().AddChild(updateContext);
            Spaceship.AddChild(updateContext);
            spriteRenderer.End();

            frameCounter++;
            EffectsManager.DrawParticles(primaryTarget);
            GameSession.Instance.GetBeamPass().Draw(gameTime);

            RenderContext overlayEffect = (RenderContext)GameSession.Instance.GetSecondaryTarget().GetCamera();
            // Pixel coordinates with the origin at the top left and Y pointing down, so M22 goes
            // back to 1 for the overlay.
            overlayEffect.Projection = Matrix.CreateOrthographicOffCenter(0, base.ScreenManager.GraphicsDevice.Viewport.Width,
                base.ScreenManager.GraphicsDevice.Viewport.Height, 0, 0, 1);
            overlayEffect.View = Matrix.Identity;
            overlayEffect.Apply();
            transformedMatrix.M22 = 1;

            var state = spriteRenderer.DepthStencilState;
            spriteRenderer.DepthStencilState = DepthStencilState.None;
            spriteRenderer.Begin(overlayEffect, ref transformedMatrix);

            GameSession.Instance.GetObjects().RemoveChild(updateContext);

            Matrix coloff = Matrix.Identity;
            Color color = Color.White;
            coloff = Matrix.Identity;
            coloff.Translation = new Vector3(1152 - zoomBarOffset + zoomBarSprite.Rectangles[0].Width / 2, zoomBarTop, 0);
            // Alpha runs from 55 at a Decay of 0 to 255 at a Decay of 1.
            color.A = (byte)(zoomTween.Decay * 200f + 55);

            SpriteRenderer.WriteQuad(backgroundRenderer.get_MapResource().SpriteMap, zoomBarSprite, 0, 0, 0, ref coloff, color, 0,
                quadVertex0);
            backgroundRenderer.DrawNormalMapped(spriteRenderer, quadVertex0);

            // The knob's X comes from the tween position, which lies within the 912..1152 range
            // set in LoadContent.
            var knobX = zoomTween.Position;
            coloff = Matrix.CreateTranslation(new Vector3(knobX, zoomBarTop, 0));
            SpriteRenderer.WriteQuad(backgroundRenderer.get_MapResource().SpriteMap, zoomKnobSprite, 0, 0, 0, ref coloff, color, 0,
                quadVertex0);
            backgroundRenderer.DrawNormalMapped(spriteRenderer, quadVertex0);

            if (explosionOffset >= 0)
            {
                // The explosion scale runs from 0.5 when fully zoomed out to 1 at a zoom value of
                // 1.
                coloff = Matrix.CreateScale(zoomLevel * 0.5f + 0.5f);
                coloff.Translation = new Vector3(explosionOffset, zoomBarTop, 0);
                SpriteRenderer.WriteQuad(backgroundRenderer.get_MapResource().SpriteMap, explosionSprite,
                    frameCounter % explosionSprite.FrameCount, 0, 0, ref coloff, color, 0, quadVertex0);
                backgroundRenderer.DrawNormalMapped(spriteRenderer, quadVertex0);
            }

            hud.Draw(gameTime);

            // While the game is unpaused and a tally exists, the sprite batch is ended before the
            // tally draws itself, and the menu layer is skipped.
            if (!GameSession.Instance.IsActive && tally != null)
            {
                spriteRenderer.End();
                tally.Draw(gameTime);
            }
            else
            {
                overlay.DrawLayer(PlayerIndex.One, 0, base.ScreenManager.GraphicsDevice, gameTime);
                overlay.Bounds = new Rectangle(0, 0, 800, 480);
            }

            spriteRenderer.End();
            spriteRenderer.DepthStencilState = state;

            if (Counter < 2)
            {
                primaryTarget.GraphicsDevice.Clear(Color.Black);
                Counter++;
            }
        }

        /// <summary>
        /// Reads fifteen values in exactly the order Save writes them. The values only go into
        /// SaveInitials; nothing takes effect until a pending restart reaches RestoreSavedState.
        /// </summary>
        public IGameObject Load(Stream fileStream)
        {
            IntSerializer.Deserialize(fileStream, out SaveInitials.Difficulty);
            IntSerializer.Deserialize(fileStream, out SaveInitials.Level);
            IntSerializer.Deserialize(fileStream, ref SaveInitials.Strength);
            StreamVectorExtensions.ReadVector2(fileStream, out SaveInitials.Position);
            StreamVectorExtensions.ReadVector2(fileStream, out SaveInitials.Velocity);
            IntSerializer.Deserialize(fileStream, ref SaveInitials.Rotation);
            IntSerializer.Deserialize(fileStream, ref SaveInitials.AngularVelocity);
            IntSerializer.Deserialize(fileStream, ref SaveInitials.ReserveFuel);
            IntSerializer.Deserialize(fileStream, ref SaveInitials.MainFuel);
            IntSerializer.Deserialize(fileStream, ref SaveInitials.SideBurnRate);
            IntSerializer.Deserialize(fileStream, ref SaveInitials.MainBurnRate);
            StreamVectorExtensions.ReadBounds(fileStream, out SaveInitials.CameraState);
            IntSerializer.Deserialize(fileStream, out SaveInitials.ShipsLeft);
            IntSerializer.Deserialize(fileStream, out SaveInitials.ShipsUsed);
            IntSerializer.Deserialize(fileStream, ref SaveInitials.IsTrial);

            return this;
        }
        /// <summary>
        /// The write order is the file format. Changing the order or type of one value shifts every
        /// later read in Load.
        /// </summary>
        public void Save(Stream fileStream)
        {
            IntSerializer.Serialize(fileStream, (int)GameSession.Instance.Mode);
            IntSerializer.Serialize(fileStream, Level);
            IntSerializer.Serialize(fileStream, Gravity1.Strength);
            StreamVectorExtensions.WriteVector2(fileStream, Spaceship.ShipPosition);
            StreamVectorExtensions.WriteVector2(fileStream, Spaceship.ShipLinearVelocity);
            IntSerializer.Serialize(fileStream, Spaceship.ShipRotation);
            IntSerializer.Serialize(fileStream, Spaceship.ShipAngularVelocity);
            IntSerializer.Serialize(fileStream, Spaceship.ReserveFuel);
            IntSerializer.Serialize(fileStream, Spaceship.MainFuel);
            IntSerializer.Serialize(fileStream, Spaceship.sideBurnRate);
            IntSerializer.Serialize(fileStream, Spaceship.mainBurnRate);
            StreamVectorExtensions.WriteBounds(fileStream, GameSession.Instance.Camera);
            IntSerializer.Serialize(fileStream, hud.ShipCount);
            // The score is written into the slot that Load reads as ShipsUsed, and
            // RestoreSavedState applies it through ApplyScoreQuiet.
            IntSerializer.Serialize(fileStream, hud.GetScore());
            // This is read back as IsTrial, so a save made after the landing score was recorded
            // restores as a level advance instead of a mid-flight resume.
            IntSerializer.Serialize(fileStream, successRecorded);
        }

        /// <summary>
        /// Takes effect on the next ResetLevel call, from LoadContent, a level advance, a crash
        /// retry or TryAgain.
        /// </summary>
        public void RequestRestart()
        {
            restartPending = true;
        }

        /// <summary>
        /// Ship counts, score, level, mode and gravity are always restored, and the phase is set to
        /// Closing. When the IsTrial slot is true it returns false before touching ship or camera
        /// state, and ResetLevel then advances a level. Otherwise it restores the ship's motion,
        /// fuel and burn rates and the camera bounds, then snaps the camera.
        /// </summary>
        private bool RestoreSavedState()
        {
            GameSession session = GameSession.Instance;

            hud.ShipCount = SaveInitials.ShipsLeft;
            hud.ApplyScoreQuiet(SaveInitials.ShipsUsed);
            Level = SaveInitials.Level;
            session.Mode = (GameModes)SaveInitials.Difficulty;
            Gravity1.Strength = SaveInitials.Strength;
            session.Phases.SetPhaseSilently(PhaseTracker.Phase.Closing);

            if (SaveInitials.IsTrial)
                return false;

            Spaceship.ShipPosition = SaveInitials.Position;
            Spaceship.ShipLinearVelocity = SaveInitials.Velocity;
            Spaceship.ShipRotation = SaveInitials.Rotation;
            Spaceship.ShipAngularVelocity = SaveInitials.AngularVelocity;
            Spaceship.ReserveFuel = SaveInitials.ReserveFuel;
            Spaceship.MainFuel = SaveInitials.MainFuel;
            Spaceship.sideBurnRate = SaveInitials.SideBurnRate;
            Spaceship.mainBurnRate = SaveInitials.MainBurnRate;
            session.Camera = SaveInitials.CameraState;

            base.ScreenManager.Camera.TargetPosition = Spaceship.ShipPosition;
            base.ScreenManager.Camera.Position = Spaceship.ShipPosition;
            return true;
        }

        /// <summary>
        /// Passes this screen, which the constructor registered as a save record, to the listener
        /// with false.
        /// </summary>
        private void OnVisibilityChanged(IVisibilityListener listener)
        {
            listener.Save(this, false);
        }

        public bool IsTallyFinished
        {
            get
            {
                // False while no tally exists, meaning the ship has not yet landed and stayed down
                // this level.
                if (tally != null)
                    return tally.IsFinished();
                return false;
            }
        }

        /// <summary>
        /// Holds the values Load reads, in the order it reads them. The stream layout is set by the
        /// Load and Save calls, not by this field order.
        /// </summary>
        private struct SaveData
        {
            public int Difficulty;
            public int Level;
            public float Strength;
            public Vector2 Position;
            public Vector2 Velocity;
            public float Rotation;
            public float AngularVelocity;
            public float ReserveFuel;
            public float MainFuel;
            public float SideBurnRate;
            public float MainBurnRate;
            public AABox2 CameraState;
            public int ShipsLeft;
            public int ShipsUsed;
            public bool IsTrial;
        }
    }
}
