using UnityEngine;

/**
 * Converts moment-to-moment information, some direct, such as wheel collisions, as
 * well as some indirect, such as rider velocity or total wheel velocity, and calls
 * the appropriate sound actions.
 */
public class BikeSoundController {

	// ========================================= CLASS CONTENT

	// ========== Instance related variables ===============

	Bike bike;
	BikeSound sound;

	// crunch sound
	bool crunchSoundReady = false;

	// Argh!
	bool firstRiderHitGround = false;
	float bikeResetCooldown = 0;
	float timeRiderNotInContact = 0;
	float timeRiderTorsoNotInContact = 0;

	// Bike state sounds
	bool didJump;
	bool didRocket;


	// =============================================================
	/**
	 * Creates a sound controller for the given bike, using the
	 * bike sound of the game sound manager.
	 */
	public BikeSoundController(Bike bike) {
		this.bike = bike;
		this.sound = MonoSingleton<GameSoundManager>.instance.bikeSound;
	}

	/**
	 * Detects wheel collision and triggers wheel and wheel crunch sounds
	 * as appropriate.
	 *
	 * throttling must be true if the player is pressing the acceleration button.
	 */
	public void Update(bool throttling) {
        float dt = Time.deltaTime;
        // After a reset, wheel and crash checks pause for 0.4 s so the respawn contact is not
        // heard as an impact.
        if (bikeResetCooldown > 0) {
            bikeResetCooldown = Mathf.Max(bikeResetCooldown - dt, 0);
            return;
        }
		
		// check wheel collision
		float angVel = 0;
		float maxPenetration = 0;
		bool isTouching = false;
		// Index 0 is the rear wheel and 1 the front; the bike is cast to PlayerBike, so other bike
		// types would throw here.
		for (int i = 0; i < 2; i++) {

			// Find the right wheel
			PlayerBike.Wheel w;
			float wheelStrength;
			if (i == 0) {
				w = ((PlayerBike) bike).rearWheel;
				wheelStrength = bike.dust.rearWheelStrength;
			}
			else {
				w = ((PlayerBike) bike).frontWheel;
				wheelStrength = bike.dust.frontWheelStrength;
			}

			// Check if usable for strength sound
			float inAirTime = w.inAirForTime;
			
			// Take care of max, max and strength
			float angVelAbs = Mathf.Abs(w.angVel);
			// Angular speed saturates at 25 and penetration at 0.015, so full strength needs top
			// spin and 0.3 of the penetration range: 0.6 × 1 × (1 + 1.25 × 0.33) ≈ 0.85 before the
			// cap.
			float angVelAbsPercent = Mathf.Min(angVelAbs / 25f, 1);

			float penetrationAbsPercent = Mathf.Min(w.penetration / 0.015f, 1);

			float wheelStrength2 = 0.6f * angVelAbsPercent * 
								   (1 + 1.25f * penetrationAbsPercent);
			wheelStrength2 = Mathf.Min(wheelStrength2, 1);

			if (angVelAbs > angVel) {
				angVel = angVelAbs;
			}
			
			if (wheelStrength2 > maxPenetration) {
				maxPenetration = wheelStrength2;
			}

			isTouching |= w.inContact;

			// Play wheel crunching sound
			bool hasJustCrashed = false;
			if (wheelStrength >= 1f) {
				hasJustCrashed = true;
			}
			// Being in the air more than 0.4 s arms the crunch, which then fires on the first deep
			// contact and disarms; a dust strength of 1 or more fires it on shallower contact too.
			if (inAirTime > 0.4f) {
				crunchSoundReady = true;
			}
			if (crunchSoundReady  ||  hasJustCrashed) {
				if (penetrationAbsPercent > 0.7f  ||
					(hasJustCrashed  &&  penetrationAbsPercent > 0.2f)) {
					
					// PlayWheelCrunch
					float strength = penetrationAbsPercent;
					sound.PlayWheelCrunch(strength);
					crunchSoundReady = false;
				}
			}

			// Play wheel impacting sound
			if (w.inContact  &&  !bike.hasCrashed) {
				float maxStress = w.maxStress;

				// Stress below 0.016 is ignored; 0.04 and above maps to full strength, so 0.028
				// gives 0.7.
				if (maxStress > 0.016) {
					const float maxStressStrength = 0.04f;

					float strength =
						Mathf.Min(maxStress / maxStressStrength, 1f);

					sound.PlayBikeImpact(strength);
				}
			}
		}

		// Pass state to sound object
		const float MIN_VELOCITY = 15;
		const float MAX_VELOCITY = 75;

		// Angular speed 15 maps to 0 and 75 to 1, so 45 gives 0.5.
		float wheelSpeed = 
			Mathf.Clamp01((angVel - MIN_VELOCITY) / 
			              (MAX_VELOCITY - MIN_VELOCITY));
		
		sound.PlayWheel(isTouching, 
						    maxPenetration,
					        wheelSpeed);


		// update wind
		PlayerBike playerBike = ((PlayerBike) bike);
		float rearInAirTime = playerBike.rearWheel.inAirForTime;
		float frontInAirTime = playerBike.frontWheel.inAirForTime;

		// If on air, high risk of wind sound
		if (rearInAirTime > 0.25f  &&  
			frontInAirTime > 0.25f) {
			float ridervel = bike.riderVelocity.magnitude;

			float strength = Mathf.Min(ridervel / 50f, 1.5f);
			sound.PlayWind(true, strength);
		}

		// Otherwise, there is a chance that the wind sound will still be playing,
		// but this will help silence it.
		else {
			sound.PlayWind(false, 0);
		}
		
        CheckNeedForArghAndCrashSFX(dt);


		// =========== Check bike states =========
        // Bike is jumping
		if (!bike.hasCrashed  &&  bike.isJumping) {
			// The jump plays once on entering the jump state, then waits until the state clears.
			if (!didJump) {
				sound.PlayJump();
				didJump = true;
			}
		}
		else {
			didJump = false;
		}

        // Turbo rocket!
		if (bike.bikeNode.rocketEnabled) {
			if (!didRocket) {
				sound.PlayRocket();
				didRocket = true;
			}
		}
		else {
			didRocket = false;
		}

	}

	private void CheckNeedForArghAndCrashSFX(float dt) {
        // Play crash Sounds
        bool currentRiderTouching = bike.riderIsInContact;
        bool currentRiderTorsoTouching = bike.riderTorsoIsInContact;
        bool playCrashSound = false;
        bool playTorsoCrashSound = false;
        if (currentRiderTouching) {
            // A crash sound needs the rider to have been out of contact for more than 0.4 s, so
            // steady ground contact does not repeat it.
            playCrashSound = timeRiderNotInContact > 0.4f;
            playTorsoCrashSound = timeRiderTorsoNotInContact > 0.4f;

            if (playCrashSound  ||  (playTorsoCrashSound  &&  currentRiderTorsoTouching)) {
                PlayCrashSounds();
            }
        }

        // Restart counter if body hit the ground
        if (playCrashSound  &&  currentRiderTouching) {
            timeRiderNotInContact = 0;
        }
        if (playTorsoCrashSound  &&  currentRiderTorsoTouching) {
            timeRiderTorsoNotInContact = 0;
        }

        // Update timeRiderNotInContact otherwise
        if (!currentRiderTouching) {
            timeRiderNotInContact += dt;
        }

        if (!currentRiderTorsoTouching) {
            timeRiderTorsoNotInContact += dt;
        }
	}

    /**
     * Plays the body hit sound and, if appropriate, the rider's voice
     * when the rider hits the ground.
     */
    void PlayCrashSounds() {
        float velocity = bike.riderVelocity.magnitude;
        // Speeds of 0.04 and above give full strength.
        float argStrength = Mathf.Min(velocity / 0.04f, 1f);
		
        if (bike.riderTorsoIsInContact) {
            sound.PlayBodyTorsoHit(argStrength);
        }
        else {
            sound.PlayBodyLimbHit(argStrength);
        }

        // The first landing after a reset always cries, even at rest.
        if (firstRiderHitGround  ||  velocity > 0.001f) {
            sound.PlayRiderArgh();
        }

        firstRiderHitGround = false;

        timeRiderNotInContact = 0;
    }

	// ======== API methods ==========

    /**
     * Tells the BikeSoundController to stop any crunch sounds and
     * triggers any bike SFX reset logic
     */
	public void BikeReset() {
        // didRocket is not cleared here, so a rocket still enabled through a reset does not replay
        // its sound.
        bikeResetCooldown = 0.4f;
		crunchSoundReady = false;

        this.timeRiderNotInContact = 0;
        this.firstRiderHitGround = true;

        // clear bike state flags
        didJump = false;

        sound.BikeReset();
	}
}
