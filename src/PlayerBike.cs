/*
 * Drives the player's bike on top of the shared Bike base, owning the physics object, rider node,
 * two wheel trackers and sound controller, all created in Awake. UpdateParticles is the
 * per-physics-step path: it copies positions out of the physics and derives velocities by finite
 * difference. It also runs crash handling that damps the rider and resets the bike when it stays
 * crashed or still too long. UpdateGraphics then refreshes sprites from those positions, and
 * Update feeds the engine throttle, brake, wheel and slope data each frame.
 */
using UnityEngine;
using System;

public class PlayerBike : Bike {
    /// <summary>
    /// Tracks one wheel centre between physics steps; penetration is written from outside and read
    /// by inContact and UpdatePosition.
    /// </summary>
    public class Wheel {
        public bool inContact { get { return penetration > 0.0f; } }
        /// <summary>
        /// Seconds since the wheel last reported contact, which stays near zero while it touches.
        /// </summary>
        public float inAirForTime { get { return Time.timeSinceLevelLoad - lostContactAtTime; } }
        public Vector2 pos;
        public Vector2 vel;
        public float angVel;
        public float penetration;
        public float maxStress;
        private float lostContactAtTime = 0.0f; //when did we lose contact?

        /// <summary>
        /// Zeroes velocity so the wheel reports no speed until the next UpdatePosition.
        /// </summary>
        public void ResetPosition(Vector2 pos) {
            this.pos = pos;
            vel = new Vector2();
        }

        /// <summary>
        /// Velocity is the step difference over the fixed time step, so this expects one call per
        /// physics step; with penetration above zero the contact time that inAirForTime measures
        /// from is refreshed.
        /// </summary>
        public void UpdatePosition(Vector2 pos) {
            vel = (pos - this.pos) / Time.fixedDeltaTime;
            this.pos = pos;
            if (penetration > 0.0f) {
                lostContactAtTime = Time.timeSinceLevelLoad;
            }
        }
    }

    public PlayerBikeNode playerBikeNode { get { return (PlayerBikeNode)bikeNode; } }
    public BikeSoundController soundController;

    public Wheel rearWheel { get; private set; }
    public Wheel frontWheel { get; private set; }

    public System.IntPtr physicsPtr = new System.IntPtr(0); //physx state

    public bool turboEnabled;
    public Sprite[] skeletonSprites;

    public BikePhysics physics;
    public ReplayRecorder replayRecorder;

    private const float maxCrashTimeBeforeReset = 60.0f; //limit the time a crashed bike should stick around
    private const float maxThrownOffTimeBeforeCrash = 0.7f; //after losing contact with both wheels for how long do we count as crashed?
    private const float timeToLieStillBeforeReset = 1.7f; //when we crash on the track and want to reset how long should the rider be still before we do it?
    private const float wheelLostTimeBeforeCrash = 2.0f; //after losing contact with wheels for how long do we perform crash? (for reset) shall be same as air crashing
    private const float loseWheelsAfterTime = 1.0f;
    private float riderBeenCrashingForTime; //how long have we been crashed? Used to ensure we dont get stuck
    private float riderBeenLayingStillForTime; //how long has it been since we laid still (when crashed)
    public bool braking;

    public Vector2 lean;

    public bool isEasyMode { get; private set; }
    
    public bool throttling {
        set {
            this.isThrottling = value;
        }
    }

    /// <summary>
    /// A jump means the rear wheel has been airborne over 0.1 s and the front left the ground more
    /// than 0.05 s earlier; e.g. front 0.3 s, rear 0.2 s gives 0.25 &lt; 0.3, true, while rear 0.28
    /// s gives 0.33, false.
    /// </summary>
    public override bool isJumping {
        get {
            float frontWheelInAirTime = this.frontWheel.inAirForTime;
            float rearWheelInAirTime = this.rearWheel.inAirForTime;
            float inAirThreshold = 0.05f;
            if (rearWheelInAirTime > 0.1f && rearWheelInAirTime + inAirThreshold < frontWheelInAirTime) {
                return true;
            }

            return false;
        }
    }

    public override bool isLanding {
        get {
            return this.rearWheel.inContact || this.frontWheel.inContact;
        }
    }
    
	protected override void Awake		() {
		base.Awake();
        this.isReplay = false;
		
        // The skin comes from the local profile; in Gumbler mode part 6 is changed to "bike"
        // before the node is built from it.
        BikeSkin skin = PublicProfile.GetMe().bikeSkin;

        //hacky way to change skin to gumbill skin
        GameSystem.GameMode currentGameMode = MonoSingleton<GameSystem>.instance.gameMode;
        if (currentGameMode == GameSystem.GameMode.Gumbler)
        {
            skin.ChangeParts(6, "bike");
        }

        // Everything the per-step and per-frame methods use is created here, before Start and
        // before any physics step.
        this.physics = new BikePhysics();
        this.bikeNode = new PlayerBikeNode(this, skin);
        this.rearWheel = new PlayerBike.Wheel();
        this.frontWheel = new PlayerBike.Wheel();

        this.soundController = new BikeSoundController(this);
    }

    void Start () {
        if( DebugSettings.instance.showBikeSkeleton ) {
            // Debug only: one small sprite per physics particle index, 48 in all, each with its
            // own copy of the solid-colour material so colours can differ; Debug1 is red, Debug2
            // magenta, the rest green.
            this.skeletonSprites = new Sprite[48];
            for( int i = 0; i < this.skeletonSprites.Length; ++i ) {
                var sprite = Sprite.Create( "Particle " + i, null );

                var material = GameResources.LoadMaterial("Materials/Solid Color");
                material = new Material( material );
                material.renderQueue = (int)GameRenderQueue.DebugOverlay;
                if( i == (int)PhysicsPart.Debug1 ) {
                    material.color = new Color( 1, 0, 0, 1 );
                }
                else if( i == (int)PhysicsPart.Debug2 ) {
                    material.color = new Color( 1, 0, 1, 1 );
                }
                else {
                    material.color = new Color( 0, 1, 0, 1 );
                }
                sprite.renderer.sharedMaterial = material;
                
                sprite.size = new Vector2( 0.05f, 0.05f );
                sprite.ReMesh();
                this.skeletonSprites[ i ] = sprite;
                sprite.transform.parent = this.transform;
            }
        }
    }
    public void UseRocket() {
        MadSkillsPhysics.UseRocket(this);
    }

    /// <summary>
    /// Rebuilds cached state after the physics has been repositioned: positions are read back,
    /// velocities and crash timers zeroed, and the node, engine and sounds reset.
    /// </summary>
    public void ResetBike() {
        this.isThrottling = false;
        this.riderPos = this.physics.GetPosition(PhysicsPart.RiderCenterOfMass);
        this.bikePos = this.physics.GetPosition(PhysicsPart.BikeCenterOfMass);
        this.bikeRotation = 0.0f;
        this.rearWheel.ResetPosition(this.physics.GetPosition(PhysicsPart.RearWheelCenter));
        this.frontWheel.ResetPosition(this.physics.GetPosition(PhysicsPart.FrontWheelCenter));
        this.riderVelocity = Vector3.zero;
        this.riderBeenLayingStillForTime = 0.0f;
        this.riderBeenCrashingForTime = 0.0f;
        this.playerBikeNode.UpdateParticles( this );
        this.engine.Reset();

        soundController.BikeReset();
    }
    
    /// <summary>
    /// Picks a reset spot near the rider's x, restarts the physics 19.5 units left of it, then
    /// tells the game system and the camera.
    /// </summary>
    private void ResetAfterCrash() {
        var gameSystem = MonoSingleton<GameSystem>.instance;
        float safetyMargin = 4.0f;
        float snapToRight = 19.5f;
        Vector2 spot = (Vector2)gameSystem.track.FindGoodResetSpot( this.riderPos.x, safetyMargin, 2.5f );
        MadSkillsPhysics.ResetBike(this, spot.x - snapToRight, spot.y, false);

        gameSystem.ResetBike( this );
        gameSystem.bikeCamera.BikeReset( 0.75f );
    }

    /// <summary>
    /// Called once per physics step; positions are read before the crash checks so velocities
    /// reflect this step.
    /// </summary>
    public void UpdateParticles() {
        LogicSystem logicSystem = MonoSingleton<LogicSystem>.instance;

        this.bikePos = this.physics.GetPosition( PhysicsPart.BikeCenterOfMass );
        var riderPos = this.physics.GetPosition( PhysicsPart.RiderCenterOfMass );
        this.riderVelocity = (riderPos - this.riderPos) / Time.fixedDeltaTime;
        this.riderPos = riderPos;

        if (this.rearWheel != null && this.frontWheel != null) {
            this.rearWheel.UpdatePosition(this.physics.GetPosition(PhysicsPart.RearWheelCenter));
            this.frontWheel.UpdatePosition(this.physics.GetPosition(PhysicsPart.FrontWheelCenter));
        }

        if( this.hasCrashed ) {
            // Crash handling: the rider is damped at 0.99999 every step, which the branches below
            // may override.
            this.riderBeenCrashingForTime += Time.fixedDeltaTime;
            
            MadSkillsPhysics.SetRiderDamp( this, 0.99999f );		//damp extremely hard (hax for crash detection)
            
            if( this.riderBeenCrashingForTime > maxCrashTimeBeforeReset && !logicSystem.crossedFinishLine ) {
                ResetAfterCrash();
            }
            else {
                // Multiplying by dt squared turns velocity into the squared distance moved in one
                // step; below 0.05 the rider counts as still, and 1.7 s of stillness resets the
                // bike unless the finish line was crossed.
                float squaredVelocity = this.riderVelocity.sqrMagnitude * Time.fixedDeltaTime * Time.fixedDeltaTime;
                if( squaredVelocity < 0.05f ) {
                    this.riderBeenLayingStillForTime += Time.fixedDeltaTime;
                    if( this.riderBeenLayingStillForTime > timeToLieStillBeforeReset && !logicSystem.crossedFinishLine ) {
                        //We are most likely lying on the track still and we might not be able to proceed!
                        //reset the bike:
                        ResetAfterCrash();
                    }
                }
                else if (this.riderBeenCrashingForTime > 0.05f && squaredVelocity * Time.fixedDeltaTime > 1.0/12.0) {
                    // After the first 0.05 s of a crash, faster rider movement gets lighter
                    // damping, checked largest first: 0.9899 above 1/12, 0.9999 above 0.05. With
                    // dt 0.02 and 2 units per step, 4 × 0.02 = 0.08 selects 0.9999. The stillness
                    // timer is cleared only in the final branch.
                    MadSkillsPhysics.SetRiderDamp(this, 0.9899f);
                }
                else if (this.riderBeenCrashingForTime > 0.05f && squaredVelocity * Time.fixedDeltaTime > 0.05) {
                    MadSkillsPhysics.SetRiderDamp(this, 0.9999f);
                }
                else {
                    this.riderBeenLayingStillForTime = 0.0f;
                }
            }
        }
        this.playerBikeNode.UpdateParticles( this );
        dust.UpdateWithBike( this, Time.fixedDeltaTime );
    }

    /// <summary>
    /// Refreshes sprites from the current particles, then copies the bike sprite's physics rotation
    /// back into bikeRotation.
    /// </summary>
    public void UpdateGraphics() {
        if( DebugSettings.instance.showBikeSkeleton ) {
            UpdateBikeSkeleton();
        }
        
        playerBikeNode.UpdateGraphics();
        this.bikeRotation = this.playerBikeNode.GetSprite( BikePart.Bike ).physicsRotation;
    }

    /// <summary>
    /// Places each debug sprite at its physics particle, overwrites the arm points with the node's
    /// arm positions, and draws lines offset by the bike's world position.
    /// </summary>
    private void UpdateBikeSkeleton() {
        for( int i = 0; i < skeletonSprites.Length; ++i ) {
            skeletonSprites[ i ].transform.localPosition = (Vector3)this.physics.GetPosition((PhysicsPart)i);
        }
        skeletonSprites[ (int)PhysicsPart.Shoulder ].transform.localPosition = (Vector3)this.playerBikeNode.rightArm.shoulder;
        skeletonSprites[ (int)PhysicsPart.RightElbow ].transform.localPosition = (Vector3)this.playerBikeNode.rightArm.lowerArmElbow;
        skeletonSprites[ (int)PhysicsPart.RightHand ].transform.localPosition = (Vector3)this.playerBikeNode.rightArm.hand;
        skeletonSprites[ (int)PhysicsPart.Shoulder ].transform.localPosition = (Vector3)this.playerBikeNode.leftArm.shoulder;
        skeletonSprites[ (int)PhysicsPart.LeftElbow ].transform.localPosition = (Vector3)this.playerBikeNode.leftArm.lowerArmElbow;
        skeletonSprites[ (int)PhysicsPart.LeftHand ].transform.localPosition = (Vector3)this.playerBikeNode.leftArm.hand;
        
        var pos = this.transform.position;
        DrawSkeletonLine( pos, PhysicsPart.Ass, PhysicsPart.Shoulder );
        DrawSkeletonLine( pos, PhysicsPart.RightKnee, PhysicsPart.Ass );
        DrawSkeletonLine( pos, PhysicsPart.RightFoot, PhysicsPart.RightKnee );
        DrawSkeletonLine( pos, PhysicsPart.RightHand, PhysicsPart.RightElbow );
        DrawSkeletonLine( pos, PhysicsPart.RightElbow, PhysicsPart.Shoulder );
        DrawSkeletonLine( pos, PhysicsPart.FrontWheelCenter, PhysicsPart.FrontWheelEdge );
        DrawSkeletonLine( pos, PhysicsPart.RearWheelCenter, PhysicsPart.RearWheelEdge );
        DrawSkeletonLine( pos, PhysicsPart.RearDamperAttachment, PhysicsPart.Fork );
        DrawSkeletonLine( pos, PhysicsPart.HandleBar, PhysicsPart.FrontWheelCenter );
        DrawSkeletonLine( pos, PhysicsPart.RearDamperAttachment, PhysicsPart.RearWheelCenter );
    }

    private void DrawSkeletonLine( Vector3 pos, PhysicsPart startParticle, PhysicsPart endParticle ) {
        Vector3 start = skeletonSprites[ (int)startParticle ].transform.localPosition;
        Vector3 end = skeletonSprites[ (int)endParticle ].transform.localPosition;
        Debug.DrawLine( pos + start, pos + end, Color.green );
    }
    
    public bool isFrontWheelInContact { get { return this.frontWheel.inContact; } }
    public bool isRearWheelInContact { get { return this.rearWheel.inContact; } }
    public bool isAirborne { get { return !isFrontWheelInContact && !isRearWheelInContact; } }

    protected override void Update () {
        base.Update();

        GameSystem gameSystem = MonoSingleton<GameSystem>.instance;
        if (gameSystem.isPaused) {
            return;
        }

        // Runs only when an engine is attached: upDot is the negated normal x of the track plane
        // under the rear wheel, and overGround is true when the rear wheel has no contact; this
        // uses frame time, unlike the physics-step methods.
        if ((bool)this.engine) {
            var plane = gameSystem.track.GetPlaneAt( this.rearWheel.pos.x );
            float upDot = -plane.normal.x;
            bool overGround = !this.rearWheel.inContact;
            this.engine.UpdateEngine(this, this.isThrottling, braking, overGround, this.hasCrashed, this.rearWheel.angVel, upDot, Time.deltaTime, this.lean.x, this.rearWheel.vel.x);
        }
    }

    /// <summary>
    /// Sprite lookup is delegated to the player node.
    /// </summary>
    public override BikeSprite this[ BikePart part ] {
        get {
            return this.playerBikeNode[ part ];
        }
    }
}
