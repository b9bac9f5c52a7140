/*
 * Flies a physics-based lander ship: it builds one dynamic Farseer body from a hull compound
 * polygon plus two light foot fixture sets, and each Step applies per-thruster force and torque,
 * burns fuel and counts the frames the ship sits still on a landing pad. Collision and separation
 * callbacks count foot contacts on pads and compare the body's speed with a mode-dependent limit
 * to decide between a soft touch and a crash. Step reads whatever SetThrusterInput last stored in
 * the thrust and torque arrays, and Crash only flags the body for disabling, which Step applies on
 * its next call. UpdateThrusterSounds maps thrust onto slots of a sound emitter pool, AddChild
 * draws the sprite from the body transform, and FindNearestGround ray-casts against static
 * fixtures to measure ground distances. The listener hears about resets, crashes, reserve
 * depletion and disposal.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

using Daldevio.Engine.Resources;
using App.Input;
using ScalarMath = Geometry.ScalarMath;

namespace Lander
{
    public sealed class ShipController : IGameObject, ISceneNode, IGameComponent2, IDisposable
    {
        /// <summary>
        /// Slot indices into the nine-slot _audioQueue. The thruster slots are addressed as
        /// SoundSlotThrusterBase plus thruster index 0 or 1, which is why the base and the left
        /// slot share the value 5.
        /// </summary>
        private const int SoundSlotAttitude = 0;
        private const int SoundSlotReserved1 = 1;
        private const int SoundSlotReserved2 = 2;
        private const int SoundSlotMainThrust = 3;
        private const int SoundSlotSustainedThrust = 4;
        private const int SoundSlotThrusterBase = 5;
        private const int SoundSlotLeftThruster = 5;
        private const int SoundSlotRightThruster = 6;
        private const int SoundSlotCrash = 7;
        private const int SoundSlotImpact = 8;
        private const int SoundSlotCount = 9;
        /// <summary>
        /// Bit flags written to Fixture.UserBits, so the collision callbacks can tell hull fixtures
        /// from left and right foot fixtures with a bitwise test.
        /// </summary>
        private const int BodyBit = 1;
        private const int LeftFootBit = 2;
        private const int RightFootBit = 4;

        /// <summary>
        /// Frames left before another impact sound may play. PlayImpactSound sets it to 3 and Step
        /// decrements it every frame, so it keeps falling below zero while nothing hits.
        /// </summary>
        int _impactSoundCooldown;

        /// <summary>
        /// All three lists hang off one body, and element 0 of the hull list is the handle used
        /// everywhere to reach that body.
        /// </summary>
        List<Fixture> _shipBodyFixtureList;
        List<Fixture> _shipFootLeftFixtureList;
        List<Fixture> _shipFootRightFixtureList;

        int _shipSpriteItemResourceIdx;
        LanderSpriteAtlas _screen;
        /// <summary>
        /// Added to both thruster torque values in SetThrusterInput; any nonzero value also keeps
        /// the attitude sound playing.
        /// </summary>
        public float thrustBalance;

        /// <summary>
        /// Scratch results written by ClippedRayDistanceFunc; FindNearestGround clears _rayHit
        /// before each ray cast.
        /// </summary>
        bool _rayHit;
        Vector2 _rayHitPos;
        Vector2 _groundHitPos;
        Vector2 _closestHit;
        /// <summary>
        /// Distance straight down to static ground, updated only when the downward ray hits.
        /// nearestGroundDistance is the minimum over all rays and stays float.MaxValue when none
        /// hit.
        /// </summary>
        public float groundDistance;
        public float nearestGroundDistance;

        /// <summary>
        /// Both fuel tanks use a 0..100 scale, kept in range by the MainFuel and ReserveFuel
        /// setters.
        /// </summary>
        float _mainFuel;
        float _reserveFuel;
        bool _reserveDepleted;
        bool _fuelEmpty;
        /// <summary>
        /// Counts Closing-phase frames spent with fuel empty; once it passes 150, IsSlowTimeout
        /// turns true.
        /// </summary>
        int _freeFlyingFrameCounter;
        bool _recentlyCutout;
        bool _goodLandingLandingConfirmed;
        int _numLeftFootContacts;
        int _numRightFootContacts;
        /// <summary>
        /// Consecutive stable frames with both feet on a pad, capped at 50, when the landing is
        /// confirmed.
        /// </summary>
        int _qualifiedLandingFrameCount;
        /// <summary>
        /// Charges by one per frame up to OverdriveMeterFrames while overdrive is off and drains by
        /// ten per frame while it is on, so a full meter of 600 lasts 60 frames.
        /// </summary>
        int _overdriveMeter;
        bool _overdriveActive;
        bool _destructed;
        int _shipImpactFrameCount;
        /// <summary>
        /// Set by Crash so that Step disables the body on its next call rather than inside the
        /// collision callback.
        /// </summary>
        bool _bodiesNeedUpdate;

        SoundEmitterPool _audioQueue = new SoundEmitterPool(SoundSlotCount);
        /// <summary>
        /// Per-thruster arrays: index 0 is the left thruster and index 1 the right. The thrust
        /// vectors are local +Y, turned into world directions each frame.
        /// </summary>
        Vector2[] _thrusterLoc = new Vector2[2];
        Vector2[] _thrustVector = new Vector2[2];
        float[] _thrusterTorque = new float[2];
        float[] _thrustLevel = new float[2];

        float _enginePower = 60f;
        float _engineTorque = 500f;
        float _attitudeControllerFullVelocity = 1f;
        float _cutoutDrag = 0.1f;
        float _stableAngularVelocityDrag = 0.4f;
        public IShipListener listener = DetachedShipListener.Instance;
        public float mainBurnRate = 0.05f;
        public float sideBurnRate = 0.04f;

        VertexPositionColorTexture[] _shadowVerts = new VertexPositionColorTexture[6];
        NodeLink<ISceneNode> _nodeLink = NodeLink<ISceneNode>.Create();
        /// <summary>
        /// Ray end offsets relative to the ship: left, lower left, lower right and right, each 100
        /// units out. FindNearestGround adds them to ShipPosition.
        /// </summary>
        Vector2[] _rayCastData = new Vector2[] {
            new Vector2(-100f, 0),
            new Vector2(-100f,-100f),
            new Vector2(100f,-100f),
            new Vector2(100,0),
        };

        public ShipController(World w, LanderSpriteAtlas s)
        {
            _screen = s;

            // The hull gets density 1. The foot lists loaded below attach to this same body, so
            // the body must exist before LoadFixtureHelper runs.
            _shipBodyFixtureList = FixtureFactory.CreateCompoundPolygon(w, _screen.get_MapResource().GetRigidBody("ShipBody").VertexLists, 1f);
            Body shipBody = _shipBodyFixtureList[0].Body;
            shipBody.BodyType = BodyType.Dynamic;

            LoadFixtureHelper(out _shipFootLeftFixtureList, "ShipFootLeft_C", LeftFootBit);
            LoadFixtureHelper(out _shipFootRightFixtureList, "ShipFootRight_C", RightFootBit);

            _shipSpriteItemResourceIdx = _screen.get_Drawer().GetSpriteIndex(14);

            SpriteItemResource res = _screen.get_MapResource().SpriteItems[_shipSpriteItemResourceIdx];
            // Turns sprite-pixel locator coordinates into world units, so the sprite's width spans
            // 10.5 units; a 210-pixel-wide sprite gives 0.05. AddChild uses the same factor when
            // drawing.
            float scale = 10.5f / res.SourceWidth;
            _thrusterLoc[0] = _screen.get_MapResource().GetLocator("thrust_l").Location[0] * scale;
            _thrusterLoc[1] = _screen.get_MapResource().GetLocator("thrust_r").Location[0] * scale;
            // Y is negated to move sprite coordinates into the physics frame; AddChild reverses
            // this by drawing at -position.Y.
            _thrusterLoc[0].Y *= -1;
            _thrusterLoc[1].Y *= -1;

            _thrustVector[0] = new Vector2(0.0f, 1.0f);
            _thrustVector[1] = new Vector2(0.0f, 1.0f);

            foreach (Fixture f in _shipBodyFixtureList)
            {
                // Hull fixtures get no OnSeparation handler, so only the foot fixtures take part
                // in decrementing pad contact counts.
                f.OnCollision = this.OnCollisionHandler;
                f.UserData = this;
                f.UserBits = BodyBit;
            }
            // Removed again in Dispose.
            GameSession.Instance.AddPauseChangedHandler(this.OnPauseChanged);
        }

        private static float DefaultShipMaxLandingSpeed = 50f;
        private static int OverdriveMeterFrames = 600;
        private static float OverdriveThrust = 2f;

        public Vector2 ShipPosition
        {
            get { return this._shipBodyFixtureList[0].Body.Position; }
            set { this._shipBodyFixtureList[0].Body.Position = value; }
        }

        public float ShipRotation
        {
            get { return this._shipBodyFixtureList[0].Body.Rotation; }
            set { this._shipBodyFixtureList[0].Body.Rotation = value; }
        }

        public Vector2 ShipLinearVelocity
        {
            get { return this._shipBodyFixtureList[0].Body.LinearVelocity; }
            set { this._shipBodyFixtureList[0].Body.LinearVelocity = value; }
        }

        public float ShipAngularVelocity
        {
            get { return this._shipBodyFixtureList[0].Body.AngularVelocity; }
            set { this._shipBodyFixtureList[0].Body.AngularVelocity = value; }
        }

        public bool ShipIgnoreGravity
        {
            get { return this._shipBodyFixtureList[0].Body.IgnoreGravity; }
            set { this._shipBodyFixtureList[0].Body.IgnoreGravity = value; }
        }

        /// <summary>
        /// Clamps to 0..100; for example, setting -3 stores 0 and setting 130 stores 100.
        /// </summary>
        public float MainFuel
        {
            get { return _mainFuel; }
            set
            {
                if (value < 0)
                {
                    _mainFuel = 0;
                }
                else
                {
                    if (value > 100f)
                    {
                        _mainFuel = 100f;
                    }
                    else
                    {
                        _mainFuel = value;
                    }
                }
            }
        }

        public float ReserveFuel
        {
            get { return _reserveFuel; }
            set
            {
                if (value < 0)
                {
                    _reserveFuel = 0;
                }
                else
                {
                    if (value > 100f)
                    {
                        _reserveFuel = 100f;
                    }
                    else
                    {
                        _reserveFuel = value;
                    }
                }
            }
        }

        public bool IsStillLanded
        {
            get { return this._goodLandingLandingConfirmed; }
        }

        /// <summary>
        /// Runs from 0 to 1 as stable frames go from 0 to 50; 25 frames gives 0.5.
        /// </summary>
        public float StillProgress
        {
            get { return this._qualifiedLandingFrameCount / 50f; }
        }

        public float OverdriveProgress
        {
            get { return (float)this._overdriveMeter / (float)OverdriveMeterFrames; }
        }

        /// <summary>
        /// Only raises the flag. Step drains the meter and clears the flag when the meter hits
        /// zero.
        /// </summary>
        public void StartOverdrive()
        {
            if (this.CanOverdrive)
            {
                _overdriveActive = true;
            }
        }

        public bool CanOverdrive
        {
            // Requires a completely full meter and a ship that is neither destroyed nor out of
            // fuel.
            get { return this.IsFlying && !(this._overdriveMeter < OverdriveMeterFrames); }
        }

        /// <summary>
        /// Pausing zeroes both burn rates, and resuming recomputes them from the level and mode.
        /// </summary>
        void OnPauseChanged(bool paused)
        {
            if (paused)
            {
                this.mainBurnRate = 0f;
                this.sideBurnRate = 0f;
                return;
            }
            ConfigureBurnRates();
        }

        /// <summary>
        /// The level is capped at 20. For example, Hard at level 10 gives main 0.035 + 0.03 = 0.065
        /// and side 0.07 + 0.03 = 0.1, which the final halving turns into 0.0325 and 0.05.
        /// </summary>
        void ConfigureBurnRates()
        {
            float level = GameSession.Instance.GetPlayScreen().LevelNumber;
            if (level > 20f)
            {
                level = 20f;
            }

            switch (GameSession.Instance.Mode)
            {
                case Daldevio.LanderApp.GameModes.Easy:
                    this.mainBurnRate = 0.025f + 0.0015f * level;
                    this.sideBurnRate = 0.07f + 0.0015f * level;
                    break;
                case Daldevio.LanderApp.GameModes.Hard:
                    this.mainBurnRate = 0.035f + 0.003f * level;
                    this.sideBurnRate = 0.07f + 0.003f * level;
                    break;
                case Daldevio.LanderApp.GameModes.Expert:
                    this.mainBurnRate = 0.045f + 0.005f * level;
                    this.sideBurnRate = 0.07f + 0.005f * level;
                    break;
                case Daldevio.LanderApp.GameModes.Practice:
                    this.mainBurnRate = 0.02f + 0.001f * level;
                    this.sideBurnRate = 0.07f + 0.001f * level;
                    break;
            }

            this.sideBurnRate *= 0.5f;
            this.mainBurnRate *= 0.5f;
        }

        /// <summary>
        /// The very low density of 0.0001 lets the feet add next to no mass to the hull body they
        /// join. Only these fixtures get OnSeparation, which keeps the foot contact counters
        /// paired.
        /// </summary>
        void LoadFixtureHelper(out List<Fixture> fixtureList, string compPath, long userBit)
        {
            fixtureList = FixtureFactory.CreateCompoundPolygon(_screen.get_MapResource().GetRigidBody(compPath).VertexLists,
                0.0001f,
                _shipBodyFixtureList[0].Body,
                null);
            foreach (Fixture f in fixtureList)
            {
                f.UserData = this;
                f.OnCollision = this.OnCollisionHandler;
                f.UserBits = userBit;
                f.OnSeparation = this.OnSeparation;
            }
        }

        /// <summary>
        /// Turns the ship body's Enabled flag on or off for every fixture in the hull list.
        /// </summary>
        void SetEngines(bool enabled)
        {
            for (int i = 0; i < _shipBodyFixtureList.Count; ++i)
            {
                _shipBodyFixtureList[i].Body.Enabled = enabled;
            }
        }

        /// <summary>
        /// Re-arms the ship for a new attempt: it re-enables the body, refills both tanks, clears
        /// the crash and landing state, places the ship at a random spot and recomputes burn rates
        /// before notifying the listener.
        /// </summary>
        internal void Restart()
        {
            Body body = _shipBodyFixtureList[0].Body;

            SetEngines(true);
            this._overdriveMeter = 0;
            this._destructed = false;
            this._reserveDepleted = false;
            this._recentlyCutout = false;
            this.ReserveFuel = 100f;
            this.MainFuel = 100f;
            Random random = new Random();
            // random.Next(2000) - 1000 puts X in -1000..999, always at height -50.
            body.Position = new Vector2(random.Next(2000) - 1000, -50);
            // The sign comes from a coin flip and the factor from random.Next(2) + 1, so the
            // starting speed is -400, -200, 200 or 400.
            float sped = random.Next(2) != 0 ? 200 : -200;
            sped *= random.Next(2) + 1;
            body.LinearVelocity = new Vector2(sped, 0);
            body.Rotation = 0f;
            body.IgnoreGravity = false;
            this._audioQueue.ResetAll();
            this._qualifiedLandingFrameCount = 0;
            this._goodLandingLandingConfirmed = false;
            this._freeFlyingFrameCounter = 0;
            this._fuelEmpty = false;
            this.ConfigureBurnRates();
            this.listener.Reset();
        }

        /// <summary>
        /// Runs once per frame in a fixed order: overdrive meter, sound cooldown, deferred body
        /// disable, thrust and fuel, reserve drain, damping, then the landing check.
        /// </summary>
        internal void Step()
        {
            if (!this._overdriveActive)
            {
                this._overdriveMeter++;
                if (this._overdriveMeter > OverdriveMeterFrames)
                {
                    this._overdriveMeter = OverdriveMeterFrames;
                }
            }
            else
            {
                this._overdriveMeter -= 10;
                if (this._overdriveMeter <= 0)
                {
                    this._overdriveMeter = 0;
                    this._overdriveActive = false;
                }
            }

            this._impactSoundCooldown--;

            if (this._bodiesNeedUpdate)
            {
                SetEngines(!this._destructed);
                this._bodiesNeedUpdate = false;
            }

            // After a crash only the frame counter moves, and IsCrashTimeout reads it once it
            // passes 20.
            if (this.IsCrashed)
            {
                this._shipImpactFrameCount++;
                return;
            }

            Body shipBody = this._shipBodyFixtureList[0].Body;
            // Hard-clamps spin to ±0.4 every frame before thrust adds torque.
            shipBody.AngularVelocity = ScalarMath.Clamp(shipBody.AngularVelocity, -this._stableAngularVelocityDrag, this._stableAngularVelocityDrag);

            // Each thruster burns fuel on its own. In overdrive with mainBurnRate 0.0325, each
            // burns 0.065 per frame and the pair burns 0.13, while each thruster's force is 60 × 2
            // = 120 along its world direction.
            if (this.MainFuel > 0f)
            {
                for (int i = 0; i < _thrusterLoc.Length; ++i)
                {
                    Vector2 thrustLocation = this.GetThrusterWorldPoint(i);
                    Vector2 thrustDir = shipBody.GetWorldVector(_thrustVector[i]);
                    float thrustDegree;

                    if (this._overdriveActive) {
                        thrustDegree = OverdriveThrust;
                    }
                    else {
                        thrustDegree = Easing.Ease(this._thrustLevel[i]);
                    }

                    Vector2 force = this._enginePower * thrustDir * thrustDegree;
                    float torque = this._engineTorque * this._thrusterTorque[i];
                    shipBody.ApplyForce(force, thrustLocation);
                    shipBody.ApplyTorque(torque);

                    this.MainFuel -= this.mainBurnRate * thrustDegree;
                }

                if (this.MainFuel <= 0)
                {
                    _fuelEmpty = true;
                }
            }

            // While paused, both tanks are refilled and the empty flag is cleared on every step.
            if (GameSession.Instance.GetIsPaused())
            {
                _fuelEmpty = false;
                this.ReserveFuel = 100f;
                this.MainFuel = 100f;
            }

            // Reserve drains only in the Closing phase and only until the landing is confirmed. At
            // a side rate of 0.05, a full tank lasts 2000 frames, and _reserveDepleted makes the
            // listener hear about it once per Restart.
            if (GameSession.Instance.Phases.CurrentPhase == PhaseTracker.Phase.Closing && !this.IsStillLanded)
            {
                this.ReserveFuel -= this.sideBurnRate;

                if (this.ReserveFuel <= 0)
                {
                    _fuelEmpty = true;
                    if (!this._reserveDepleted)
                    {
                        this._reserveDepleted = true;
                        this.listener.OnAirDepleted(this);
                    }
                }

                if (_fuelEmpty)
                {
                    this._freeFlyingFrameCounter++;
                }
            }
            shipBody.AngularDamping = _attitudeControllerFullVelocity;
            shipBody.LinearDamping = _cutoutDrag;

            // A frame counts as stable when both feet touch a pad, speed is under 0.1 (0.01
            // squared) and spin is under 0.01. Returning here keeps the counter, and any frame
            // that fails the test resets it and the confirmation.
            float velocitySquare = shipBody.LinearVelocity.LengthSquared();
            if (this._numLeftFootContacts > 0
                && this._numRightFootContacts > 0
                && velocitySquare < 0.01f
                && Math.Abs(shipBody.AngularVelocity) < 0.01f)
            {
                if (this._qualifiedLandingFrameCount < 50)
                {
                    // it is stable and feet are down for consecutive frame count.
                    this._qualifiedLandingFrameCount++;
                    if (this._qualifiedLandingFrameCount == 50)
                    {
                        this._goodLandingLandingConfirmed = true;
                    }
                }
                return;
            }

            if (this._qualifiedLandingFrameCount != 0)
            {
                this._qualifiedLandingFrameCount = 0;
                this._goodLandingLandingConfirmed = false;
            }
        }

        /// <summary>
        /// Ray-cast callback: returning -1 skips non-static fixtures, and returning fraction clips
        /// the ray at this hit, so later reports can only be closer and the last stored point is
        /// the nearest.
        /// </summary>
        float ClippedRayDistanceFunc(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            if (fixture.Body.BodyType != BodyType.Static)
            {
                return -1;
            }
            _rayHit = true;
            _rayHitPos = point;

            return fraction;
        }

        bool DestructingMode
        {
            get { return this._destructed; }
        }

        public bool IsFlying
        {
            get { return !this._destructed && !this._fuelEmpty; }
        }

        public bool IsCrashed
        {
            get { return this._destructed; }
        }

        /// <summary>
        /// True 20 frames after a crash, or once the slow free-fall timeout has run out.
        /// </summary>
        public bool IsCrashTimeout
        {
            get { return this._shipImpactFrameCount > 20 || this.IsSlowTimeout; }
        }

        public bool IsSlowTimeout
        {
            get { return this._freeFlyingFrameCounter > 150; }
        }

        /// <summary>
        /// Each thruster slot plays at its own level, placed at the thruster and moving with the
        /// ship's velocity plus an exhaust term of ten times the level pointing opposite the
        /// thrust. A zero or negative level, or an empty tank, silences that slot.
        /// </summary>
        internal void UpdateThrusterSounds()
        {
            if (this.DestructingMode)
            {
                return;
            }

            Body shipBody = this._shipBodyFixtureList[0].Body;
            float maxThrust = 0;

            for (int i = 0; i < _thrusterLoc.Length; ++i)
            {
                Vector2 thrustLocation = GetThrusterWorldPoint(i);
                float depth;
                if (this._overdriveActive) {
                    depth = OverdriveThrust;
                } else {
                    depth = this._thrustLevel[i];
                }

                Vector3 l0 = new Vector3(thrustLocation, 0.0f);
                Vector3 touchV = new Vector3(-shipBody.GetWorldVector(_thrustVector[i]), 0);
                touchV *= depth * 10f;
                touchV += new Vector3(shipBody.LinearVelocity, 0);
                if (depth > 0f && this.MainFuel > 0f)
                {
                    EmitterState d = new EmitterState
                    {
                        Volume = depth,
                        Position = l0,
                        Velocity = touchV,
                    };
                    this._audioQueue.Activate(SoundSlotThrusterBase + i, GamePhase.Running, ref d);
                }
                else
                {
                    this._audioQueue.ResetSlot(SoundSlotThrusterBase + i);
                }
                if (depth > maxThrust)
                {
                    maxThrust = depth;
                }
            }

            // The main and sustained loops take their volumes from the strongest thruster level.
            // dot measures how far the ship's local down axis lines up with its direction of
            // travel, retroThrust is fixed at 1 in overdrive, and the main loop uses the larger of
            // the two requests.
            if (maxThrust > 0 && this.MainFuel > 0)
            {
                Vector2 vertVelo = shipBody.LinearVelocity;
                Vector2 down = -Vector2.UnitY;
                Vector2 thrustDir = shipBody.GetWorldVector(ref down);
                Vector2 nv = vertVelo;
                if (nv != Vector2.Zero)
                {
                    nv.Normalize();
                }
                float dot;
                Vector2.Dot(ref thrustDir, ref nv, out dot);
                float horizVelo = vertVelo.Length();
                float retroThrust = this._overdriveActive ? 1 : (dot + 0.3f) * maxThrust;
                float retroRequest = maxThrust * ScalarMath.InverseLerp(horizVelo, DefaultShipMaxLandingSpeed / 2, 0);
                float thrusterRequest = Easing.Ease(System.Math.Max(retroThrust, retroRequest));

                float sustainedThrust = 0.5f * Easing.Ease(ScalarMath.InverseLerp(maxThrust * horizVelo, 0, DefaultShipMaxLandingSpeed));

                this._audioQueue.Activate(SoundSlotMainThrust, EffectsManager.FxAudio.Thrust1, this.MkAudioData(thrusterRequest));
                this._audioQueue.Activate(SoundSlotSustainedThrust, EffectsManager.FxAudio.Thrust2, this.MkAudioData(sustainedThrust));
            }
            else
            {
                this._audioQueue.ResetSlot(SoundSlotMainThrust);
                this._audioQueue.ResetSlot(SoundSlotSustainedThrust);
            }

            // The attitude hiss plays while a balance offset is set, or while the left torque is
            // positive or the right torque is negative.
            if (this.thrustBalance != 0f || this._thrusterTorque[0] > 0f || this._thrusterTorque[1] < 0f)
            {
                var a = new EmitterState
                {
                    Volume = 0.1f,
                    Position = new Vector3(shipBody.Position, 0),
                    Velocity = new Vector3(shipBody.LinearVelocity, 0)
                };
                this._audioQueue.Activate(SoundSlotAttitude, EffectsManager.FxAudio.Attitude, ref a);
                return;
            }

            this._audioQueue.ResetSlot(SoundSlotAttitude);
        }

        /// <summary>
        /// Builds an emitter at the ship's centre, moving with the ship, at the given volume.
        /// </summary>
        EmitterState MkAudioData(float makeVolume)
        {
            Body shipBody = this._shipBodyFixtureList[0].Body;
            EmitterState d = new EmitterState
            {
                Volume = makeVolume,
                Position = new Vector3(shipBody.Position, 0),
                Velocity = new Vector3(shipBody.LinearVelocity, 0)
            };
            return d;
        }

        /// <summary>
        /// Once the reserve is depleted, this thruster's level and torque are forced to 0 whatever
        /// the input. Otherwise the input is clamped to -1..1.
        /// </summary>
        internal void SetThrusterInput(int thrusterIndex, float inputLevel)
        {
            if (this._reserveDepleted)
            {
                this._thrustLevel[thrusterIndex] = this._thrusterTorque[thrusterIndex] = 0f;
                return;
            }

            if (inputLevel < -1f)
            {
                inputLevel = -1f;
            }
            else if (inputLevel > 1f)
            {
                inputLevel = 1f;
            }

            this._thrustLevel[thrusterIndex] = inputLevel;

            // apply attitude torque control
            float attitude = Easing.Ease(Math.Abs(_thrustLevel[0] - _thrustLevel[1]) * 2.0f);

            inputLevel *= attitude;
            float[] storage = this._thrusterTorque;
            int me = thrusterIndex;
            // The right thruster adds the scaled input to thrustBalance and the left subtracts it,
            // so equal inputs push the two torques in opposite directions.
            if (thrusterIndex != 0)
            {
                storage[me] = this.thrustBalance + inputLevel;
            }
            else
            {
                storage[me] = this.thrustBalance - inputLevel;
            }
        }

        internal Vector2 GetThrusterWorldPoint(int i)
        {
            return _shipBodyFixtureList[0].Body.GetWorldPoint(_thrusterLoc[i]);
        }

        /// <summary>
        /// Allows at most one impact sound every 3 frames, with volume taken from force relative to
        /// maxRequest.
        /// </summary>
        void PlayImpactSound(EffectsManager.FxAudio clip, float force, float maxRequest)
        {
            if (this._impactSoundCooldown > 0)
            {
                return;
            }

            this._impactSoundCooldown = 3;
            float vol = Easing.Ease(ScalarMath.InverseLerp(force, 0f, maxRequest));
            this._audioQueue.Activate(SoundSlotImpact, clip, vol);
        }

        /// <summary>
        /// f1 is read as the ship's fixture and f2 as what it touched. Pad contacts are counted
        /// before the destroyed check so they stay paired with OnSeparation, and returning false
        /// after destruction disables the contact.
        /// </summary>
        bool OnCollisionHandler(Fixture f1, Fixture f2, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            FixedArray2<Vector2> points;
            Vector2 normal;

            bool isLeftFoot = (f1.UserBits & LeftFootBit) != 0;
            bool isRightFoot = (f1.UserBits & RightFootBit) != 0;
            EffectsManager.FxAudio clip;
            bool onPad = f2.Body.UserData is LandingPad;

            if (onPad)
            {
                if (isLeftFoot)
                {
                    this._numLeftFootContacts++;
                }
                else if (isRightFoot)
                {
                    this._numRightFootContacts++;
                }

                clip = EffectsManager.FxAudio.ImpactPad1;
            }
            else {
                clip = EffectsManager.FxAudio.ImpactSoft1;
            }

            if (this._destructed)
            {
                return false;
            }

            Daldevio.LanderApp.GameModes difficultyLevel = GameSession.Instance.Mode;
            if (difficultyLevel == Daldevio.LanderApp.GameModes.Practice)
            {
                difficultyLevel = Daldevio.LanderApp.GameModes.Easy;
            }

            // Practice is scored as Easy. With a mode value of 1, the hull limit is 10 / 2 = 5 and
            // a foot gets 10.
            float goodLandingVelocity = 10f / ((int)difficultyLevel + 1);
            if (isLeftFoot || isRightFoot)
            {
                goodLandingVelocity *= 2;
            }

            // we use linear velocity instead of relative velocity,
            // because the other collider is not usable in this case.
            float impactLinearVelocity = f1.Body.LinearVelocity.Length();

            float scale;
            int pitch;
            if (onPad)
            {
                // For example, impact speed 5 against a limit of 10 gives scale 0.8 and pitch 75.
                scale = 0.6f + impactLinearVelocity / goodLandingVelocity * 0.4f;
                pitch = (int)(50 + impactLinearVelocity / goodLandingVelocity * 50f);
                this.PlayImpactSound(clip, impactLinearVelocity, goodLandingVelocity);
            }
            else
            {
                // Off-pad touches slower than 1 play no sound; faster ones add half the limit to
                // the force, so they sound louder.
                if (impactLinearVelocity > 1f)
                {
                    this.PlayImpactSound(clip, impactLinearVelocity + goodLandingVelocity * 0.5f, goodLandingVelocity);
                }

                scale = 0.7f + impactLinearVelocity / goodLandingVelocity * 0.3f;
                pitch = (int)(60 + impactLinearVelocity / goodLandingVelocity * 100f);
            }

            // Below the limit the touch is soft. Only a left-foot touch pulses the left channel,
            // and hull and right-foot touches both go to the right channel.
            if (impactLinearVelocity < goodLandingVelocity)
            {
                if (isLeftFoot)
                {
                    GameSession.Instance.GetAudioManager().leftPulse.Start(1, scale, pitch, 0.1f);
                }
                else
                {
                    GameSession.Instance.GetAudioManager().rightPulse.Start(1, scale, pitch, 0.1f);
                }
                return true;
            }

            // Practice never crashes, however fast the impact.
            if (GameSession.Instance.Mode == Daldevio.LanderApp.GameModes.Practice)
            {
                return true;
            }

            contact.GetWorldManifold(out normal, out points);
            Crash();

            return true;
        }

        void OnSeparation(Fixture f1, Fixture f2)
        {
            if (!(f2.Body.UserData is LandingPad))
            {
                return;
            }
            bool isLeftFoot = (f1.UserBits & LeftFootBit) != 0;
            bool isRightFoot = (f1.UserBits & RightFootBit) != 0;

            if (isLeftFoot)
            {
                this._numLeftFootContacts--;
            }
            else if (isRightFoot)
            {
                this._numRightFootContacts--;
            }
        }

        /// <summary>
        /// Does nothing while paused or in Practice. Otherwise it silences every slot before
        /// playing the crash slot, restarts the post-crash frame count and notifies the listener.
        /// </summary>
        void Crash()
        {
            if (GameSession.Instance.GetIsPaused()
                || GameSession.Instance.Mode == Daldevio.LanderApp.GameModes.Practice)
            {
                return;
            }

            this._destructed = true;
            this._shipImpactFrameCount = 0;
            this._bodiesNeedUpdate = true;
            Body shipBody = this._shipBodyFixtureList[0].Body;
            this._audioQueue.ResetAll();

            EmitterState a = new EmitterState
            {
                Volume = 1.0f,
                Position = new Vector3(shipBody.Position, 0),
            };
            this._audioQueue.Activate(SoundSlotCrash, GamePhase.Finished, ref a);

            GameSession.Instance.GetAudioManager().StartPulse(2, 1.0f, 1000, 1.0f);
            this.listener.OnCrashed(this);
        }

        /// <summary>
        /// Undoes the constructor's pause subscription and stops all sounds.
        /// </summary>
        public void Dispose()
        {
            this._audioQueue.ResetAll();
            GameSession.Instance.RemovePauseChangedHandler(this.OnPauseChanged);
            this.listener.OnShipDisposed(this);
        }

        public void Clear()
        {
            this._audioQueue.ResetAll();
        }

        public NodeLink<ISceneNode> GetNodeLink()
        {
            return this._nodeLink;
        }

        /// <summary>
        /// Draws nothing after a crash. The world matrix applies scale, then rotation by the
        /// negated body angle, then translation with Y mirrored; DrawTransformed fills _shadowVerts
        /// before DrawNormalMapped renders them.
        /// </summary>
        public void AddChild(UpdateContext context)
        {
            FarseerPhysics.Common.Transform trans;
            if (this.DestructingMode)
            {
                return;
            }
            SpriteRenderer renderer = context.RenderState;

            Body shipBody = this._shipBodyFixtureList[0].Body;
            shipBody.GetTransform(out trans);
            Matrix rotation = Matrix.CreateRotationZ(-shipBody.Rotation);
            Vector2 position = trans.Position;
            SpriteItemResource res = _screen.get_MapResource().SpriteItems[_shipSpriteItemResourceIdx];
            float scale = 10.5f / res.SourceWidth;
            Matrix scalingResult = Matrix.CreateScale(scale);
            Matrix worldAdjustment = scalingResult * rotation;
            worldAdjustment.Translation = new Vector3(position.X, -position.Y, 0);
            this._screen.DrawTransformed(_shipSpriteItemResourceIdx, 0, 0, 0, ref worldAdjustment, Color.White, 0, this._shadowVerts);
            this._screen.DrawNormalMapped(renderer, this._shadowVerts);
        }

        public void RemoveChild(UpdateContext context)
        {
        }

        /// <summary>
        /// Casts the four short rays and then a long downward ray, keeping the shortest hit
        /// distance from any of them in nearestGroundDistance and its point in _closestHit.
        /// </summary>
        internal void FindNearestGround()
        {
            this.nearestGroundDistance = float.MaxValue;

            Vector2[] points = _rayCastData;
            for (int k = 0; k < points.Length; k++)
            {
                this._rayHit = false;
                Vector2 point = ShipPosition + points[k];

                GameSession.Instance.GetWorld().RayCast(new RayCastCallback(this.ClippedRayDistanceFunc),
                    this.ShipPosition, point);

                if (this._rayHit)
                {
                    Vector2 diff = this.ShipPosition - _rayHitPos;
                    float rayDist = diff.Length();

                    if (rayDist < this.nearestGroundDistance)
                    {
                        this.nearestGroundDistance = rayDist;
                        this._closestHit = this._rayHitPos;
                    }
                }
            }

            // The downward ray reaches 1100 units below the ship; if it misses, groundDistance
            // keeps its previous value.
            this._rayHit = false;
            GameSession.Instance.GetWorld().RayCast(
                new RayCastCallback(this.ClippedRayDistanceFunc), this.ShipPosition, ShipPosition - new Vector2(0, 1100f));

            if (this._rayHit)
            {
                this._groundHitPos = _rayHitPos;
                this.groundDistance = (ShipPosition - _rayHitPos).Length();
                if (this.groundDistance < this.nearestGroundDistance)
                {
                    this.nearestGroundDistance = this.groundDistance;
                    this._closestHit = this._rayHitPos;
                }
            }
        }
    }
}
