using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using FarseerPhysics.Controllers;
using FarseerPhysics.Dynamics;
using FarseerPhysics.DemoBaseXNA.ScreenSystem;
using Daldevio.Engine.Resources;
using Daldevio.LanderApp;
using App.Input;
using Geometry;

namespace Lander
{
    /// <summary>
    /// The game's one session: the renderers and atlases, the world, the screens kept for the whole run, the settings,
    /// storage, scheduling and sound services, the phase and the pause state. A game left in play is saved on Dispose
    /// and resumed when the settings are first loaded.
    /// </summary>
    internal sealed class GameSession : IVisibilityListener, IDisposable
    {
        private const string SavedGameFile = "game.sav";

        public static GameSession Instance;

        public PlayerIndex? optionalPlayer;
        public PlayerIndex activePlayer;
        public GameModes Mode;
        public AABox2 Camera;
        public readonly string SaveDataFolder = "Moonlander";

        private readonly PhaseTracker phases = new PhaseTracker();
        private readonly PhasedDispatcher messageBus = new PhasedDispatcher();
        private readonly JobScheduler scheduler = new JobScheduler();
        private readonly StorageHelper storage = new StorageHelper();
        private readonly ControllerManager controllers = new ControllerManager(4, delegate { });
        private readonly FeedbackPlayer audio = new FeedbackPlayer();
        private readonly Stopwatch tickClock = Stopwatch.StartNew();
        private long tickedMilliseconds;
        private bool isActive;
        private event Action<bool> pauseChanged;
        private event Action<IVisibilityListener> visibilityChanged;

        private SpriteRenderer spriteRenderer;
        private BatchContext primaryTarget;
        private BatchContext secondaryTarget;
        private UpdateContext updateContext;
        private UiSpriteAtlas uiAtlas;
        private LanderSpriteAtlas landerAtlas;
        private HelpSpriteAtlas helpAtlas;
        private BeamPass beamPass;
        private World world;
        private Gravity1DController gravity;
        private ObjectCollection objects;
        private ParticleGrid starField;
        private Texture2D groundTexture;
        private Texture2D surfaceTexture;

        private Settings settings;
        private LanderScreen playScreen;
        private HighScoreScreen highScoreScreen;
        private LanderScreen saveRecord;

        public GameSession()
        {
            Instance = this;
            controllers.SubscribeSignInEvents();
        }

        public PhaseTracker Phases
        {
            get { return phases; }
        }

        /// <summary>
        /// True while play is held by an overlay (the pause menu); a change is reported to the pause handlers.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive == value)
                    return;
                isActive = value;
                if (pauseChanged != null)
                    pauseChanged(value);
            }
        }

        /// <summary>
        /// True while no level is being played (menus, the attract screen, the pause menu).
        /// </summary>
        public bool GetIsPaused()
        {
            return phases.CurrentPhase != PhaseTracker.Phase.Closing;
        }

        public void InitializeRenderers(ScreenManager screenManager)
        {
            GraphicsDevice device = screenManager.GraphicsDevice;
            spriteRenderer = new SpriteRenderer(device);
            primaryTarget = new BatchContext(device, new RenderContext(device));
            secondaryTarget = new BatchContext(device, new RenderContext(device));
            updateContext = new UpdateContext(spriteRenderer);
            beamPass = new BeamPass(primaryTarget);
            uiAtlas = new UiSpriteAtlas();
            uiAtlas.LoadContent(device, screenManager.Game.Content);
        }

        public void LoadContent(ScreenManager screenManager)
        {
            GraphicsDevice device = screenManager.GraphicsDevice;
            ContentManager content = screenManager.Game.Content;
            landerAtlas = new LanderSpriteAtlas();
            landerAtlas.LoadContent(device, content);
            helpAtlas = new HelpSpriteAtlas();
            helpAtlas.LoadContent(device, content);
            world = new World(Vector2.Zero);
            gravity = new Gravity1DController(Vector2.UnitY);
            world.AddController(gravity);
            objects = new ObjectCollection();
        }

        public void LoadTextures(ScreenManager screenManager)
        {
            ContentManager content = screenManager.Game.Content;
            groundTexture = content.Load<Texture2D>("Images/Ground");
            surfaceTexture = content.Load<Texture2D>("Images/Surface");
            starField = new ParticleGrid(primaryTarget, content.Load<SpriteMapResource>("Images/Stars"), 3, 3);
        }

        /// <summary>
        /// Steps the session once a frame: the pad rumble runs on the time since the last tick.
        /// </summary>
        public void Tick()
        {
            // Whole milliseconds only, the rest kept for the next tick: frames shorter than one would otherwise never count.
            int elapsed = (int)(tickClock.ElapsedMilliseconds - tickedMilliseconds);
            tickedMilliseconds += elapsed;
            if (settings != null)
                audio.UpdateVibration(elapsed);
        }

        /// <summary>
        /// Loads the settings once (the first calls start the load and answer false until it is done); a game saved
        /// when the last run was left is then queued for resuming.
        /// </summary>
        public bool EnsureSettingsLoaded()
        {
            if (settings != null)
                return true;
            if (!Settings.TryLoad(out settings))
                return false;
            ResumeSavedGame();
            return true;
        }

        public Settings GetSettings()
        {
            return settings;
        }

        public PhasedDispatcher GetMessageBus()
        {
            return messageBus;
        }

        public JobScheduler GetScheduler()
        {
            return scheduler;
        }

        public StorageHelper GetStorage()
        {
            return storage;
        }

        public ControllerManager GetDelayedAction()
        {
            return controllers;
        }

        public FeedbackPlayer GetAudioManager()
        {
            return audio;
        }

        public LanderScreen GetPlayScreen()
        {
            if (playScreen == null)
                playScreen = new LanderScreen();
            return playScreen;
        }

        public HighScoreScreen GetHighScoreScreen()
        {
            if (highScoreScreen == null)
                highScoreScreen = new HighScoreScreen();
            return highScoreScreen;
        }

        public SpriteRenderer GetRenderContext()
        {
            return spriteRenderer;
        }

        public BatchContext GetPrimaryTarget()
        {
            return primaryTarget;
        }

        public BatchContext GetSecondaryTarget()
        {
            return secondaryTarget;
        }

        public UpdateContext GetUpdateContext()
        {
            return updateContext;
        }

        public UiSpriteAtlas GetUiAtlas()
        {
            return uiAtlas;
        }

        public LanderSpriteAtlas GetLanderAtlas()
        {
            return landerAtlas;
        }

        public HelpSpriteAtlas GetHelpAtlas()
        {
            return helpAtlas;
        }

        public BeamPass GetBeamPass()
        {
            return beamPass;
        }

        public ParticleGrid GetStarField()
        {
            return starField;
        }

        public Texture2D GetGroundTexture()
        {
            return groundTexture;
        }

        public Texture2D GetSurfaceTexture()
        {
            return surfaceTexture;
        }

        public World GetWorld()
        {
            return world;
        }

        public Gravity1DController GetGravityController()
        {
            return gravity;
        }

        public ObjectCollection GetObjects()
        {
            return objects;
        }

        public void AddPauseChangedHandler(Action<bool> handler)
        {
            pauseChanged += handler;
        }

        public void RemovePauseChangedHandler(Action<bool> handler)
        {
            pauseChanged -= handler;
        }

        public void AddVisibilityChangedHandler(Action<IVisibilityListener> handler)
        {
            visibilityChanged += handler;
        }

        public void RemoveVisibilityChangedHandler(Action<IVisibilityListener> handler)
        {
            visibilityChanged -= handler;
        }

        /// <summary>
        /// Sets the play screen whose game is saved when the session ends in play.
        /// </summary>
        public void RegisterSaveRecord(LanderScreen screen)
        {
            saveRecord = screen;
        }

        /// <summary>
        /// Writes the play screen's game and the pads of the world into the saved game.
        /// </summary>
        public void Save(LanderScreen screen, bool final)
        {
            StorageHelper.WaitForGuide();
            try
            {
                using (Stream stream = storage.GetContainer(SaveDataFolder).OpenFile(SavedGameFile, FileMode.Create))
                {
                    screen.Save(stream);
                    List<LandingPad> pads = objects.GetObjects().OfType<LandingPad>().ToList();
                    IntSerializer.Serialize(stream, pads.Count);
                    foreach (LandingPad pad in pads)
                        pad.Serialize(stream);
                }
            }
            finally
            {
                StorageHelper.ReleaseGate();
            }
        }

        public void Dispose()
        {
            PhaseTracker.Phase phase = phases.CurrentPhase;
            bool inPlay = phase == PhaseTracker.Phase.Closing || phase == PhaseTracker.Phase.Running;
            if (saveRecord != null && inPlay && visibilityChanged != null)
                visibilityChanged(this);
            if (playScreen != null)
                playScreen.Dispose();
            audio.Dispose();
        }

        /// <summary>
        /// Reads a saved game into the play screen and the world and asks the play screen to restart from it;
        /// the saved game is emptied so that it is resumed once.
        /// </summary>
        private void ResumeSavedGame()
        {
            StorageHelper.WaitForGuide();
            try
            {
                StorageContainer container = storage.GetContainer(SaveDataFolder);
                if (!container.FileExists(SavedGameFile))
                    return;
                using (Stream stream = container.OpenFile(SavedGameFile, FileMode.Open))
                {
                    if (stream.Length == 0)
                        return;
                    LanderScreen screen = GetPlayScreen();
                    screen.Load(stream);
                    int count;
                    IntSerializer.Deserialize(stream, out count);
                    LandingPadType padType = new LandingPadType();
                    for (int i = 0; i < count; i++)
                        ((LandingPad)padType.Deserialize(stream)).Register();
                    screen.RequestRestart();
                }
                container.OpenFile(SavedGameFile, FileMode.Create).Dispose();
            }
            finally
            {
                StorageHelper.ReleaseGate();
            }
        }
    }

    /// <summary>
    /// Draws the effect beams into the world the play screen draws: Prepare takes the view and projection the world
    /// is drawn with from the primary target, Draw draws the beams with them after the world and its particles.
    /// </summary>
    internal sealed class BeamPass
    {
        private readonly BatchContext target;
        private readonly App.Input.Camera worldCamera = new App.Input.Camera();

        public BeamPass(BatchContext target)
        {
            this.target = target;
        }

        public void Prepare()
        {
            worldCamera.View = target.GetCamera().View;
            worldCamera.Projection = target.GetCamera().Projection;
        }

        public void Draw(GameTime gameTime)
        {
            EffectsManager.DrawBeams(worldCamera);
        }
    }
}
