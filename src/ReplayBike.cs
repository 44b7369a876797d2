/*
 * Drives a bike from recorded replay data instead of live physics. Static loaders build a Replay
 * from a file, a zip archive or a stream, then instantiate the replay bike prefab and attach a
 * ReplayBikeNode for its sprites. Each step, LoadFrame advances the replay and copies its middle
 * frame into the shared Bike state fields. UpdateGraphics then poses the sprites from that same
 * frame, and UpdateReplay feeds the dust effect. Crash flags in consecutive frames decide when the
 * bike is reset mid-replay.
 */
using System;
using System.IO;
using UnityEngine;

public class ReplayBike : Bike {
	
	public Replay				replay;
	
	
	/// <summary>
	/// Casts the base bikeNode, which LoadReplay sets to a ReplayBikeNode.
	/// </summary>
	public new ReplayBikeNode	replayBikeNode {
		get { return (ReplayBikeNode)bikeNode; }
	}
	
	
	// Static functions:
	

	public static ReplayBike LoadFromFile(string replayFile, PlayerBikeNode playerNode) {

        Replay replay = new Replay();
		
		if (!replay.LoadFromFile(replayFile))
			return null;

		// No skin is passed, so the node uses the replay's own skin unless playerNode supplies
		// one.
		return LoadReplay(replay, null, playerNode);
	}

	public static ReplayBike LoadFromZipFile(string zip, string replayFile, BikeSkin skin = null) {

        Replay replay = new Replay();

        if (!replay.LoadFromZipFile(zip, replayFile))
            return null;

        // With no caller skin, looks in the same archive for an entry named after the replay plus
        // ".skin". If that entry is missing or unreadable, skin stays null and LoadReplay falls
        // back to the skin stored in the replay.
        if (skin == null) {
            using (FileStream zipStream = File.OpenRead(zip)) {
                using (MemoryStream skinStream = new MemoryStream()) {
                    bool unpacked = ZipUtil.UnpackFile(replayFile + ".skin", zipStream, skinStream);
                    // Rewinds so BikeSkin parses the unpacked bytes from the start.
                    skinStream.Seek(0, SeekOrigin.Begin);
                    if (unpacked) {
                        try {
                            skin = new BikeSkin(new MutableDictionary(skinStream));
                        }
                        catch (Exception) {
                            Debug.LogError("Failed to read skinfile");
                        }
                    }
                }
            }
        }

        return LoadReplay(replay, skin, null);
	}

	public static ReplayBike LoadFromStream(Stream stream, BikeSkin useSkin = null) {

        Replay replay = new Replay();
		
		if (!replay.LoadFromStream(stream))
			return null;

		return LoadReplay(replay, useSkin);
	}

	private static ReplayBike LoadReplay(Replay replay, BikeSkin useSkin = null, PlayerBikeNode playerNode = null) {
		var skin = replay.skin;

		// create replay bike
		var replayBike = (ReplayBike)Instantiate(GameSystem.instance.replayBikePrefab);
		replayBike.name	= GameSystem.instance.replayBikePrefab.name;
		replayBike.voice = replay.voice;
		replayBike.replay = replay;
		// The caller's skin wins over the replay's, and a non-null playerNode makes ReplayBikeNode
		// use the player's skin instead of either.
		replayBike.bikeNode	= new ReplayBikeNode(replayBike.transform, useSkin ?? skin, true, playerNode);

		// Links the replay's event player back to this bike so recorded events act on it.
		replay.eventPlayer.bike = replayBike;

		return replayBike;
	}

	public static float? LoadFinishTimeFromZipFile(string zip, string replayFile) {
        Replay replay = new Replay();

        if (!replay.LoadFromZipFile(zip, replayFile))
            return null;

        float time = replay.opponentFinishTime;

        // Closes the files opened by the load, since only the finish time is needed and no bike is
        // built.
        replay.CloseAllFiles();
		return time;
	}

	// Properties
	
	public override bool isJumping {
		get { return false; }
	}
	
	public override bool isLanding {
		get { return false; }
	}
	
	
	// Base overrides
	
	protected override void Awake() {
		base.Awake();
		
		isReplay = true;
	}
	
	
	// Class implementation
	
	public void RestartFromBeginning() {
		replay.RestartFromBeginning();
		replayBikeNode.RestartFromBeginning();

		UpdateBikeState();
	}
	
	public void LoadFrame(float replayTime) {
		// Read before replay.LoadFrame so it holds the crash flag of the previously loaded frame.
		// A change from crashing to not crashing resets the wheel angles and notifies GameSystem.
		bool wasCrashing = replay.middleFrame.flags.crashing;

		BikePhysFrame currentFrame = replay.LoadFrame(replayTime);
		if (wasCrashing && currentFrame.flags.crashing == false) {
			replayBikeNode.BikeReset();
			GameSystem.instance.BikeResetInReplay(this);
		}

		UpdateBikeState();
	}
	
	public void UpdateGraphics() {
		replayBikeNode.UpdateGraphics(replay.middleFrame);
	}
	
	public void UpdateReplay(float replayTime) {
		dust.UpdateWithReplay(replay, Time.deltaTime);
	}

    void UpdateBikeState() {
        // Update bike-state:

        riderPos = replay.riderPos;
        bikePos = replay.bikePos;
        bikeRotation = replay.middleFrame.frame.rot;
        riderVelocity = replay.riderVelocity;
        isThrottling = replay.middleFrame.flags.throttling;

        hasCrashed = replay.middleFrame.flags.crashing;

        bikeNode.rocketEnabled = replay.middleFrame.flags.usingRocket;

        // dampen and pan the engine sound based on distance from camera
        if (engine)
        {
            // dampenFactor stays 1 within 60 units of the camera along x and falls linearly to 0
            // at 120. For example, 90 units gives 1.5, so the factor is 0.5. Pan is 0 within 30
            // units; beyond that it grows, so 45 units gives 45/30 - 1 = 0.5, and the ±1.8 clamp
            // caps it at ±0.8.
            float forwardsDist = bikePos.x - GameSystem.instance.bikeCamera.position.x;
            float renderMaxDist = 60;
            float dampenFactor = 1.0f - (Mathf.Clamp(Mathf.Abs(forwardsDist) / renderMaxDist, 1.0f, 2.0f) - 1.0f);
            float pan = Mathf.Clamp(forwardsDist / (renderMaxDist / 2f), -1.8f, 1.8f);
            if (pan > 0f)
                pan = Mathf.Clamp(pan - 1f, 0f, 1f);
            else
                pan = Mathf.Clamp(pan + 1f, -1f, 0f);

            engine.UpdateEngineTo(replay.middleFrame.engine.rpm, replay.middleFrame.engine.load, dampenFactor, pan);
        }
    }

	public override BikeSprite this[BikePart part] {
		get { return replayBikeNode[part]; }
	}
}
