/*
 * Draws the lander's heads-up display and drives its low-fuel warning sounds, acting as the ship
 * controller's listener. The constructor registers with the controller, subscribes to session
 * phase changes and prebuilds vertex arrays for tick bars, labels and ship icons, so Draw only
 * picks how many ticks to show from the controller's fuel, overdrive and docking values. Update
 * polls the controller to refresh the gravity and altitude text on every seventh call and to start
 * or stop the warning sounds, while the controller calls back on crash, disposal and level start.
 * Scores arrive through UpdateScore or ApplyScoreQuiet, which also decide whether the pulsing
 * new-high label appears. Dispose stops all sounds and removes the phase subscription.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;

using Daldevio.Engine.Resources;
using App.Input;
using SpriteTypes = Lander.LanderSpriteAtlas.SpriteTypes;

namespace Lander
{
    internal sealed class ShipHud : IShipListener, IDisposable
    {
        /// <summary>
        /// Number of ship icon quads prebuilt in the constructor, which caps how many
        /// remaining-ship icons Draw can show.
        /// </summary>
        private const int MAX_SHIPS = 5;
        /// <summary>
        /// Slot indices into the sound pool created with SOUND_SLOTS entries; UpdateWarning uses
        /// slot 6 for the warning sound and the literal slot 5 for the klaxon.
        /// </summary>
        private const int WARNING_SLOT = 6;
        private const int ENGINE_SLOT = 7;
        private const int THRUST_SLOT = 8;
        private const int LANDING_SLOT = 9;
        private const int MUSIC_SLOT = 0;
        private const int SOUND_SLOTS = 10;
        private const float DOCK_BAR_SCALE = 50f;
        private const float DOCK_BAR_HALF = 25f;
        /// <summary>
        /// Number of ticks in each straight bar; GenerateTicks writes four vertices per tick into a
        /// 400-entry array, which holds exactly 100 ticks.
        /// </summary>
        private const int VERTEX_COMPARTMENT = 100;
        /// <summary>
        /// Tick pairs in the docking bar; GenerateMirroredTicks writes eight vertices per pair into
        /// an 800-entry array, so 50 pairs use 400 of them.
        /// </summary>
        private const int CRITICAL_VERTEX_COMPARTMENT = 50;
        private const int TOUCH_SCREEN_POSITION = 4;

        /// <summary>
        /// The new-high label's fourth BuildSpriteVertices argument climbs by STEP per Draw from
        /// MIN and restarts at MIN once it passes MAX: (2.0 - 0.5) / 0.04 = 37.5, so each cycle
        /// lasts 38 draws.
        /// </summary>
        private static float TITLE_NEW_HIGH_STEP = 0.04f;
        private static float TITLE_NEW_HIGH_MIN = 0.5f;
        private static float TITLE_NEW_HIGH_MAX = 2.0f;
        /// <summary>
        /// The overdrive-ready pulse is sin(t) * 0.01 + 0.7, so its value stays between 0.69 and
        /// 0.71 while t advances by DOCK_TICK_INC on each Draw.
        /// </summary>
        private static float WARNING_LERP = 0.01f;
        private static float WARNING_LERP_CENTER = 0.7f;
        private static float DOCK_TICK_INC = 0.05f;

        private TransformMenu _camera;
        private SoundEmitterPool _soundPlayer;
        private EmitterState _emitter;
        private ShipController _manager;

        public int ShipCount;
        private float _warningAlpha;

        private VertexPositionColorTexture[] _airLabel;
        private VertexPositionColorTexture[] _airTicks;
        private VertexPositionColorTexture[] _overdriveReadyLabel;
        private VertexPositionColorTexture[] _overdriveLabel;
        private VertexPositionColorTexture[] _overdriveTicks;
        private VertexPositionColorTexture[] _dockLabel;
        private VertexPositionColorTexture[] _dockTicks;
        private VertexPositionColorTexture[] _fuelLabel;
        private VertexPositionColorTexture[] _fuelTicks;
        private VertexPositionColorTexture[] _shipIcons;
        private VertexPositionColorTexture[] _tapLabel;
        private VertexPositionColorTexture[] _gameOverLabel;
        private VertexPositionColorTexture[] _titleNewHighLabel;

        private RevealingText _scoreItem;
        private RevealingText _shipStatusItem;
        private RevealingText _comboItem;

        private int _startingShips;
        private int _hudTimer;
        private bool _showNewHigh;
        private int _score;
        private float _gravity;
        private int _level;
        private float _titleNewHighAlpha = TITLE_NEW_HIGH_MIN;
        /// <summary>
        /// Phase of the overdrive-ready sine; it starts at WARNING_LERP and grows only while that
        /// label is drawn.
        /// </summary>
        private float _dockedTimer = WARNING_LERP;

        public ShipHud(ShipController controller)
        {
            // Trial mode starts with one ship and full mode with five; ApplyTrialLives repeats
            // this check later.
            _startingShips = Guide.IsTrialMode ? 1 : 5;
            _manager = controller;
            ShipCount = _startingShips;

            // Makes the controller call this object's crash, disposal and level callbacks.
            _manager.listener = this;

            GameSession session = GameSession.Instance;

            _camera = new TransformMenu(
                session.GetRenderContext(),
                1,
                (SpriteMapRenderer)session.GetLanderAtlas());
            _emitter.Volume = 1f;
            _soundPlayer = new SoundEmitterPool(SOUND_SLOTS);

            // Dispose removes this handler; without that call the session keeps referencing this
            // object.
            session.Phases.PhaseChanged += OnPhaseChanged;

            // The overdrive and fuel bars grow right from x 690 and the air bar grows left from x
            // 590 (tick i at 590 - 3i, so tick 99 sits at 293), all 100 ticks deep.
            _overdriveTicks = GenerateTicks(
                690, 
                72, 
                3, 
                SpriteTypes.OverdriveTick, 
                VERTEX_COMPARTMENT
                );
            _airTicks = GenerateTicks(
                590, 
                88,
                -3,
                SpriteTypes.AirTick,
                VERTEX_COMPARTMENT
               );
            _fuelTicks = GenerateTicks(
                690, 
                88,
                3,
                SpriteTypes.FuelTick,
                VERTEX_COMPARTMENT
               );
            // Five ship icons 20 pixels apart from x 600; Draw shows the first ShipCount of them.
            _shipIcons = GenerateTicks(
                600,
                104, 
                20,
                SpriteTypes.ShipIcon, 
                MAX_SHIPS
                );
            _dockLabel = LanderSpriteAtlas.BuildSpriteVertices(
                640,
                200, 
                SpriteTypes.DockLabel
                );
            // Docking ticks fan out from both sides of screen centre 640, starting 90 pixels away
            // and 3 pixels apart.
            _dockTicks = GenerateMirroredTicks(
                90, 
                200, 
                3,
                SpriteTypes.DockTick,
                CRITICAL_VERTEX_COMPARTMENT
               );
            _overdriveReadyLabel = LanderSpriteAtlas.BuildSpriteVertices(
                640, 
                648, 
                SpriteTypes.OverdriveReady
                );
            _overdriveLabel = LanderSpriteAtlas.BuildSpriteVertices(
                640 - 3, 
                76, 
                SpriteTypes.OverdriveLabel
                );
            _airLabel = LanderSpriteAtlas.BuildSpriteVertices(
                640 - 32,
                92, 
                SpriteTypes.AirLabel
               );
            _fuelLabel = LanderSpriteAtlas.BuildSpriteVertices(
                640 + 24,
                92,
                SpriteTypes.FuelLabel
                );
            _tapLabel = LanderSpriteAtlas.BuildSpriteVertices(
                640, 
                556,
                SpriteTypes.Tap
                );
            _gameOverLabel = LanderSpriteAtlas.BuildSpriteVertices(
                640,
                256,
            SpriteTypes.GameOver
                );
            // Built here at y 264, but Draw rebuilds this label at y 448 on every frame it is
            // shown, replacing this copy.
            _titleNewHighLabel = LanderSpriteAtlas.BuildSpriteVertices(
                640 + 170,
                264,
                SpriteTypes.NewHigh,
                _titleNewHighAlpha
            );

            int spriteFont = session.GetLanderAtlas().get_MapResource().GetFontIndex("HUDSmall");

            // The score, ship status and combo text overlays all use the same HUDSmall font index
            // looked up above.
            _scoreItem = ((MenuBase)_camera).AddOverlay(
                0, 
                spriteFont,
                Color.White,
                SOUND_SLOTS, 
                0, 
                0);
            _scoreItem.Position = new Vector2(640, 118);
            _scoreItem.Scale = SortOrder.Descending;

            _shipStatusItem = ((MenuBase)_camera).AddOverlay(
                0,
                spriteFont,
                Color.White,
                64, 
                0, 
                0
                );
            int RIGHT_EDGE = 128;
            _shipStatusItem.Position = new Vector2(RIGHT_EDGE, 104);
            _shipStatusItem.SpaceWidth = 8;

            _comboItem = ((MenuBase)_camera).AddOverlay(
                0, 
                spriteFont,
                Color.White, 
                64, 
                0,
                0
                );
            _comboItem.Position = new Vector2(RIGHT_EDGE, 120);
            _comboItem.SpaceWidth = 8;
        }

        /// <summary>
        /// Builds a bar whose ticks mirror around x 640: pair i puts one quad at 640 + leftX + i *
        /// spacing at vertex offset 8i and one at 640 - (leftX + i * spacing) at offset 8i + 4.
        /// With leftX 90 and spacing 3, pair 0 lands at 730 and 550, pair 1 at 733 and 547.
        /// </summary>
        private VertexPositionColorTexture[] GenerateMirroredTicks(
            int leftX, 
            int y, 
            int spacing, 
            SpriteTypes icon,
            int tickCount)
        {
            VertexPositionColorTexture[] returnVertices =
                new VertexPositionColorTexture[800];
            Matrix color = Matrix.Identity;
            Texture2D spriteMap = GameSession.Instance.GetLanderAtlas().get_MapResource().SpriteMap;
            SpriteItemResource spriteResource =
                GameSession.Instance.GetLanderAtlas().get_Drawer().GetSpriteItem((int)icon);
            var tickColor = new Color(0xff, 0xff, 0xff, 128);
            for (int i = 0; i < tickCount; i++)
            {
                // Unlike GenerateTicks, y is used as given with no 4-pixel shift.
                int rightX = 640 + leftX + i * spacing;
                int leftXLocation = 640 - (leftX + i * spacing);
                SpriteRenderer.WriteQuad(
                    spriteMap,
                    spriteResource,
                    0,
                    rightX,
                    y,
                    ref color,
                    tickColor,
                    i * 8,
                    returnVertices);
                SpriteRenderer.WriteQuad(
                    spriteMap,
                    spriteResource,
                    0,
                    leftXLocation,
                    y,
                    ref color,
                    tickColor,
                    i * 8 + 4,
                    returnVertices);
            }

            return returnVertices;
        }

        /// <summary>
        /// Builds tickCount half-transparent quads in a row, tick i at x = leftX + i * spacing,
        /// each taking four vertices at offset 4i. The whole bar is written once, and Draw reveals
        /// a prefix of it by passing a count.
        /// </summary>
        private VertexPositionColorTexture[] GenerateTicks(
            int leftX,
            int y,
            int spacing,
            SpriteTypes icon,
            int tickCount)
        {
            VertexPositionColorTexture[] returnVertices =
                new VertexPositionColorTexture[400];
            Matrix color = Matrix.Identity;
            Texture2D spriteMap = GameSession.Instance.GetLanderAtlas().get_MapResource().SpriteMap;
            SpriteItemResource spriteResource =
                GameSession.Instance.GetLanderAtlas().get_Drawer().GetSpriteItem((int)icon);
            var tickColor = new Color(0xff, 0xff, 0xff, 128);
            // Every straight bar sits 4 pixels below the y it is given.
            int tickY = 4 + y;
            for (int i = 0; i < tickCount; i++)
            {
                int x = leftX + i * spacing;
                SpriteRenderer.WriteQuad(
                    spriteMap,
                    spriteResource,
                    0,
                    x,
                    tickY,
                    ref color,
                    tickColor,
                    i * 4,
                    returnVertices);
            }

            return returnVertices;
        }

        private void OnPhaseChanged(PhaseTracker.Phase previous, PhaseTracker.Phase current)
        {
            // Passes true for every phase except Closing, so entering Closing is the only phase
            // change that passes false.
            _soundPlayer.SetAllPaused(current != PhaseTracker.Phase.Closing);
        }

        public void Dispose()
        {
            StopAudio();
            GameSession.Instance.Phases.PhaseChanged -= OnPhaseChanged;
        }

        public void StopAudio()
        {
            _soundPlayer.ResetAll();
        }

        /// <summary>
        /// Each call takes a new snapshot of the ship's current position and velocity on the z = 0
        /// plane, so positioned sounds start where the ship is at that moment.
        /// </summary>
        private EmitterState CreateEmitter(float volume)
        {
            Vector2 position = _manager.ShipPosition;
            Vector2 velocity = _manager.ShipLinearVelocity;
            return new EmitterState()
            { 
                Volume = volume,
                Position = new Vector3(position, 0),
                Velocity = new Vector3(velocity, 0)
            };
        }

        private void UpdateInterface()
        {
        }

        /// <summary>
        /// Both alarms key off the lower of the two fuel values. With a minimum of 15, the warning
        /// plays and the klaxon slot is reset; with 8, both play; at 20 or more, both are reset.
        /// </summary>
        private void UpdateWarning()
        {
            float lowest = Math.Min(
                _manager.MainFuel,
                _manager.ReserveFuel
                );
            // A ship that is still landed counts as fully fuelled, so resting on the ground
            // silences both alarms.
            if (_manager.IsStillLanded)
                lowest = 100f;

            if (lowest < 20)
            {
                _soundPlayer.Activate(
                    WARNING_SLOT,
                    EffectsManager.FxAudio.Warning,
                    CreateEmitter(1f)
                    );
            }
            else
            {
                _soundPlayer.ResetSlot(WARNING_SLOT);
            }
            if (lowest < 10)
            {
                // The klaxon uses slot 5, separate from WARNING_SLOT, so both sounds can run at
                // once.
                _soundPlayer.Activate(
                    5,
                    EffectsManager.FxAudio.Klaxon,
                    CreateEmitter(1f)
                    );
            }
            else
            {
                _soundPlayer.ResetSlot(5);
            }
        }

        private void UpdateComboItem()
        {
            // Called before reading groundDistance so the altitude shown is computed for this
            // refresh.
            _manager.FindNearestGround();
            _comboItem.SetText("GRAVITY " + _gravity.ToString("F1") +
                " ALTITUDE " +
                _manager.groundDistance.ToString("F0"));
            // The text is hidden after a crash and whenever the ground is 1000 units or farther
            // away.
            _comboItem.Visible = (!_manager.IsCrashed && _manager.groundDistance < 1000f);
        }

        internal void Update(GameTime gameTime)
        {
            // Post-increment compares the old value, so the combo text refreshes when the timer
            // held 6, which is every seventh call.
            if (_hudTimer++ > 5)
            {
                _hudTimer = 0;
                UpdateComboItem();
            }
            // After a crash no alarms are started or reset here; OnCrashed has already reset all
            // sounds.
            if (!_manager.IsCrashed)
            {
                UpdateWarning();
                UpdateInterface();
            }

            ((MenuBase)_camera).Update(gameTime);
        }

        internal void Draw(GameTime gameTime)
        {
            GameSession session = GameSession.Instance;
            RenderContext gm = (RenderContext)session.GetSecondaryTarget().GetCamera();
            GraphicsDevice device = session.GetSecondaryTarget().GraphicsDevice;
            Matrix identity = Matrix.Identity;
            // The current depth-stencil state is saved and depth testing turned off for the HUD,
            // then restored after End so later scene drawing keeps its own state.
            DepthStencilState depthStencilState =
                session.GetRenderContext().DepthStencilState;
            session.GetRenderContext().DepthStencilState =
                DepthStencilState.None;
            session.GetRenderContext().Begin(gm, ref identity);

            Texture2D texture = GameSession.Instance.GetLanderAtlas().get_MapResource().SpriteMap;
            SpriteRenderer batch = session.GetRenderContext();
            bool showGameOverText = false;
            float dockProgress;
            if (!_manager.IsCrashed)
            {
                // Overdrive progress is scaled by 100 to a tick count, so 0.5 reveals 50 of the
                // 100 prebuilt ticks.
                batch.Draw(
                    texture,
                    null,
                    _overdriveTicks,
                    0,
                    (int)((_manager.OverdriveProgress * 100)));
                // Reserve and main fuel are truncated straight to tick counts, so a value of 100
                // matches the 100 ticks built for each bar.
                batch.Draw(
                    texture,
                    null,
                    _airTicks,
                    0,
                    (int)_manager.ReserveFuel);
                batch.Draw(
                    texture,
                    null,
                    _fuelTicks,
                    0,
                    (int)_manager.MainFuel
                    );
                batch.DrawNormalMapped(
                    texture,
                    null,
                    _overdriveLabel
                );
                batch.DrawNormalMapped(
                    texture,
                    null,
                    _airLabel
                );
                batch.DrawNormalMapped(
                   texture,
                   null,
                   _fuelLabel);
                // The tap prompt appears once the score tally has finished, when the active
                // session reaches the Closing phase, or after the slow-ship timeout.
                showGameOverText =
                    session.GetPlayScreen().IsTallyFinished ||
                    (session.IsActive &&
                    session.Phases.CurrentPhase == PhaseTracker.Phase.Closing) ||
                    _manager.IsSlowTimeout;
                dockProgress = _manager.StillProgress;
                // The docking bar appears only while docking is under way, strictly between 0 and
                // 1.
                if (dockProgress > 0 && dockProgress < 1)
                {
                    batch.Draw(
                        texture,
                        null,
                        _dockTicks,
                        0,
                        (int)((1 - dockProgress) * 2 * DOCK_BAR_SCALE)
                       );
                    batch.DrawNormalMapped(
                        texture,
                        null,
                        _dockLabel
                        );
                }
            }
            else
            {
                // After a crash the prompt follows whether the session is active until the crash
                // timeout, then shows regardless.
                if (!_manager.IsCrashTimeout)
                    showGameOverText = session.IsActive;
                else
                    showGameOverText = true;
            }
            if (showGameOverText)
            {
                batch.DrawNormalMapped(
                    texture,
                    null,
                    _tapLabel);
                // The game-over label needs both no ships left and a crashed ship; the tap prompt
                // alone shows otherwise.
                if (ShipCount == 0)
                {
                    if (_manager.IsCrashed)
                    {
                        batch.DrawNormalMapped(
                            texture,
                            null,
                            _gameOverLabel);
                    }
                }
            }
            else if (!_manager.IsStillLanded && _manager.IsFlying)
            {
                if (_manager.OverdriveProgress >= 1f)
                {
                    float lerp =
                        ((float)Math.Sin(_dockedTimer) * WARNING_LERP) +
                        WARNING_LERP_CENTER;
                    _dockedTimer += DOCK_TICK_INC;
                    // Rebuilt every frame with the pulsing value, replacing the copy the
                    // constructor built at y 648 with one at y 157.
                    _overdriveReadyLabel = LanderSpriteAtlas.BuildSpriteVertices(
                        640,
                        157,
                        SpriteTypes.OverdriveReady,
                        lerp
                        );
                    batch.DrawNormalMapped(
                        texture,
                        null,
                        _overdriveReadyLabel
                        );
                }
            }
            // The label's value is stepped and the label rebuilt on each Draw while a new high
            // score is flagged.
            if (_showNewHigh)
            {
                _titleNewHighAlpha += TITLE_NEW_HIGH_STEP;
                _titleNewHighLabel = LanderSpriteAtlas.BuildSpriteVertices(
                    640 + 170,
                    448,
                    SpriteTypes.NewHigh,
                    _titleNewHighAlpha
                );
                batch.DrawNormalMapped(
                    texture,
                    null,
                    _titleNewHighLabel
                );
                if (_titleNewHighAlpha > TITLE_NEW_HIGH_MAX)
                    _titleNewHighAlpha = TITLE_NEW_HIGH_MIN;
            }

            // With no ships left, no icons are drawn.
            if (ShipCount > 0)
            {
                batch.Draw(
                    texture,
                    null,
                    _shipIcons,
                    0,
                    ShipCount);
            }
            // Overlay text layers are drawn inside the same Begin and End as the sprites above.
            for (int i = 0; i < ((MenuBase)_camera).LayerCount; i++)
            {
                ((MenuBase)_camera).DrawLayer(
                    PlayerIndex.One,
                    i,
                    device,
                    gameTime
                );
            }
            session.GetRenderContext().End();
            session.GetRenderContext().DepthStencilState = depthStencilState;
        }

        public void OnAirDepleted(ShipController controller)
        {
        }

        public void OnCrashed(ShipController controller)
        {
            // Stops every pooled sound on a crash, including any running alarms.
            _soundPlayer.ResetAll();
        }

        /// <summary>
        /// Clears the new-high flag so the label stops drawing until a later UpdateScore sets it
        /// again.
        /// </summary>
        public void Reset()
        {
            _showNewHigh = false;
            _warningAlpha = 1f;
        }

        public void OnShipDisposed(ShipController controller)
        {
            StopAudio();
        }

        /// <summary>
        /// Shows the score only when positive and asks the high-score screen whether it is a new
        /// high, which starts the pulsing label in Draw.
        /// </summary>
        public void UpdateScore(int score)
        {
            _score = score;
            _scoreItem.SetText(score.ToString("F0"));
            _scoreItem.Visible = score > 0;
            _showNewHigh = GameSession.Instance.GetHighScoreScreen().IsNewHighScore(score);
        }

        /// <summary>
        /// Same display update as UpdateScore, but always clears the new-high flag without asking
        /// the high-score screen.
        /// </summary>
        public void ApplyScoreQuiet(int score)
        {
            _score = score;
            _scoreItem.SetText(score.ToString("F0"));
            _scoreItem.Visible = score > 0;
            _showNewHigh = false;
        }

        public int GetScore()
        {
            return _score;
        }

        /// <summary>
        /// Routes through UpdateScore, so setting a score also recomputes the new-high flag.
        /// </summary>
        public void SetScore(int score)
        {
            UpdateScore(score);
        }

        public void OnLevelStarted(LevelInfo levelInfo)
        {
            _level = levelInfo.Level;
            
            // Gravity is kept as a magnitude, so -1.62 appears as "GRAVITY 1.6" in the combo text.
            _gravity = Math.Abs(levelInfo.Gravity);
            // Produces the uppercased mode name followed by the level, such as " LEVEL 3".
            _shipStatusItem.SetText(GameSession.Instance.Mode.ToString().ToUpper() +
                " LEVEL " +
                levelInfo.Level.ToString());
        }

        /// <summary>
        /// Rereads trial mode to reset the ship count and zeroes the score through SetScore.
        /// </summary>
        internal void ApplyTrialLives()
        {
            _startingShips = Guide.IsTrialMode ? 1 : 5;
            ShipCount = _startingShips;
            SetScore(0);
        }
    }

}
