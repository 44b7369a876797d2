/*
 * Plays the bike's looping wheel and wind sounds and its one-shot crunch, impact, rider voice,
 * body hit, jump and rocket effects, each on an AudioSource added to the sound manager's game
 * object. The constructor preloads every clip set by numbered name, Setup binds a replay recorder
 * and clears cooldowns, and SetVoice picks the rider voice list. PlayWheel and PlayWind only store
 * target values; UpdateSounds, run once per frame, applies muting and eases those targets into
 * volume and pitch. Each one-shot player picks a random clip, randomises pitch and gain, and
 * records a replay event when a recorder is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/**
 * Manages all sound related to a bike (wheel friction, crashes, wind)
 */
public class BikeSound {

    public enum RiderVoice {
    None,
    Female,
    Male,
    }

    /// <summary>
    /// Manager whose game object hosts every AudioSource added in the constructor and whose
    /// PlayEffect plays all one-shot sounds.
    /// </summary>
    GameSoundManager sound;

    // Replay record related things
    ReplayRecorder bikeRecorder;

    // ======== Rider Voice
    RiderVoice voice;

    // ========= Wheel SFX
    GameSoundManager.Sound wheelId;
    AudioSource wheel;
    /// <summary>
    /// Current wheel loop level; UpdateSounds eases it toward wheelStrength while touching and
    /// toward 0 otherwise, then writes it to wheel.volume.
    /// </summary>
    float wheelGain;
    /// <summary>
    /// Speed passed to PlayWheel; UpdateSounds maps 0 to pitch 0.95 and 1 to pitch 1.05.
    /// </summary>
    float wheelSpeed;
    float wheelStrength;
    bool wheelTouching;

    // Wheel Crunch SFX
    List<GameSoundManager.Sound> wheelCrunchId = new List<GameSoundManager.Sound>();
    AudioSource wheelCrunch;
    /// <summary>
    /// This and the other last*Time cooldown stamps are in milliseconds since level load and are
    /// reset to 0 by Setup.
    /// </summary>
    float lastWheelCrunchTime;

    // Crash SFX
    List<GameSoundManager.Sound> bikeImpactId = new List<GameSoundManager.Sound>();
    AudioSource bikeImpact;
    float lastBikeImpactTime;

    // ========= Wind SFX
    List<GameSoundManager.Sound> windId = new List<GameSoundManager.Sound>();
    AudioSource wind;
    /// <summary>
    /// Wind level that rises toward windStrength, which can reach 1.5; it is capped at 1 only when
    /// applied as volume in UpdateWind.
    /// </summary>
    float windGain = 0;
    float windStrength = 0;
    /// <summary>
    /// Seconds during which the wind is forced to fade even if windStrength is nonzero; set by
    /// PlayWind on landing and counted down in UpdateSounds.
    /// </summary>
    float windCalmTime = 0;
    /// <summary>
    /// Read from debug settings in Setup; while false, UpdateSounds never touches the wind source.
    /// </summary>
    bool windEnabled;

    // ========= Rider SFX
    List<GameSoundManager.Sound> riderArghId;
    List<GameSoundManager.Sound> maleRiderArghId = new List<GameSoundManager.Sound>();
    List<GameSoundManager.Sound> femaleRiderArghId = new List<GameSoundManager.Sound>();
    AudioSource riderArgh;
    float lastArghTime;

    List<GameSoundManager.Sound> bodyTorsoHitId = new List<GameSoundManager.Sound>();
    List<GameSoundManager.Sound> bodyLimbHitId = new List<GameSoundManager.Sound>();
    AudioSource bodyHit;
    float lastBodyHitTime;
    /// <summary>
    /// Lets a torso hit that follows a different hit type bypass the body-hit cooldown.
    /// </summary>
    ReplayEventType lastBodyHitType;

    // ========= Other SFX
    List<GameSoundManager.Sound> jumpId = new List<GameSoundManager.Sound>();
    AudioSource jump;

    List<GameSoundManager.Sound> rocketId = new List<GameSoundManager.Sound>();
    AudioSource rocket;
            

    /**
     * Call this sometime before Setup
     */
    public BikeSound(GameSoundManager sound) {
        this.sound = sound;
        
        // wheel specific sounds
        wheel = sound.gameObject.AddComponent<AudioSource>();
        wheelCrunch = sound.gameObject.AddComponent<AudioSource>();
        bikeImpact = sound.gameObject.AddComponent<AudioSource>();
        
        // Wind
        wind = sound.gameObject.AddComponent<AudioSource>();

        // Rider and Rider Set
        riderArgh = sound.gameObject.AddComponent<AudioSource>();
        bodyHit = sound.gameObject.AddComponent<AudioSource>();

        // Other SFX
        jump = sound.gameObject.AddComponent<AudioSource>();
        rocket = sound.gameObject.AddComponent<AudioSource>();

        // Load Wheel SFX
        sound.PreloadEffect("dirt_cont", ref wheelId, delegate(GameSoundManager.Sound wheelSound) {
            wheel.clip = wheelSound.clip;
            wheel.loop = true;
            wheel.volume = 0;
            bool wheelSoundEnabled = DebugSettings.instance.wheelsSound;
            if (wheelSoundEnabled) {
                wheel.Play();
            }
        });

        LoadEffectSet("tires_crunch", wheelCrunchId);
        LoadEffectSet("dirt_land", bikeImpactId);

        // Wind
        LoadEffectSet("wind", windId);
        // The wind clip is assigned later in UpdateSounds, either as a fallback or when a random
        // wind clip is picked.
        wind.loop = true;
        wind.volume = 0;

        // Rider and Rider Set
        LoadEffectSet("biker_male", maleRiderArghId);
        LoadEffectSet("biker_female", femaleRiderArghId);
        LoadEffectSet("bodyfall_torso", bodyTorsoHitId);
        LoadEffectSet("bodyfall_limb", bodyLimbHitId);

        // Other SFX
        LoadEffectSet("dirt_jump", jumpId);
        LoadEffectSet("rocket", rocketId);
    }

    /**
     * Loads the sound set without any defaults
     */
    private void LoadEffectSet(String name, List<GameSoundManager.Sound> list) {
        // Numbering starts at 1 and stops at the first name that does not load, so "wind" loads
        // wind_1, wind_2 and so on. A gap in the numbering ends the set early, and an empty list
        // makes every player method that uses it return without playing.
        int loadedIndex = 1;
        for (;;) {
            String soundName = name + "_" + loadedIndex;
            GameSoundManager.Sound loadedSound = null;
            // The ref argument is checked right after the call; a null result ends the loop.
            sound.PreloadEffect(soundName, ref loadedSound, null);
            if (loadedSound != null) {
                list.Add(loadedSound);
            }
            else {
                break;
            }
            loadedIndex++;
        }
    }

    // =============== API methods
    public void Setup(ReplayRecorder bikeRecorder) {

        // A null recorder is allowed; SaveReplayEvent then skips recording.
        this.bikeRecorder = bikeRecorder;
        windEnabled = DebugSettings.instance.windSound;

        // Reset SFX cooldowns
        lastWheelCrunchTime = 0;
        // With 0 stored, a crunch can play as soon as more than 500 ms have passed since level
        // load, for example at 501 ms, since 0 < 501 - 500.
        lastBikeImpactTime = 0;
        lastArghTime = 0;
        lastBodyHitTime = 0;
    }
    public void SetVoice(RiderVoice voice) {
        // The easter egg flag overrides whatever voice is requested.
        if (EasterEggManager.forceFemaleVoice) {
            voice = RiderVoice.Female;
        }

        this.voice = voice;
        switch (this.voice) {
        case RiderVoice.Female:
            riderArghId = femaleRiderArghId;
            break;
        case RiderVoice.Male:
            riderArghId = maleRiderArghId;
            break;
        // None, or any other value, leaves no voice list and silences PlayRiderArgh.
        default:
            riderArghId = null;
            break;
        }
    }

    /**
     * Resets the bike. This is called when the bike needs to go back 
     * to its initial position, such as after a player crashes and 
     * restarts on the beginning of the track.
     */
    public void BikeReset() {
        // Clears both loop targets and their current levels and silences both sources at once
        // instead of letting them fade; wind playback itself is not stopped here.
        wheelGain = 0;
        wheelSpeed = 0;
        wheelStrength = 0;
        wheelTouching = false;
        wheel.volume = 0;
        wind.volume = 0;
        windGain = 0;
        windStrength = 0;
        windCalmTime = 0;
    }

    /**
     * Release this instance. From this point on, nothing other
     * than freeing the memory should be used.
     */
    private void Release() {
        wind.Stop();
        wind = null;
        wheel.Stop();
        wheel = null;
        this.bikeRecorder = null;
    }


    // ==== Update methods
    private void ConfigMuteness(AudioSource source, bool shouldMute) {
        if (source != null) {
            source.mute = shouldMute;
        }
    }

    private void SetSoundIfNeeded(AudioSource source, GameSoundManager.Sound sound) {
        // Only fills an empty clip, so a wind clip already picked in UpdateSounds is kept.
        if (source.clip == null  &&  sound.clip != null) {
            source.clip = sound.clip;
        }
    }

    /**
     * Must be called each frame
     */
    public void UpdateSounds() {
        // Mute state is recomputed every frame from the global sound config and the manager's race
        // mute flag.
        bool shouldMuteAll = 
            !Config.instance.enableSound  ||  
            MonoSingleton<GameSoundManager>.instance.muteRaceSounds;
        ConfigMuteness(wheelCrunch, shouldMuteAll);
        ConfigMuteness(bikeImpact, shouldMuteAll);
        ConfigMuteness(riderArgh, shouldMuteAll);
        ConfigMuteness(bodyHit, shouldMuteAll);
        ConfigMuteness(rocket, shouldMuteAll);
        ConfigMuteness(jump, shouldMuteAll);
        ConfigMuteness(wheel, shouldMuteAll);
        ConfigMuteness(wind, shouldMuteAll);

        float dt = Time.deltaTime;
    
        // Ensures the main audio sources have clips
        SetSoundIfNeeded(wheel, wheelId);
        if (windId.Count > 0) {
            SetSoundIfNeeded(wind, windId[0]);
        }

        // Dampen or accelerate wheel noise
        if (!wheelTouching) {
            wheelGain = Mathf.Max(wheelGain - 1.5f * dt, 0);
        }
        else if (wheelGain < wheelStrength) {
            wheelGain = Mathf.Min(wheelGain + 5 * dt, wheelStrength);
        }
        else {
            wheelGain = Mathf.Max(wheelGain - 2.2f * dt, wheelStrength);
        }

        // Update gain and pitch accordingly
        float gain = wheelGain;
        float pitch = 0.95f + 0.1f * wheelSpeed;
        wheel.volume = gain;
        wheel.pitch = pitch;

        // update wind only when the game is on track/started
        if (windEnabled) {

            // dampen wind until stops
            if (windStrength == 0  ||  windCalmTime > 0) {
                if (windGain > 0) {
                    windGain -= 1.1f * dt;
                    if (windGain <= 0) {
                        windGain = 0;
                        wind.Stop();
                    }

                    // In this branch the pitch follows the fading gain, not windStrength.
                    UpdateWind(dt, windGain);
                }

                // The calm period counts down only while this branch runs and never goes below 0.
                windCalmTime = Mathf.Max(windCalmTime - dt, 0);
            }

            // Play wind
            else {
                // A random wind clip is picked and started only when gain is 0, that is after a
                // full fade or a reset.
                if (windGain == 0  &&  windId.Count > 0) {
                    int index = UnityEngine.Random.Range(0, windId.Count);

                    GameSoundManager.Sound newWind = windId[index];
                    if (wind.clip != newWind.clip) {
                        wind.clip = newWind.clip;
                    }
                    wind.Play();
                }

                // Rises at 1.4 per second up to windStrength; a gain above a lowered target drops
                // straight to it.
                if (windGain <= windStrength) {
                    windGain = Mathf.Min(windGain + 1.4f * dt, windStrength);
                }
                else {
                    windGain = windStrength;
                }

                // Pitch follows windStrength, so strength 1.5 gives pitch 0.8 + 1.5 = 2.3.
                UpdateWind(dt, windStrength);
            }
        }
    }

    private void UpdateWind(float dt, float pitchStrength) {
        // Volume is at most 1 times the debug wind volume, even though gain can reach 1.5.
        float gainStrength = Mathf.Min(windGain, 1);
		float gain = gainStrength * DebugSettings.instance.windVolume;
        wind.pitch = 0.8f + pitchStrength;
        wind.volume = gain;
    }

    private void SetMute(bool mute) {
        wheel.mute = mute;
        wind.mute = mute;
    }


    /**
     * Acknowledges that the wheels are touching (and sliding) the track
     */
    public void PlayWheel(bool touching, float strength, float speed) {
        // Only stores the values; UpdateSounds turns them into volume and pitch on the next frame.
        this.wheelTouching = touching;
        this.wheelSpeed  = speed;
        this.wheelStrength = strength;
    }

    public void PlayWheelCrunch(float strength, float volume = 1, float pan = 0) {
        if (!DebugSettings.instance.wheelCrunchSound  ||  wheelCrunchId.Count <= 0) {
            return;
        }

        // Checks for cooldown
        float curTimeMS = Time.timeSinceLevelLoad * 1000f;
        if (lastWheelCrunchTime < curTimeMS - 500) {
            lastWheelCrunchTime = curTimeMS;

            int index = UnityEngine.Random.Range(0, wheelCrunchId.Count);

            float pitch = UnityEngine.Random.Range(0.9f, 1.2f);
            // Gain is 0.1 plus strength times a random 0.4 to 0.6, so strength 1 gives 0.5 to 0.7;
            // it is capped at 1 before being scaled by volume.
            float gain = 0.1f + strength * (0.4f + UnityEngine.Random.Range(0f, 0.2f));
            gain = Mathf.Min(gain, 1);
            sound.PlayEffect(wheelCrunch, wheelCrunchId[index], pitch, pan, gain * volume);

            // Replay events are recorded only for sounds that actually played.
            SaveReplayEvent(ReplayEventType.WheelCrunch, strength);
        }
    }
    
    public void PlayBikeImpact(float strength, float volume = 1, float pan = 0) {
        if (!DebugSettings.instance.bikeImpactSound  ||  bikeImpactId.Count <= 0) {
            return;
        }

        // Checks for cooldown
        float curTimeMS = Time.timeSinceLevelLoad * 1000f;
        // Same cooldown scheme as the crunch, with a 600 ms window.
        if (lastBikeImpactTime < curTimeMS - 600) {
            lastBikeImpactTime = curTimeMS;

            int index = UnityEngine.Random.Range(0, bikeImpactId.Count);

            float pitch = UnityEngine.Random.Range(0.9f, 1.5f);
            // Strength 1 gives 0.05 + 0.7 × (1.0 to 1.2) = 0.75 to 0.89; from a strength of about
            // 1.36 the result always reaches the cap of 1.
            float gain = 0.05f + 0.7f * (strength + UnityEngine.Random.Range(0f, 0.2f));
            gain = Mathf.Min(gain, 1);
            sound.PlayEffect(bikeImpact, bikeImpactId[index], pitch, pan, gain * volume);

            SaveReplayEvent(ReplayEventType.BikeImpact, strength);
        }
    }

    /**
     * strength varies from 0 to 1.5
     */
    public void PlayWind(bool inAir, float strength) {
        // Landing while the wind is audible (gain above 0.2) starts a calm period from debug
        // settings, which forces the fade in UpdateSounds even if a new strength arrives.
        if (!inAir  &&  windGain > 0.2f) {
            windCalmTime = DebugSettings.instance.windCalmTime;
        }

        this.windStrength = strength;
    }

    public void PlayRiderArgh(float volume = 1, float pan = 0) {
        if (riderArghId == null  ||  riderArghId.Count <= 0  || !DebugSettings.instance.riderArgsSound) {
            return;
        }

        // Checks for cooldown
        float curTimeMS = Time.timeSinceLevelLoad * 1000f;
        if (lastArghTime < curTimeMS - 600) {
            lastArghTime = curTimeMS;

            int index = UnityEngine.Random.Range(0, riderArghId.Count);

            float pitch = UnityEngine.Random.Range(0.9f, 1.1f);
            // The random 0.6 to 1.2 is capped at 1, so about a third of plays use full gain.
            float gain = UnityEngine.Random.Range(0.6f, 1.2f);
            gain = Mathf.Min(gain, 1);
            sound.PlayEffect(riderArgh, riderArghId[index], pitch, pan, gain * volume);

            // Voice events always record strength 1.
            SaveReplayEvent(ReplayEventType.RiderArgh, 1);
        }
    }

    public void PlayBodyTorsoHit(float strength, float volume = 1, float pan = 1) {
        PlayBodyHit(strength, bodyTorsoHitId, ReplayEventType.BodyTorsoHit, volume, pan);
    }

    public void PlayBodyLimbHit(float strength, float volume = 1, float pan = 1) {
        PlayBodyHit(strength, bodyLimbHitId, ReplayEventType.BodyLimbHit, volume, pan);
    }

    public void PlayBodyHit(float strength,
                            List<GameSoundManager.Sound> soundSet, 
                            ReplayEventType eventType,
                            float volume = 1,
                            float pan = 1) {
        if (!DebugSettings.instance.riderImpactSound  ||  soundSet.Count <= 0) {
            return;
        }
    
        // Checks for cooldown
        bool forceHit = eventType == ReplayEventType.BodyTorsoHit  &&  
                        lastBodyHitType != ReplayEventType.BodyTorsoHit;

        float curTimeMS = Time.timeSinceLevelLoad * 1000f;
        if (lastBodyHitTime < curTimeMS - 400  ||  forceHit) {
            // If no bike impact played in the last 1000 ms, the first formula applies and strength
            // 1 gives 0.5 to 0.6; after a recent impact the second gives 1.0 to 1.2, capped at 1.
            bool loudHit = lastBikeImpactTime < curTimeMS - 1000;
            lastBodyHitTime = curTimeMS;

            int index = UnityEngine.Random.Range(0, soundSet.Count);

            float pitch = UnityEngine.Random.Range(1f, 1.2f);
            float gain;
            if (loudHit) {
                gain = 0.1f + 0.4f * strength + UnityEngine.Random.Range(0f, 0.1f);
            }
            else {
                gain = 0.2f + 0.8f * strength + UnityEngine.Random.Range(0f, 0.2f);
            }
            gain = Mathf.Min(gain, 1);
            sound.PlayEffect(bodyHit, soundSet[index], pitch, 0, gain);

            SaveReplayEvent(eventType, strength);
            
            // Stored only when a sound played, so a dropped hit does not change the forceHit
            // check.
            lastBodyHitType = eventType;
        }
    }

    /// <summary>
    /// Jump volume is also scaled by the debug jump volume; jumps and rockets go through
    /// PlayEffect, which has no cooldown.
    /// </summary>
    public void PlayJump(float volume = 1, float pan = 0) {
        PlayEffect(
            DebugSettings.instance.bikeJumpSound, 
            jump,
            jumpId,
            0.95f,
            1.05f,
            0.6f,
            0.9f,
            ReplayEventType.Jump,
            1,
            volume * DebugSettings.instance.bikeJumpVolume,
            pan);
    }

    public void PlayRocket(float volume = 1, float pan = 0) {
        PlayEffect(
            DebugSettings.instance.bikeRocketSound,
            rocket,
            rocketId,
            0.95f,
            1.05f,
            0.6f,
            0.9f,
            ReplayEventType.StartsRocket,
            1,
            volume,
            pan);
    }

    private void PlayEffect(bool shouldPlay,
                            AudioSource soundSource,
                            List<GameSoundManager.Sound> soundId, 
                            float pitchMin,
                            float pitchMax,
                            float gainMin,
                            float gainMax,
                            ReplayEventType eventType,
                            float eventStrength,
                            float volume,
                            float pan) {
        // Shared path for effects without a cooldown: pitch and gain are uniform random within the
        // given bounds, and gain is multiplied by volume without a cap.
        if (!shouldPlay  ||  soundId.Count <= 0) {
            return;
        }

        int index = UnityEngine.Random.Range(0, soundId.Count);

        float pitch = UnityEngine.Random.Range(pitchMin, pitchMax);
        float gain = UnityEngine.Random.Range(gainMin, gainMax);
        sound.PlayEffect(soundSource, soundId[index], pitch, pan, gain * volume);

        SaveReplayEvent(eventType, eventStrength);
    }

    /**
     * Register a sound event to the replay record system
     */
    public void SaveReplayEvent(ReplayEventType type, float strength) {
        // Without a recorder from Setup, events are dropped silently.
        if (bikeRecorder == null) {
            return;
        }

        ReplayEvent re = new ReplayEvent(type);
        re.strength = strength;
        bikeRecorder.SaveEvent(re);
    }
    

}
