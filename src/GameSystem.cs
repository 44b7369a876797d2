/*
 * Runs one race scene from start to results. The static StartLevel logs the level, stashes the
 * menus and loads the game scene. The load callback finds that scene's GameSystem and calls
 * LoadLevel, which builds the track, parallax, player bike, opponent replay bikes, camera, sounds
 * and hidden result menus, then sets isLevelLoaded and enabled. From then on, FixedUpdate reads
 * controls, steps physics, records the player's frame and moves every replay bike to one shared
 * replay time. Update applies input to the player bike and handles pausing, idle auto-pause and
 * rockets. At the finish, CrossedFinishLine, FinishRace and ShowEndRaceMenus upload the score and
 * push the result menus, while RestartLevel and ReplayRace reuse the already loaded level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Segmentio.Model;
using Drasania.Net;
using UnityEngine;
using Object=UnityEngine.Object;

/// <summary>
/// Init turns the component off, and Update and FixedUpdate also return while isLevelLoaded is
/// false, so no race logic runs until LoadLevel has finished building the level.
/// </summary>
public class GameSystem : MonoSingleton<GameSystem> {

	public ReplayBike replayBikePrefab;

	/// <summary>Readonly</summary>
	public PlayerBike playerBike { get; private set; }

	/// <summary>Read-only, warranted by SC</summary>
	public readonly List<Bike> allBikes = new List<Bike>();
	/// <summary>Read-only, warranted by SC</summary>
	public readonly List<ReplayBike> replayBikes = new List<ReplayBike>();
	/// <summary>Each opponent's replay bike; an opponent whose replay did not load has none.</summary>
	private readonly Dictionary<OpponentDetails, ReplayBike> opponentBikes = new Dictionary<OpponentDetails, ReplayBike>();

	/// <summary>Readonly</summary>
	public TrackDescriptor currentTrackDescriptor { get; private set; }
	/// <summary>Readonly</summary>
	public int restartsThisRace { get; private set; }
	/// <summary>Readonly</summary>
	public bool isTutorialTrack { get; private set; }
	/// <summary>Readonly</summary>
	public bool isShowingTutorialMove { get; private set; }
	/// <summary>Delegates to GameSystemSettings</summary>
	public bool isWatchingReplay { get { return settings.isWatchingReplay; } }
	/// <summary>Readonly</summary>
	public bool hasRestarted { get; private set; }
	/// <summary>Readonly</summary>
	public bool isLevelLoaded { get; private set; }

	/// <summary>
	/// Follows a single bike. ResetLevel points it at the player bike, or at the first replay bike
	/// when there is no player bike, and FixedUpdate moves it only after all bikes have been
	/// placed.
	/// </summary>
	public BikeCamera bikeCamera;

	/// <summary>Readonly</summary>
	public GameSystemSettings settings { get; private set; }
	/// <summary>Readonly</summary>
	public OpponentDetails[] opponents { get; private set; }
	/// <summary>Readonly</summary>
	public bool isAutoThrottleEnabled { get; private set; }
	/// <summary>
	/// The go button's state from the previous FixedUpdate. It lets auto-throttle detect a release:
	/// go held on one step and released on the next turns auto-throttle on.
	/// </summary>
	private bool isAutoThrottlePressed;

	/// <summary>Readonly</summary>
	public OpponentDetails opponent { get { return opponents.Length == 0 ? null : opponents[0]; } }
	/// <summary>Readonly</summary>
	public bool didPlayerWin { get; private set; }
	/// <summary>
	/// Seconds the player has spent coasting slowly without throttle or rocket. Update pauses the
	/// race once this passes 10, and every accepted pause change or level reset sets it back to
	/// zero.
	/// </summary>
	private float timeSinceLastButtonPress;
	private float? bestPlayerTime;
	private bool m_isPaused;
	/// <summary>
	/// Track x where ResetLevel places the player bike; the y comes from the track height at that
	/// x.
	/// </summary>
	public float bikeStartX;
	/// <summary>
	/// Init sets this to 1 when sound is enabled in Config, otherwise to 0.
	/// </summary>
	public float volume;

	/// <summary>Readonly</summary>
	public bool isPaused {
		get { return m_isPaused; }
		// Setting false while already unpaused does nothing, and setting true while paused is
		// ignored if a menu or popup is active. An accepted change resets the idle timer, mutes or
		// unmutes race sounds and keeps the screen awake while paused. Gumbler stops there. In
		// other modes, pausing drops auto-throttle, pushes the Pause menu, clears controls and
		// hides the HUD. Unpausing pops no menu here.
		private set {
			MenuSystem menuSystem = MenuSystem.instance;
			if (!value && !m_isPaused) return;
			if (m_isPaused && value) {
				if (menuSystem.IsActive() || PopupSystem.instance.IsActive()) return;
			}
			timeSinceLastButtonPress = 0;
			m_isPaused = value;
			GameSoundManager.instance.muteRaceSounds = value;
			Screen.sleepTimeout = value ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;

			if (gameMode == GameMode.Gumbler) return;
			if (value) {
				DisableAutoThrottle();

				Debug.Log("Pause.");
				menuSystem.Push("Pause");
				menuSystem.onBecomeEmptyDelegate += PauseMenuDisappeared;
				controls.Reset();
				ShowHUD(false);
			} else {
				Debug.Log("Unpause.");
			}
		}
	}
	public void DisableAutoThrottle() {
		isAutoThrottleEnabled = false;
		isAutoThrottlePressed = false;
	}
	/// <summary>
	/// Unsubscribes itself, so the HUD comes back once per pause menu and not every later time the
	/// menu stack empties.
	/// </summary>
	private void PauseMenuDisappeared() {
		ShowHUD(true);
		MenuSystem.instance.onBecomeEmptyDelegate -= PauseMenuDisappeared;
	}
	public void ShowHUD(bool show) {
		hud.ShowHUD(show);
	}

	/// <summary>
	/// Auto-pauses only when the app is suspended during a live race: no menu or popup is open, the
	/// race clock is running and the finish line has not been crossed. Resuming the app never
	/// unpauses; the player does that through the controls.
	/// </summary>
	private void OnApplicationPause(bool pause) {
		if (!pause) return;
		if (!MenuSystem.instance.IsEmpty()) return;
		if (!PopupSystem.instance.IsEmpty()) return;

		LogicSystem logicSystem = LogicSystem.instance;
		if (!logicSystem.isRaceClockRunning) return;
		if (logicSystem.crossedFinishLine) return;
		isPaused = true;
	}

	/// <summary>
	/// Losing focus goes through the same checks as an app pause. Gaining focus passes false and is
	/// ignored.
	/// </summary>
	private void OnApplicationFocus(bool focus) {
		OnApplicationPause(!focus);
	}

	/// <summary>
	/// Loaded from the environment's JSON file in LoadLevel, then passed to the track, bikes,
	/// camera, parallax and race sounds.
	/// </summary>
	public MutableDictionary environmentInfo { get; private set; }

	/// <summary>May be null</summary>
	public IList<string> playedUserIds { get; private set; }
	/// <summary>
	/// Track is easier to finish.
	/// </summary>
	public bool isEasyMode { get; private set; }
	/// <summary>
	/// Delegates to GameSystemSettings
	/// </summary>
	public bool isPlayingAgainstMyself { get { return settings.isPlayingAgainstMyself; } }
	/// <summary>
	/// Init resets this to Career, and the StartLevel load callback sets the requested mode before
	/// it calls LoadLevel.
	/// </summary>
	public GameMode gameMode { get; set; }
	/// <summary>Readonly</summary>
	public bool isRacingAce { get; private set; }

	/// <summary>
	/// Built in LoadLevel from the track's board id; ResetLevel asks it to refresh if needed.
	/// </summary>
	public RaceLeaderboard raceLeaderboard { get; private set; }

	/// <summary>
	/// The values start at 1. Branches on gameMode decide which replays load, which menus are
	/// preloaded and where a score is uploaded.
	/// </summary>
	public enum GameMode {
		Career = 1,
		ReplayAttack = 2,
		Jam = 3,
		Challenge = 4,
		Gumbler = 5,
	}

	private void PrintGameInfo() {
	}

	public TrackMesh track {
		get {
			return m_track;
		}
		// A non-null mesh is registered with the physics when set through this property. LoadLevel
		// writes m_track directly, so that path does not call AddTrack here.
		set {
			m_track = value;
			if (value != null) {
				MadSkillsPhysics.AddTrack(value);
			}
		}
	}

	public TrackLayer trackLayer { get; private set; }
	public Controls controls { get; private set; }
	public int replayBikeCount { get { return replayBikes.Count; } }

	/// <summary>
	/// Both prefabs are instantiated once in every LoadLevel.
	/// </summary>
	[SerializeField] private ParallaxLayer parallaxPrefab;
	[SerializeField] private TrackLayer trackLayerPrefab;

	public HUD hud;

	private TrackMesh m_track;
	private ParallaxLayer parallax;
	/// <summary>
	/// The player's own recorded run, loaded back as a replay bike by ReplayRace. isReplayingRace
	/// is true while this is non-null. RestartLevel removes this bike, while UseRecordedAsReplay
	/// keeps it in place of an opponent.
	/// </summary>
	private ReplayBike replayPlayerBike;

	/// <summary>
	/// The first replay bike's finish time, or null when no replay loaded; LoadLevel hands it to
	/// LogicSystem as winTime.
	/// </summary>
	private float? timeToBeat;

	/// <summary>
	/// Runs once when the singleton is created. Assigning isPaused false goes through the setter,
	/// which returns at once because nothing is paused yet.
	/// </summary>
	protected override void Init () {
		enabled = false;

		gameMode = GameMode.Career;
		restartsThisRace = 0;
		isTutorialTrack = false;
		isShowingTutorialMove = false;
		isLevelLoaded = false;
		playedUserIds = null;

		isEasyMode = false;

		isPaused = false;

		controls = new Controls(hud);
		timeSinceLastButtonPress = 0;

		volume = Config.instance.enableSound ? 1 : 0;

		MenuSystem.instance.gameObject.SetActive(false);
	}

	/// <summary>
	/// Indexes allBikes, which LoadLevel sorts by z, so index order follows start order.
	/// </summary>
	public Bike GetBike(int index) {
		return allBikes[index];
	}
	public ReplayBike GetReplayBike(int index) {
		return replayBikes[index];
	}

	/// <summary>
	/// Only drops auto-throttle; the bike argument is not used.
	/// </summary>
	public void ResetBike(Bike bike) {
		DisableAutoThrottle();
	}

	/// <summary>
	/// One fixed simulation step. The order matters: controls are read, auto-throttle is updated,
	/// and pause or restart requests end the step before any physics runs. Then the player bike is
	/// stepped and its frame recorded, and only after that are replay bikes moved to the same time
	/// and the camera updated.
	/// </summary>
	private void FixedUpdate() {
		if (!isLevelLoaded) return;

		LogicSystem logicSystem = LogicSystem.instance;

		controls.Update();

		DisableHUDButtonsForExternalControls();

		// Can only turn auto-throttle on. By precedence this reads (pressedLastStep && !go) ||
		// powerup, so it fires on a go release or on powerup; only DisableAutoThrottle clears it.
		isAutoThrottleEnabled |= isAutoThrottlePressed && !controls.state.go || controls.state.powerup;
		isAutoThrottlePressed = controls.state.go;

		// The pause and restart buttons act only while both the menu and popup stacks are empty.
		if (PopupSystem.instance.IsEmpty() && MenuSystem.instance.IsEmpty()) {
			if (controls.state.pause) {
				// Pausing ends the step, so no physics runs on it; the profile is saved except in
				// Gumbler.
				isPaused = true;
				if (gameMode != GameMode.Gumbler) PrivateProfile.instance.Save();
				return;
			} else if (controls.state.restart) {
				// Restart first clears pause and then restarts only if LogicSystem allows it;
				// either way the step ends here.
				isPaused = false;
				if (logicSystem.IsAllowedToRestart()) RestartLevel();
				return;
			}
		}

		if (isPaused) {
			return;
		}

		// The race time from LogicSystem stamps the recorded frame and positions every replay
		// bike, which keeps the recording and the replays aligned.
		float nextTime = logicSystem.replayTime;
		if (playerBike != null && !logicSystem.levelFinished) {
			// While auto-throttle is active, throttle is forced on every step until the finish
			// line: off after a crash, otherwise on unless brake or idle is held.
			if (Config.instance.useAutoThrottle && isAutoThrottleEnabled && !logicSystem.crossedFinishLine) {
				if (playerBike.hasCrashed) {
					controls.state.throttle = false;
				} else {
					controls.state.throttle = !controls.state.brake && !controls.state.idle;
				}
			}

			Vector2 digitalLean = controls.state.digitalLean;

			// Steps the shared physics for the player bike from the digital lean and the bike's
			// throttle and brake state.
			MadSkillsPhysics.UpdatePhysics(digitalLean, playerBike.isThrottling, playerBike.braking);

			// Frames are written only while the recorder's file is open. FinishRace closes it, so
			// nothing is recorded after that.
			if (playerBike.replayRecorder != null && playerBike.replayRecorder.isWriteFileOpen) {
				playerBike.replayRecorder.SaveFrame(nextTime, Time.fixedDeltaTime);
			}
			playerBike.soundController.Update(playerBike.isThrottling);
		}

		// Two passes: every replay bike first updates to nextTime, and only then does each load
		// its frame for that time.
		int count = replayBikes.Count;
		for (int i = 0; i < count; ++i) {
			ReplayBike replayBike = replayBikes[i];
			replayBike.UpdateReplay(nextTime);
		}

		for (int i = 0; i < count; ++i) {
			ReplayBike replayBike = replayBikes[i];
			replayBike.LoadFrame(nextTime);
		}

		// The camera moves last, once every bike has its position for this step.
		bikeCamera.UpdateCamera();
	}

	[SerializeField] private PlayerBike bikePrefab;
	/// <summary>
	/// Tears down when the scene's GameSystem is destroyed. Time scale goes back to 1, the player's
	/// temporary replay file is deleted if a path was set and pending purchases are saved. FPS
	/// recording also stops for the current track. Purchases and TurboNet are used only when their
	/// singletons already exist.
	/// </summary>
	protected override void OnDestroy () {
		base.OnDestroy();
		Time.timeScale = 1;
		if (playerBike != null && playerBike.replayRecorder != null && playerBike.replayRecorder.filepath != null) {
			playerBike.replayRecorder.DeleteFile();
		}
		if (MonoSingleton<Purchases>.hasInstance) Purchases.instance.SaveIfDirty();
		fpsRecorder.StopRecording(currentTrackDescriptor);
		if (MonoSingleton<TurboNet>.hasInstance) TurboNet.instance.useLowResources = false;
	}

	private FpsStats m_fpsRecorder;
	private FpsStats fpsRecorder {
		get {
			// Created on first use, so OnDestroy can stop it even if no level ever loaded.
			return m_fpsRecorder ?? (m_fpsRecorder = new FpsStats());
		}
	}

	private void Update () {
		if (!isLevelLoaded) return;

		LogicSystem logicSystem = LogicSystem.instance;
		PrintGameInfo();

		// Escape pauses unless a scene is loading or a menu or popup is active.
		if (Input.GetKeyUp(KeyCode.Escape) && !SceneLoader.isLoading && !MenuSystem.instance.IsActive() && !PopupSystem.instance.IsActive()) {
			isPaused = true;
			return;
		}

		// While paused, controls are still polled so that a button can resume the race; the rest
		// of the frame is skipped.
		if (isPaused) {
			controls.Update();

			DisableHUDButtonsForExternalControls();

			bool restartOrPause = false;
			// With auto-throttle configured, only active auto-throttle, pause or restart resume
			// the race; without it, any button does.
			if (Config.instance.useAutoThrottle) {
				restartOrPause = isAutoThrottleEnabled || controls.state.pause || controls.state.restart;
			} else {
				restartOrPause = controls.state.IsAnyButtonPressed();
			}
			// Watching a replay always resumes. Unpausing happens first, then pause pauses again
			// and saves the profile, or restart restarts the level when allowed.
			if (restartOrPause || isWatchingReplay) {
				if (!MenuSystem.instance.IsActive() && !PopupSystem.instance.IsActive()) {
					isPaused = false;
					if (controls.state.pause) {
						isPaused = true;
						PrivateProfile.instance.Save();
					} else if (controls.state.restart && logicSystem.IsAllowedToRestart()) {
						RestartLevel();
					}
				}
			}
			return;
		}
		// FPS is sampled only while the race is not paused.
		fpsRecorder.Update(Time.deltaTime, Time.timeScale);

		if (playerBike != null) {
			// Input reaches the player bike only after the countdown and while it has not crashed;
			// otherwise throttle, brake and lean are zeroed.
			if (logicSystem.finishedCountdown && !playerBike.hasCrashed) {
				playerBike.throttling = controls.state.throttle;
				playerBike.braking = controls.state.brake;
				playerBike.lean = controls.state.lean;

				if (!logicSystem.levelFinished) {
					// Idle auto-pause. The timer grows only with no throttle, no rocket and rider
					// speed under 5 (squared speed under 25), and anything else resets it.
					// Example: coasting at speed 3 (9 < 25) for just over 10 seconds pauses the
					// race.
					if (!controls.state.throttle && !playerBike.bikeNode.rocketEnabled) {
						if (playerBike.riderVelocity.sqrMagnitude < 25) {
							timeSinceLastButtonPress += Time.deltaTime;
						} else {
							timeSinceLastButtonPress = 0;
						}
					} else {
						timeSinceLastButtonPress = 0;
					}

					if (timeSinceLastButtonPress > 10) {
						isPaused = true;
					}
				}

				// The && chain calls Purchases.UseRocket last, so a rocket is spent only when
				// powerup is pressed and LogicSystem allows one. The running count is also stored
				// in PlayerPrefs under rocketsUsed, which ShowRaceResults reads for a mission and
				// then resets.
				if (controls.state.powerup && logicSystem.canUseRocket && Purchases.instance.UseRocket()) {
					playerBike.UseRocket();
					logicSystem.usedRocket = true;
					logicSystem.rocketsUsed++;
					PlayerPrefs.SetInt ("rocketsUsed", logicSystem.rocketsUsed);
					Debug.Log("RocketsUsedNumber = " +  logicSystem.rocketsUsed);
					playerBike.bikeNode.rocketEnabled = true;
					hud.UpdateRocketCount();
				}
			} else {
				playerBike.throttling = false;
				playerBike.braking = false;
				playerBike.lean.Set(0, 0);
			}
		}

		// The track layer is sized to the camera's view every frame, before the bike graphics
		// update.
		trackLayer.SetCameraViewSize(bikeCamera.camera);

		if (playerBike != null) {
			playerBike.UpdateGraphics();
		}

		int count = replayBikes.Count;
		for (int i = 0; i < count; ++i) {
			ReplayBike replayBike = replayBikes[i];
			replayBike.UpdateGraphics();
		}
	}

	/// <summary>
	/// If throttle is on while the HUD's touch throttle is not pressed, the input came from some
	/// other source. The on-screen race buttons are hidden and auto-throttle is dropped.
	/// </summary>
	private void DisableHUDButtonsForExternalControls() {
		if (controls.state.throttle && !hud.touchController.throttle) {
			if (hud.isShowingRaceButtons) {
				hud.ShowRaceButtons(false);
			}

			if (isAutoThrottleEnabled) DisableAutoThrottle();
		}
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void UpdateEditorSaveBikeState() {
	}

	/// <summary>
	/// Career gets one default opponent. Every other mode starts with no opponents and sets the
	/// passed settings to playing against yourself. An analytics event name is built from the
	/// division and track numbers, so division 2, track 5 gives Level_2_5.
	/// </summary>
	public static void StartLevel(GameMode gameMode, TrackDescriptor trackDesc, GameSystemSettings settings) {
		OpponentDetails[] opponents;
		if (gameMode == GameMode.Career) {
			opponents = new OpponentDetails[]{new OpponentDetails(CreateDefaultOpponent())};
		} else {
			opponents = new OpponentDetails[0];
			settings.isPlayingAgainstMyself = true;
		}

		int divisionNumber = Divisions.instance.currentDivision.divisionNumber;

		int trackNumber = trackDesc.trackNumber;

		string eventName = "Level_" + divisionNumber + "_" + trackNumber;
		TalkingData.logEvent (eventName);
		StartLevel(gameMode, trackDesc, settings, opponents);
	}

	/// <summary>
	/// Disables the current GameSystem first so it stops updating during the scene change, stashes
	/// menus only when leaving a menu scene and rewinds every opponent. The load callback captures
	/// gameMode, trackDesc, settings and opponents, finds the new scene's GameSystem, sets its mode
	/// and calls LoadLevel.
	/// </summary>
	public static void StartLevel(GameMode gameMode, TrackDescriptor trackDesc, GameSystemSettings settings, params OpponentDetails[] opponents) {
		// To make sure nothing gets executed any more, disable itself.
		if (MonoSingleton<GameSystem>.hasInstance) MonoSingleton<GameSystem>.instance.enabled = false;

		if (Application.loadedLevelName == Scenes.menuScene || Application.loadedLevelName == Scenes.testMenuScene) {
			MenuSystem.instance.Stash();
		}

		foreach (OpponentDetails opponent in opponents) {
			opponent.Rewind();
		}

		string loadingText = string.Format(
			"{0}\n{1} {2}",
			trackDesc.name,
			trackDesc.laps,
			trackDesc.laps == 1?TranlationStr.m_lap:TranlationStr.m_lap
		);

		TrackStartLevel(gameMode, trackDesc, settings);
		if (gameMode == GameMode.Jam) {
			TurboNet.instance.eventManager.ClearOldCachedEvents(null);
		}

		Drasania.Net.Event evnt = settings.evnt;

		// In Jam, cached events are cleared, keeping only the current event when it exists;
		// without one, keep stays null.
		if (gameMode == GameMode.Jam) {
			string[] keep = null;
			if (evnt != null && evnt.exists) {
				keep = new[] {evnt.id};
			}
			TurboNet.instance.eventManager.ClearOldCachedEvents(keep);
		}

		var options = new SceneLoader.Arguments {
			loadingText = loadingText,
			gameMode = gameMode,
			evnt = evnt
		};

		SceneLoader.Load("GameScene", delegate {
			GameSystem gameSys = FindObjectOfType(typeof(GameSystem)) as GameSystem;
			gameSys.gameMode = gameMode;

			gameSys.LoadLevel(trackDesc, settings, opponents);
		}, delegate {}, options);
	}

	private static void TrackStartLevel(GameMode gameMode, TrackDescriptor trackDesc, GameSystemSettings settings) {
		string levelName = trackDesc.ToTrackNumberName();
		GameAnalytics.SetLastPlayedTrack(gameMode, trackDesc);
	}

	/// <summary>
	/// Takes path to .replay file and reads, decompresses and returns its contents in an in-memory Stream.
	/// May return null on any error.
	/// </summary>
	public static MemoryStream ReadReplayBlobFile(string replayFile) {
		// Null for a null or missing path. If the blob entry's size is zero or less, nothing is
		// unpacked and null is returned. The same FileStream is rewound to its start before
		// UnpackFile reads it.
		if (replayFile == null || !File.Exists(replayFile)) return null;

		MemoryStream blobStream = null;
		using (FileStream fs = File.OpenRead(replayFile)) {
			int size = (int) ZipUtil.GetFileSize("blob", fs, true);
			if (size > 0) {
				blobStream = new MemoryStream(size);
				fs.Seek(0, SeekOrigin.Begin);
				var unpacked = ZipUtil.UnpackFile("blob", fs, blobStream);
				// On failure the partly filled buffer is closed and null returned; the using block
				// still closes the file.
				if (!unpacked) {
					blobStream.Close();
					return null;
				}
			}
		}
		return blobStream;
	}

	public static Profile CreateDefaultOpponent() {
		return new Profile{
			name = "Bruiser"
		};
	}

	/// <summary>
	/// Builds the race in dependency order. settings and opponents are stored first because
	/// isPlayingAgainstMyself and the z-bounds read them. Then come environment, track, parallax,
	/// player bike, replays, time to beat, camera, sounds and recorder, and ResetLevel places
	/// everything. Only after that are isLevelLoaded and enabled set, so the update loops start on
	/// a complete level. Any exception is logged, reported and sends the player back to the menu
	/// scene.
	/// </summary>
	public void LoadLevel(TrackDescriptor trackDesc, GameSystemSettings settings, params OpponentDetails[] opponents) {
		this.settings = settings;
		this.opponents = opponents;
		try {

			DebugSettings debugSettings = DebugSettings.instance;
			Divisions divisionsGroup = Divisions.instance;
			LogicSystem logicSystem = LogicSystem.instance;
			GameSoundManager gameSoundManager = GameSoundManager.instance;

			// When racing yourself, the first opponent is renamed Yourself.
			if (isPlayingAgainstMyself && opponents.Any()) {
				opponents.First().name = "Yourself";
			}
			// A debug environment other than empty or default replaces the environment on the
			// descriptor itself.
			string overrideEnvironment = debugSettings.environment;
			if (!String.IsNullOrEmpty(overrideEnvironment) && overrideEnvironment != "default") {
				trackDesc.environment = overrideEnvironment;
			}

			// Any failure reading the environment JSON becomes an exception naming the
			// environment, which the outer catch shows in the menu alert.
			try {
				environmentInfo = new MutableDictionary(Paths.AppContentDataPath + "/Environments/" + trackDesc.environment + ".json");
			} catch {
				throw new Exception("Can't find environment \"" + trackDesc.environment + "\"");
			}

			// Billboard sponsors are chosen only when the debug override is mountain; the track's
			// own environment does not affect this.
			SponsorSelector.Context sponsorContext = SponsorSelector.Context.Default;
			if (overrideEnvironment == "mountain") {
				sponsorContext = SponsorSelector.Context.Billboards;
			}
			SponsorSelector.SelectSponsor(sponsorContext);

			// Must be set before ResetLevel, TrackStart and PreloadRaceResults, which read it.
			currentTrackDescriptor = trackDesc;
			divisionsGroup.currentDivision = trackDesc.division;
			trackLayer = Instantiate(trackLayerPrefab) as TrackLayer;
			trackLayer.name = "Track Layer";
			
			// The seed passed to CreateTrack is the string hash of the track name.
			int goldMapSeed = trackDesc.name.GetHashCode();
			m_track = trackLayer.CreateTrack(environmentInfo, trackDesc, gameMode, goldMapSeed, settings.evnt);

			parallax = Instantiate(parallaxPrefab) as ParallaxLayer;

			Material shadowMaterial = null;
			// With movie recording, or when watching a replay, no player bike is created, so
			// playerBike and shadowMaterial remain null.
			if (debugSettings.recordMovie) {
			} else if (!isWatchingReplay) {
				PublicProfile me = PublicProfile.GetMe();
				playerBike = Instantiate(bikePrefab) as PlayerBike;
				playerBike.name = bikePrefab.name;
				int bikeClass = me.bikeClass;
				// A debug bike class of 0 or more overrides the profile's class.
				if (debugSettings.bikeClass >= 0) {
					bikeClass = debugSettings.bikeClass;
				}

				playerBike.Setup(track, environmentInfo, bikeClass);
				playerBike.voice = me.voice;

				MadSkillsPhysics.AddBike(playerBike);
				allBikes.Add(playerBike);

				// The player bike's shadow material is shared with its rider shadow, and
				// LoadReplays later gives it to every replay bike.
				shadowMaterial = playerBike.bikeShadow.renderer.sharedMaterial;
				playerBike.riderShadow.renderer.sharedMaterial = shadowMaterial;

				// Gumbler puts the player midway between the z-bounds and gives it no recorder.
				// Other modes put it at the max bound with a ReplayRecorder. Example with one
				// opponent: Gumbler z = (-22 + -10) / 2 = -16, otherwise -22.
				if (gameMode == GameMode.Gumbler) {
					playerBike.bikeTransform.localPosition = new Vector3(0, 0, (GetMaxBikeZBounds()+GetMinBikeZBounds())/2);
				} else {
					playerBike.bikeTransform.localPosition = new Vector3(0, 0, GetMaxBikeZBounds());
					playerBike.replayRecorder = new ReplayRecorder(playerBike);
				}
				// Challenge limits use the debug value when it is positive. Otherwise the default
				// is 4 restarts, or 3 * 60 = 180 seconds in time mode.
				if (gameMode == GameMode.Challenge) {
					if (Config.instance.challengeType == Config.ChallengeType.LimitedNumberOfRestarts) {
						int restarts = DebugSettings.instance.pvpRestarts;
						logicSystem.restartsLeft = restarts > 0 ? restarts : 4;
					} else {
						float time = DebugSettings.instance.pvpTime;
						logicSystem.timeLeft = time > 0 ? time : 3 * 60;
					}
				}
			}

			// Replays load after the player bike so the shared shadow material exists, and before
			// FindTimeToBeat, which reads replayBikes.
			LoadReplays(trackDesc, environmentInfo, shadowMaterial);
			FindTimeToBeat();
			bikeCamera.Setup(track, environmentInfo);
			trackLayer.SetCameraViewSize(bikeCamera.camera);
			parallax.Setup(environmentInfo, bikeCamera, track);

			logicSystem.winTime = timeToBeat;

			raceLeaderboard = new RaceLeaderboard(currentTrackDescriptor.boardId.id);

			// Null without a player bike or in Gumbler; the replay file is opened for writing only
			// when a recorder exists.
			ReplayRecorder replayRecorder = playerBike == null ? null : playerBike.replayRecorder;
			gameSoundManager.SetupRaceSounds(environmentInfo, replayRecorder);

			if (replayRecorder != null) {
				replayRecorder.OpenFileForWriting(currentTrackDescriptor.filename, currentTrackDescriptor.version);
			}

			// ResetLevel puts every bike at the start and clears pause; hasRestarted stays false
			// until RestartLevel sets it.
			ResetLevel();
			hasRestarted = false;

			// bikeToFollow was chosen by ResetLevel: the player bike, or the first replay bike
			// when there is none.
			gameSoundManager.bikeSound.SetVoice(bikeCamera.bikeToFollow.voice);
			hud.CreateOpponentArrow(playerBike, replayBikes.Count);

			// The result menus are created now, hidden, so they already exist when the race ends.
			PreloadRaceResults(trackDesc);

			isLevelLoaded = true;
			enabled = true;
			
			hud.LevelLoaded();

			GameAchievements.NewLevel();

			IncreaseAttempts();

			TrackStart(false);

			fpsRecorder.StartRecording();

			GameObject userInfoGmObj = GameResources.LoadPrefab("TrackUserInfo") as GameObject;
			userInfoGmObj.SetActive(false);

			// Sort bikes by start order
			allBikes.Sort((x,y) => {
				Vector3 xpos = x.transform.position;
				return xpos.z.CompareTo(y.transform.position.z);
			});
			for (int i = 0; i < allBikes.Count; i++) {
				allBikes[i].SetPlayerStartNumber(allBikes.Count - i - 1);
			}

			// The start gate is set up after sorting, so it receives bikes in start order.
			logicSystem.startGate.Setup(track, allBikes);

			ShowHUD(true);
			gameSoundManager.muteRaceSounds = false;

			GameResources.FreeMemoryForGameplay();
			ShowAutoThrottlePopupIfNeeded();
			ShowGameModeHelpTextIfNeeded();
		} catch (Exception e) {
			Debug.LogException(e);

			BugReportUtil.SendReport(
				"LoadLevel",
				"Something went wrong when loading " + gameMode + " level " + trackDesc.name + ".",
				e
			);

			if (gameMode == GameMode.Gumbler) {
				SceneLoader.Load(Scenes.menuScene, delegate {
					Alert.Show("Error", e.Message, Alert.Type.Ok, delegate (MessagePopup popup, string action) {});
				}, null);
			} else {
				SceneLoader.Load(Scenes.menuScene, delegate {
					if (gameMode != GameMode.Challenge) {
						MenuSystem.instance.StashPop();
						Alert.Show("Unable to load track", e.Message, Alert.Type.Ok, (Alert.Delegate)null);
					}
				}, null);
			}
		}
	}

	/// <summary>
	/// Shown only in Challenge with a positive time limit. The limit splits into whole minutes and
	/// remaining seconds, and a zero part is left out: 180 gives "3 minutes" and 90 gives "1
	/// minutes and 30 seconds".
	/// </summary>
	private void ShowGameModeHelpTextIfNeeded() {
		LogicSystem logicSystem = LogicSystem.instance;
		if (gameMode == GameMode.Challenge) {
			if (logicSystem.timeLeft != null && logicSystem.timeLeft > 0) {
				TimeSpan time = TimeSpan.FromSeconds((float) logicSystem.timeLeft);
				int mins = (int)time.TotalMinutes;
				int secs = time.Seconds;

				StringBuilder timeString = new StringBuilder();
				if (mins > 0) {
					timeString.Append(mins);
					timeString.Append(" minutes");
				}
				if (secs > 0) {
					if (mins > 0) {
						timeString.Append(" and ");
					}
					timeString.Append(secs);
					timeString.Append(" seconds");
				}
				string timeStr = timeString.ToString();
				string middle = string.Empty;
				// Solo wording is used when there are no opponents or when racing yourself.
				if (opponents.Length <= 0 || isPlayingAgainstMyself) {
					middle = String.Format("You have {0} to set the best lap time you can. Afterwards your opponent will then have {0} to try to beat you.", timeStr);
				} else {
					middle = String.Format("You have {0} to beat your opponent's time.", timeStr);
				}
				Alert.Show(
					String.Format("You have {0} ", timeStr), 
					middle, 
					Alert.Type.Ok, 
					(Alert.Delegate)null
				);
			}
		}
	}

	/// <summary>
	/// Runs only until the auto-throttle setting has been configured. Returning users, or anyone
	/// when the intro flag is set, are marked as having seen the intro and get the intro popup with
	/// the HUD hidden. Other new users get the test default saved and the HUD shown.
	/// </summary>
	private void ShowAutoThrottlePopupIfNeeded() {
		if (!Config.instance.hasAutoThrottleVariableBeenConfigured) {
			bool isNewUser = PrivateProfile.instance.isNewUser;
			bool didNotSeeIntro = !isNewUser;
			bool autoThrottleDefaultValue = GameABTests.autoThrottleEnabledByDefault;
			
			didNotSeeIntro |= GameABTests.autoThrottleShowIntro;

			if (didNotSeeIntro) {
				PrivateProfile.instance.DidSee("seenAutoThrottleIntro");
				ShowHUD(false);

				AutoThrottleIntroPopup.Show();
			} else {
				Config.instance.useAutoThrottle = autoThrottleDefaultValue;
				Config.instance.Save();

				ShowHUD(true);
			}
		}
	}
	/// <summary>
	/// Creates at most one replay bike per opponent, with the source chosen by mode. Career loads
	/// the track's bundled replay, trying the ace replay first once the track is completed.
	/// ReplayAttack, Jam and Challenge read the opponent's stream. Each loaded bike is placed on z,
	/// set up, registered in replayBikes, opponentBikes and allBikes, and given the player's shadow
	/// material when there is one.
	/// </summary>
	private void LoadReplays(TrackDescriptor trackDesc, MutableDictionary environmentInfo, Material shadowMaterial) {
		BikeSkin overrideSkin = null;
		var nbikes = opponents.Length;
		for (var i = 0; i < nbikes; i++) {
			OpponentDetails opponent = opponents[i];
			ReplayBike replayBike = null;
			if (DebugSettings.instance.recordMovie) {
				replayBike = LoadMovieOpponentReplay(overrideSkin);
			} else if (gameMode == GameMode.Career) {
			    isRacingAce = trackDesc.completed;

				string dataPath = trackDesc.dataPath;
				string filename = trackDesc.filename;

				// When racing the ace, aceTime comes from the loaded ace replay. Otherwise only
				// the ace's finish time is read, so results can still test for winning as ace. If
				// the ace replay fails to load, the normal replay is used and the name is left as
				// it was.
				if (isRacingAce) {
					replayBike = ReplayBike.LoadFromZipFile(dataPath, filename + "_ace", overrideSkin);
					if (replayBike != null) {
						LogicSystem.instance.aceTime = replayBike.replay.opponentFinishTime;
					}
				} else {
					LogicSystem.instance.aceTime = ReplayBike.LoadFinishTimeFromZipFile(dataPath, filename + "_ace");
				}

				if (replayBike == null) {
					replayBike = ReplayBike.LoadFromZipFile(dataPath, filename, overrideSkin);
				} else {
					opponent.name = "Ace";
				}
			} else if (gameMode == GameMode.ReplayAttack || gameMode == GameMode.Jam || gameMode == GameMode.Challenge) {
				if (opponent.stream != null) {
					replayBike = ReplayBike.LoadFromStream(opponent.stream, overrideSkin);
				} else {
					Debug.Log("No replay.");
				}
			} else {
				Debug.LogError("REPLAY LOADING IS NOT IMPLEMENTED FOR THIS GAME MODE.");
			}

			// A missing replay leaves only this opponent without a bike.
			if (replayBike == null) continue;

			float minBikeZBounds = GetMinBikeZBounds();
			float maxBikeZBounds = GetMaxBikeZBounds();
			Vector3 pos = replayBike.transform.localPosition;

			if (!isWatchingReplay) {
				// Opponents are spaced evenly from the min bound toward the max. With two
				// opponents (bounds -8 and -25) they sit at -8 and -8 + (-17) / 2 = -16.5; a
				// single opponent sits at -10. When watching a replay, the bike sits midway.
				replayBike.transform.localPosition = new Vector3(pos.x, pos.y, minBikeZBounds + i * (maxBikeZBounds - minBikeZBounds) / nbikes);
			} else {
				replayBike.transform.localPosition = new Vector3(pos.x, pos.y, minBikeZBounds + (maxBikeZBounds - minBikeZBounds) / 2);
			}

			replayBike.Setup(track, environmentInfo, 0);

			replayBikes.Add(replayBike);
			opponentBikes[opponent] = replayBike;
			allBikes.Add(replayBike);

			if (shadowMaterial != null) {
				replayBike.bikeShadow.renderer.sharedMaterial = shadowMaterial;
				replayBike.riderShadow.renderer.sharedMaterial = shadowMaterial;
			}
		}
	}

	/// <summary>
	/// The bounds depend on the opponent count: more than one opponent gives -8 to -25, otherwise
	/// -10 to -22. The max bound is the more negative value, and the player starts there.
	/// </summary>
	public float GetMinBikeZBounds() {
		return this.opponents.Length > 1 ? -8 : -10;
	}

	public float GetMaxBikeZBounds() {
		return this.opponents.Length > 1 ? -25 : -22;
	}

	private ReplayBike LoadMovieOpponentReplay(BikeSkin overrideSkin) {
		return null;
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void LoadMoviePlayerReplay() {
	}

	/// <summary>
	/// Gives the first replay bike's finish time in every mode, or null when no replay loaded.
	/// </summary>
	private void FindTimeToBeat() {
		ReplayBike opponentBike = replayBikes.Count > 0 ? replayBikes[0] : null;
		if (gameMode == GameMode.Career) {
			if (opponentBike) {
				timeToBeat = opponentBike.replay.opponentFinishTime;
			} else {
				timeToBeat = null;
			}
		} else if (opponentBike) {
			timeToBeat = opponentBike.replay.opponentFinishTime;
		} else {
			timeToBeat = null;
		}
	}

	/// <summary>
	/// Returns the race to its starting state. It sets the camera target, rewinds every replay and
	/// restarts the recorder. It resets the player bike at the start position through physics,
	/// clears controls, restarts LogicSystem and race sounds, clears dust and drops pause. Without
	/// a player bike it follows replayBikes[0], so at least one replay must exist then.
	/// </summary>
	private void ResetLevel () {
		didPlayerWin = false;
		DisableAutoThrottle();

		if (playerBike != null) {
			bikeCamera.FollowBike(playerBike);
		} else {
			bikeCamera.FollowBike(replayBikes[0]);
		}

		for (int i = 0; i < replayBikes.Count; i++) {
			replayBikes[i].RestartFromBeginning();
		}

		if (playerBike != null) {
			if (playerBike.replayRecorder != null) {
				playerBike.replayRecorder.Restart();
			}

			Vector3 bikeStartPos = GetBikeStartPos();
			MadSkillsPhysics.ResetBike(playerBike, bikeStartPos.x, bikeStartPos.y, true);

			controls.state.Clear();
		}
		
		LogicSystem.instance.ResetSystem();

		timeSinceLastButtonPress = 0;

		GameSoundManager.instance.StartRace();

		foreach (Bike bike in allBikes) {
			bike.dust.Clear();
		}

		// Goes through the setter, which resets the idle timer and unmutes race sounds.
		isPaused = false;

		raceLeaderboard.RefreshLeaderboardIfNeeded(600);

		// Network low-resource mode stays on while racing; FinishRace and OnDestroy switch it off.
		TurboNet.instance.useLowResources = true;
	}

	/// <summary>
	/// x is bikeStartX, y the interpolated track height there, z is 0.
	/// </summary>
	private Vector3 GetBikeStartPos() {
		return new Vector3(bikeStartX, track.GetInterpolatedHeightAt(bikeStartX), 0);
	}

	/// <summary>
	/// Keeps the player's replay as an opponent. The first replay bike that is not the player's
	/// replay gives up its z slot and is destroyed. replayPlayerBike is then cleared so
	/// RestartLevel no longer removes it. This needs a replay from ReplayRace and at least one
	/// other replay bike.
	/// </summary>
	public void UseRecordedAsReplay() {
		int replayIndex = replayBikes.FindIndex(bike => bike != replayPlayerBike);
		ReplayBike replace = replayBikes[replayIndex];

		Vector3 pos = replayPlayerBike.transform.localPosition;
		pos.z = replace.transform.localPosition.z;
		replayPlayerBike.transform.localPosition = pos;

		RemoveReplayBike(replace);

		replayPlayerBike = null;
	}

	private void TrackStart(bool isRestart) {
		string type = isRestart ? "Restarted Race" : "Loaded Race";
		Track(type);
		if (!isRestart) TrackStart(true);
	}

	private void Track(string eventName, bool? won = null) {
		Properties p;
		if (gameMode == GameMode.Challenge) {
			p = new Properties {
				{"level", currentTrackDescriptor.name},
				{"mode", gameMode.ToString()},
				{"track", currentTrackDescriptor.levelId},
				{"sponsor", SponsorSelector.currentSponsor.ToString()}
			};
		} else {
			p = new Properties {
				{"level", currentTrackDescriptor.name},
				{"mode", (isWatchingReplay ? ((gameMode == GameMode.Jam) ? "JAM_" : "") + "REPLAY_WATCH" : gameMode.ToString())},
				{"board", currentTrackDescriptor.boardId.id},
				{"sponsor", SponsorSelector.currentSponsor.ToString()}
			};
		}
		if (won != null) p.Put("won", won);
	}

	/// <summary>
	/// Counts an attempt on the track. In Jam it also raises the Jam total and marks attempts for
	/// the Jam manager.
	/// </summary>
	private void IncreaseAttempts() {
		PrivateProfile.instance.attempts.IncreaseAttempts(currentTrackDescriptor);
		if (gameMode == GameMode.Jam) {
			PrivateProfile.instance.totalJamAttempts++;
			TurboNet.instance.jamManager.SetAttemptsDirty();
		}
	}

	/// <summary>
	/// Records how far the rider got before resetting. A restart past x 60 counts as a new attempt
	/// and a shorter run does not, so restarting at x 45 leaves attempts unchanged. The HUD and
	/// level reset first. Then the player bike's visibility follows the debug hide flag, the
	/// player's own replay is removed, controls are re-enabled and LogicSystem is restarted.
	/// </summary>
	public void RestartLevel() {
		float dist = 0;
		if (playerBike != null) dist = playerBike.riderPos.x;

		Purchases.instance.SaveIfDirty();

		hud.RestartLevel();
		hud.ShowHUD(true);

		ResetLevel();
		bikeCamera.RestartFromBeginning();
		if (playerBike != null) {
			bikeCamera.FollowBike(playerBike);
			bool showBikes = !DebugSettings.instance.hideBikes;
			playerBike.gameObject.SetActive(showBikes);
			playerBike.bikeShadow.gameObject.SetActive(showBikes && !EasterEggManager.useAracuanBike);
			playerBike.riderShadow.gameObject.SetActive(showBikes);
		}
		if (replayPlayerBike != null) {
			RemoveReplayBike(replayPlayerBike);
			replayPlayerBike = null;
		}
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		controls.status = Controls.Status.Enabled;

		hasRestarted = true;
		GameAchievements.Restarted(dist);
		if (dist > 60) {
			IncreaseAttempts();
			TrackStart(true);
		}

		fpsRecorder.StartRecording();
		LogicSystem.instance.Restart();
		GC.Collect();

		GameSoundManager.instance.muteRaceSounds = false;

		PrintLoadedTextures();
	}

	/// <summary>
	/// Compiled calls exist only when TURBO_DEBUG is defined. It logs every loaded texture with a
	/// non-empty name and the count of them.
	/// </summary>
	[System.Diagnostics.Conditional("TURBO_DEBUG")]
	private void PrintLoadedTextures() {
		if (!DebugSettings.instance.printLoadedTextures) return;
		Object[] textures = Resources.FindObjectsOfTypeAll(typeof(Texture));
		Debug.LogWarning(textures.Length + " textures loaded:\n");

		int namedCount = 0;

		for (int i = 0; i < textures.Length; i++) {
			Texture texture = textures[i] as Texture;
			if (String.IsNullOrEmpty(texture.name)) continue;
			Debug.LogWarning(texture.name + "\n");
			namedCount++;
		}
		Debug.LogWarning(namedCount + " textures with names\n");
	}

	/// <summary>
	/// Takes the bike out of both lists and destroys its two shadow objects as well as the bike's
	/// own object.
	/// </summary>
	private void RemoveReplayBike(ReplayBike replayBike) {
		replayBikes.Remove(replayBike);
		allBikes.Remove(replayBike);
		Destroy(replayBike.bikeShadow.gameObject);
		Destroy(replayBike.riderShadow.gameObject);
		Destroy(replayBike.gameObject);
	}

	/// <summary>
	/// Keeps the screen awake, limits controls to restart, saves the profile, stops FPS recording
	/// for the track and tells physics the player bike has finished.
	/// </summary>
	public void CrossedFinishLine(bool won) {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		controls.status = Controls.Status.OnlyRestart;
		PrivateProfile.instance.Save();

		Track("Finished Race", won);

		fpsRecorder.StopRecording(currentTrackDescriptor);

		MadSkillsPhysics.CrossedFinishLine(playerBike);
	}

	/// <summary>
	/// Zeros lean and forces brake on, throttle off, in the control state; Update copies these to
	/// the player bike while it has not crashed.
	/// </summary>
	public void CutEngineAndBreak() {
		controls.state.lean = Vector2.zero;
		controls.state.throttle = false;
		controls.state.brake = true;
	}

	/// <summary>
	/// The replay file is closed before SendHighScore, which packs that file for upload. In Career
	/// and ReplayAttack the preloaded leaderboard opens: the previous one with intact
	/// authentication, otherwise with the login prompt. The field is then cleared. useRocket is
	/// either true or null, never false.
	/// </summary>
	public void FinishRace() {
		LogicSystem logicSystem = LogicSystem.instance;
		if (playerBike != null) {
			ReplayRecorder replayRecorder = playerBike.replayRecorder;
			if (replayRecorder != null && replayRecorder.isWriteFileOpen) {
				replayRecorder.CloseAllFiles();
			}

			SendHighScore(logicSystem.playerTime);

			// Debug option that copies the replay into the user replays folder, named by track,
			// local time and finish milliseconds; a 12.5 second finish gives 012500.
			if (DebugSettings.instance.saveAllReplays) {
				Directory.CreateDirectory(Paths.UserReplaysPath);
				int milli = (int) (replayRecorder.finishTime * 1000);
				string date = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
				string filename = String.Format("{0}_{1}_{2:000000}.replay", currentTrackDescriptor.filename, date, milli);
				string path = Path.Combine(Paths.UserReplaysPath, filename);
				File.Copy(replayRecorder.filepath, path);
			}
		}

		TurboNet.instance.useLowResources = false;

		if (gameMode == GameMode.Career || gameMode == GameMode.ReplayAttack) {
			bool? useRocket = null;
			if (logicSystem.usedRocket) useRocket = true;
			if (TurboNet.instance.IsAuthenticationIntact()) {
				preloadedTrackLeaderboard.OpenPreviousLeaderboard(useRocket);
			} else {
				preloadedTrackLeaderboard.ShowLogin(true, false);
				preloadedTrackLeaderboard.OpenLeaderboard(4, useRocket);
			}
			preloadedTrackLeaderboard = null;
		}

		TrackFinishRace();

		GameAnalytics.UpdateWinLoseStreak(didPlayerWin);
	}

	private void TrackFinishRace() {
	}

	/// <summary>
	/// Drops implausible times unless a debug win or lose timer is set: under 8 seconds (4 with a
	/// rocket), or over 30 minutes outside Gumbler. The time is then converted to a score and
	/// Gumbler stops. The replay is packed into a temporary file under the entry name blob and sent
	/// either to the Jam manager or, for Career and ReplayAttack, to the track boards. Exceptions
	/// are logged, not thrown.
	/// </summary>
	private void SendHighScore(float? playerTime) {
		TrackDescriptor track = currentTrackDescriptor;
		float sensibleMinTime = 8 * (LogicSystem.instance.usedRocket ? 0.5f : 1f);
		if (playerTime != null && playerTime < sensibleMinTime && DebugSettings.instance.winAfterTime <= 0 && DebugSettings.instance.loseAfterTime <= 0) {
			return;
		}
		if (playerTime != null && playerTime > 30 * 60 && gameMode != GameMode.Gumbler) {
			return;
		}

		long? score = RaceTimeUtil.TimeToScore(playerTime);

		if (!score.HasValue && gameMode != GameMode.Challenge) {
			Debug.LogError("Score not valid, aborting upload.");
			return;
		}
		
		if (gameMode == GameMode.Gumbler) return;

		// Played user ids are kept only for ReplayAttack uploads.
		if (gameMode != GameMode.ReplayAttack) playedUserIds = null;

		var boardId = track.boardId;
		// A race that used a rocket is scored on the track's rocket board.
		if (LogicSystem.instance.usedRocket) boardId = track.boardId.rocketId;

		try {
			TurboNet net = TurboNet.instance;
			LogicSystem logicSystem = LogicSystem.instance;

			string srcpath = playerBike.replayRecorder.filepath;
			string path = Paths.CreateTempFile();
			using (FileStream fso = File.OpenWrite(path))
			using (FileStream fsi = File.Open(srcpath, FileMode.Open)) {
				ZipUtil.PackFile("blob", fsi, fso);
			}

			if (gameMode == GameMode.Jam) {
				net.jamManager.SendHighscore(track, path, score.Value);
				PrivateProfile.instance.UpdateLastPlayedJamRound(net.jamManager.jamRound);
			} else if (gameMode == GameMode.Challenge) {
				long time = score.HasValue ? score.Value : -1;
				long dist = -(long)(logicSystem.maxX*1000);
			} else {
				Nation fromCountry = null;
				Region fromRegion = null;
				var idClient = new Dictionary<string, string>();
				// Country and region boards are added only for an authenticated user; otherwise
				// both are null.
				if (net.IsAuthenticated()) {
					var user = PublicProfile.GetMe();
					fromCountry = user.nation;
					fromRegion = user.region;
					
					TurboNet.SetNationProperties(idClient, fromCountry, fromRegion);
				}
				var boardIds = boardId.GetBoardIdList(fromCountry, fromRegion);
				var boardNames = boardId.GetBoardNameList(track.name, fromCountry, fromRegion);
				net.AddScore(boardIds, boardNames, path, score.Value, null, playedUserIds, idClient);
			}
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// Unlocks the achievement for the key without its own display, shows it through
	/// AchievementDisplay and saves. The key must exist, because the result is used without a null
	/// check.
	/// </summary>
	void UnLockCustom(string key)
	{
		AchievementSystem achievementSystem = AchievementSystem.instance;
		Achievements.Achievement achievement = achievementSystem.GetAchievement(key);
		achievement.Unlock(Achievements.DisplayMode.None);

		AchievementDisplay.instance.ShowAchievement(achievement);

		achievementSystem.Save();
	}

	/// <summary>
	/// When the finish line was crossed, stores the player's finish time in the recorder, then
	/// hides the HUD and shows the results. Preloaded division, ace and VS menus still held
	/// afterwards were not used, so they are destroyed. Fresh ones are preloaded, and the HUD
	/// shown, when the menu stack next empties.
	/// </summary>
	public void ShowEndRaceMenus() {
		Debug.Log("____SHOW END RACE MENU____ FIRST SETUP");

		LogicSystem logicSystem = LogicSystem.instance;
		if (!isWatchingReplay && playerBike.replayRecorder != null) {
			if (logicSystem.crossedFinishLine) {
				playerBike.replayRecorder.finishTime = logicSystem.playerTime.Value;
			}
		}

		ShowHUD(false);
		if (gameMode == GameMode.Challenge) {
			ShowChallengeEndRace();
		} else {
			ShowRaceResults();
		}

		ReleasePreloadedMenu(ref preloadedAcedCongrats);
		ReleasePreloadedMenu(ref preloadedUnlockedDivision);
		ReleasePreloadedMenu(ref preloadedRaceResultVS);
		MenuSystem menuSystem = MenuSystem.instance;
		// The menu stack calls this handler once, when it next empties, and then clears it.
		menuSystem.onBecomeEmptyDelegate += delegate {
			PreloadRaceResults(currentTrackDescriptor);
			ShowHUD(true);
		};
	}
	public void ShowChallengeEndRace() {}

	private TrackLeaderboard preloadedTrackLeaderboard;
	private RaceResultVS preloadedRaceResultVS;
	private AcedCongrats preloadedAcedCongrats;
	private UnlockedDivision preloadedUnlockedDivision;

	/// <summary>
	/// Creates result menus hidden ahead of the finish: division and ace menus for Career, the VS
	/// menu for every mode but Challenge, and the track leaderboard for Career and ReplayAttack.
	/// ShowRaceResults and FinishRace take them and null the fields, and ShowEndRaceMenus destroys
	/// the division, ace and VS menus that remain.
	/// </summary>
	private void PreloadRaceResults(TrackDescriptor track) {
		MenuSystem menuSystem = MenuSystem.instance;
		if (gameMode == GameMode.Career) {
			preloadedUnlockedDivision = menuSystem.CreateMenu<UnlockedDivision>();
			preloadedUnlockedDivision.gameObject.SetActive(false);
			preloadedAcedCongrats = menuSystem.CreateMenu<AcedCongrats>();
			preloadedAcedCongrats.gameObject.SetActive(false);
		}
		if (gameMode != GameMode.Challenge) {
			Debug.Log("ADD MENU RaceResultVS");
			preloadedRaceResultVS = menuSystem.CreateMenu<RaceResultVS>();
			preloadedRaceResultVS.gameObject.SetActive(false);
		}
		if (gameMode == GameMode.Career || gameMode == GameMode.ReplayAttack) {
			preloadedTrackLeaderboard = menuSystem.CreateMenu<TrackLeaderboard>("TrackLeaderboard", false);
			preloadedTrackLeaderboard.Init(track, true);
			preloadedTrackLeaderboard.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Gathers the end-of-race menus in order (leaderboard, VS result, game over, division unlock,
	/// ace congratulations, unlocked bike) and pushes them together. When the camera follows a
	/// replay, that replay's finish time is used as the player's time.
	/// </summary>
	public void ShowRaceResults() {
		Debug.Log("____SHOW RACE RESULTS____  Start");

		LogicSystem logicSystem = LogicSystem.instance;
		MenuSystem menuSystem = MenuSystem.instance;

		controls.status = Controls.Status.Disabled;

		float? playerTime = logicSystem.playerTime;
		if (bikeCamera.bikeToFollow.isReplay) {
			ReplayBike replayBike = (ReplayBike) (object) bikeCamera.bikeToFollow;
			playerTime = replayBike.replay.opponentFinishTime;
		}
		// Any, not all: beating any one replay's finish time counts as a win, and a null player
		// time never wins.
		didPlayerWin = replayBikes.Any(b => playerTime != null && playerTime < b.replay.opponentFinishTime);

		if (didPlayerWin) {
			FreeRocketManager.TryGetDailyWinRocket();
		}

		List<Menu> toShow = new List<Menu>();

		if (gameMode == GameMode.Career || gameMode == GameMode.ReplayAttack) {
			toShow.Add(preloadedTrackLeaderboard);
		}

		Purchases.instance.SaveIfDirty();

		// With several opponents every rider gets a row, and the player's row is found again by
		// reference after sorting. Example: player 50 s, opponents 48 s and one with no replay
		// gives the order 48, 50, none, so meIndex is 1.
		if (opponents.Length > 1) {
			Debug.Log("____SHOW RACE RESULTS____  Won/Lost Screen Start");
			RaceResultVS.Score[] scores = new RaceResultVS.Score[opponents.Length + 1];
			scores[0] = new RaceResultVS.Score {name = PublicProfile.GetMe().name, time = playerTime, profile = PublicProfile.GetMe()};
			for (int i = 0; i < opponents.Length; ++i) {
				OpponentDetails opponent = opponents[i];
				// An opponent whose replay did not load has no time.
				ReplayBike opponentBike;
				float? time = opponentBikes.TryGetValue(opponent, out opponentBike) ? opponentBike.replay.opponentFinishTime : null;
				scores[1 + i] = new RaceResultVS.Score {name = opponent.name, time = time, profile = opponent.profile};
			}
			// A rider without a finish time sorts last.
			RaceResultVS.Score me = scores[0];
			Array.Sort(scores, delegate(RaceResultVS.Score a, RaceResultVS.Score b) {
				return (a.time ?? float.MaxValue).CompareTo(b.time ?? float.MaxValue);
			});
			int meIndex = Array.IndexOf(scores, me);

			preloadedRaceResultVS.Init(scores, meIndex);
			Debug.Log("____SHOW RACE RESULTS____  Won/Lost Screen End meIndex=" + meIndex);
		} else {
			Debug.Log("____SHOW RACE RESULTS____  Not Won/Lost Screen");
			// Single-opponent screen: uses the first replay's time, with N/A passed as the text
			// for a missing time.
			float? opponentTime = replayBikes.Any() ? (float?)replayBikes.First().replay.opponentFinishTime : null;
			preloadedRaceResultVS.Init(TranlationStr.m_SelfName, RaceTimeUtil.FormatTime(playerTime,"N/A"), TranlationStr.m_Ace, RaceTimeUtil.FormatTime(opponentTime,"N/A"), isPlayingAgainstMyself, didPlayerWin);
		}

		Debug.Log("____SHOW RACE RESULTS____  MenusADD Start");
		toShow.Add(preloadedRaceResultVS);
		preloadedRaceResultVS = null;
		Debug.Log("____SHOW RACE RESULTS____  MenusADD End");

		// unlocked division / ace racer if winning career
		if (gameMode == GameMode.Career && !isWatchingReplay) {
			Divisions divisions = Divisions.instance;
			Debug.Log("____SHOW RACE RESULTS____  GAMEMOD 1");
			PrivateProfile privateProfile = PrivateProfile.instance;
			float? aceTime = logicSystem.aceTime;
			// Winning as ace needs both times and the player strictly faster than the ace.
			bool wonAsAce = aceTime != null && playerTime != null && aceTime > playerTime;
			
			Divisions.Unlocks unlocks = divisions.CheckDivisionUnlocked(
					currentTrackDescriptor, didPlayerWin, wonAsAce, isRacing: true, isRacingAce);
			Debug.Log("___________CurrentTrackDescriptor Name = "+currentTrackDescriptor.name + "  TIME = " + logicSystem.playerTime);
			Debug.Log("____SHOW RACE RESULTS____  GAMEMOD 2");
			
			GameAchievements.CareerTrackFinished(didPlayerWin);
			// gameCompleted is set when the game-over screen is added, so later wins skip it.
			if (didPlayerWin && !privateProfile.gameCompleted && divisions.IsGameWon()) {
				Debug.Log("____SHOW RACE RESULTS____  IF 1");
				GameOver gameOver = menuSystem.CreateMenu<GameOver>();
				Debug.Log("____SHOW RACE RESULTS____  IF 2");
				toShow.Add(gameOver);
				Debug.Log("____SHOW RACE RESULTS____  IF 3");
				privateProfile.gameCompleted = true;
				Debug.Log("____SHOW RACE RESULTS____  IF 4");
			}

			Debug.Log("____SHOW RACE RESULTS____  GAMEMOD 3");
			GoldenFrameUnlock.CheckAchievement(wonAsAce);
			
			if (unlocks.unlockedDivision) {
				toShow.Add(preloadedUnlockedDivision);
				preloadedUnlockedDivision = null;
			}

			Debug.Log("____SHOW RACE RESULTS____  GAMEMOD 4");
			if (unlocks.unlockedAce) {
				AcedCongrats acedCongrats = preloadedAcedCongrats;
				acedCongrats.trackName = currentTrackDescriptor.name;
				toShow.Add(acedCongrats);
				preloadedAcedCongrats = null;
			}
			Debug.Log("____SHOW RACE RESULTS____  GAMEMOD 5");
		}
		if (currentTrackDescriptor.name.GetHashCode() == TranlationStr.m_Forever.GetHashCode())
		{
			float? aceT =  logicSystem.aceTime;
			if (aceT != null && playerTime != null && aceT > playerTime && didPlayerWin)
			{
				UnLockCustom("career_rocket_mission_1");
			}
		}
		Debug.Log(currentTrackDescriptor.name);
		if (currentTrackDescriptor.name.GetHashCode() == TranlationStr.m_fat.GetHashCode() && didPlayerWin && PlayerPrefs.HasKey ("totalBackflips")) {

			int totalBackflips = PlayerPrefs.GetInt ("totalBackflips");
			if(totalBackflips > 0)
			{
				UnLockCustom("career_mission_2");
			}
		}
		if (currentTrackDescriptor.name.GetHashCode() == TranlationStr.m_mx.GetHashCode() && didPlayerWin && PlayerPrefs.HasKey ("totalFrontflips")) {

			int totalFrontflips = PlayerPrefs.GetInt ("totalFrontflips");
			if (totalFrontflips > 0)
			{
				UnLockCustom ("career_mission_3");
			}
			
		}
		Debug.Log("currentTrackName = " + currentTrackDescriptor.name + " currentTrackDescriptor.name == TranlationStr.m_blackHourse =" + (currentTrackDescriptor.name == TranlationStr.m_blackHourse));
		if (currentTrackDescriptor.name.GetHashCode() == TranlationStr.m_blackHourse.GetHashCode() && didPlayerWin) {

			Debug.Log("currentTrackName = " + currentTrackDescriptor.name + " currentTrackDescriptor.name == TranlationStr.m_blackHourse =" + (currentTrackDescriptor.name == TranlationStr.m_blackHourse));

			if (PlayerPrefs.HasKey ("totalBackflips")) {
				int totalBackflips = PlayerPrefs.GetInt ("totalBackflips");
				if (totalBackflips >= 6) {
					UnLockCustom ("career_mission_4");
				}
			}
		}
		if(currentTrackDescriptor.name.GetHashCode() == TranlationStr.m_DongKu.GetHashCode()){
			// Requires a finish under 38 seconds and at least one rocket used in this race.
			if(playerTime != null && playerTime < 38 && PlayerPrefs.HasKey("rocketsUsed"))
			{
				int rocketsUsed = PlayerPrefs.GetInt ("rocketsUsed");
				if (rocketsUsed > 0) {
					UnLockCustom ("career_rocket_mission_2");
					Debug.Log("55555555");
				}
			}
		}
		// The flip and rocket counters are reset after every result screen, whatever the track, so
		// the mission checks above see only the race just finished.
		PlayerPrefs.SetInt ("totalBackflips", 0);
		PlayerPrefs.SetInt ("totalFrontflips", 0);
		PlayerPrefs.SetInt ("rocketsUsed", 0);
		bool allBikeUnlock;
		// Checks the achievements bike1 to bike6 that are still locked. One unlocks with a
		// notification when every requirement of the unlocked-achievement kind is met; other
		// requirement kinds are not checked here. did_show_bikeN is written before any unlock, so
		// it holds false.
		for (int i = 1; i < 7; i++) {
			allBikeUnlock = true;
			AchievementSystem achievementSystem = AchievementSystem.instance;
			Achievements.Achievement bike = achievementSystem.GetAchievement ("bike" + i);
			if (bike != null && bike.unlocked == false) {

				for (int k = 0; k < bike.requirements.Count; k++) {
					Achievements.Requirement request = bike.requirements [k];
					if (request is Achievements.UnlockedAchievementRequirement) {
						Achievements.UnlockedAchievementRequirement unAchieved = request as Achievements.UnlockedAchievementRequirement;
						Achievements.Achievement ach = AchievementSystem.instance.GetAchievement (unAchieved.achievementId);
						if (ach.unlocked == false) {
							allBikeUnlock = false;
							Debug.LogError ("!ach.unlocked " + ach.description + " bike id = " + i);
						}
					}
				}
				string key = "did_show_bike" + i;
				Debug.Log ("_________________ i=" + i + " bike.unlocked" + bike.unlocked);
				AchievementSystem.instance.SetVariable (key, bike.unlocked ? true : false);
				AchievementSystem.instance.SaveIfDirty ();
				if (allBikeUnlock) {
					bike.Unlock (Achievements.DisplayMode.Notification);
				}

			}
		} 
		// A bike number of 0 or more adds the unlocked-bike menu last.
		int unlockedBikeNumber = GameAchievements.CheckShowBikeUnlocked();
		Debug.Log("____SunlockedBikeNumber=" + unlockedBikeNumber);
		if (unlockedBikeNumber >= 0) {
			UnlockedBike unlockedBike = menuSystem.CreateMenu<UnlockedBike>();
			unlockedBike.Initialize (unlockedBikeNumber);
			toShow.Add (unlockedBike);
		}


		menuSystem.Push(toShow);
		
		if (didPlayerWin) {
			GameSoundManager.instance.PlayRaceWon();
		} else {
			GameSoundManager.instance.PlayRaceLost();
		}

		if (Config.instance.enableRockets) {
			if (gameMode == GameMode.Career || gameMode == GameMode.ReplayAttack) {
				if (GameABTests.rocketPopupRefillEnabled) {
					BuyMoreRocketsPopup();
				}
			}
		}
		Debug.Log("____SHOW RACE RESULTS____  End");
	}

	/// <summary>
	/// After using a rocket and running out, a refill popup appears with a 1 in 5 chance
	/// (Random.Range(0, 5) yields 0 to 4). After a loss without a rocket, a 1 in 20 chance starts a
	/// rocket purchase directly.
	/// </summary>
	void BuyMoreRocketsPopup() {
		LogicSystem logicSystem = LogicSystem.instance;
		if (logicSystem.usedRocket && logicSystem.availableRockets == 0 && UnityEngine.Random.Range(0, 5) == 0) {
			BuyRocketsPopup popup = PopupSystem.instance.CreatePopup<BuyRocketsPopup>("BuyRockets");
			popup.Init(true, "refill", null);
			PopupSystem.instance.Push(popup);
		} else if (!logicSystem.usedRocket && !didPlayerWin && UnityEngine.Random.Range(0, 20) == 0) {
			RecvAndroidMessage.BuyRocket(null, "rocket20");
		}
	}

	/// <summary>
	/// Destroys the menu's object if one is held and always clears the caller's field through ref.
	/// </summary>
	private void ReleasePreloadedMenu<T>(ref T menuToRelease) where T:Menu {
		if (menuToRelease!=null) Destroy(menuToRelease.gameObject);
		menuToRelease = null;
	}

	/// <summary>
	/// Hides the live player bike and shows the recorded run instead. When no replay of the run
	/// exists, it builds one from the recorder's file at the max z bound with the player's start
	/// number, then deletes the file; if that load fails it stops. Each call resets replay timing,
	/// rewinds every replay bike and points the camera at the player's replay. Without a recorder
	/// nothing happens.
	/// </summary>
	public void ReplayRace() {
		if (playerBike != null && playerBike.replayRecorder != null) {
			playerBike.gameObject.SetActive(false);
			playerBike.bikeShadow.gameObject.SetActive(false);
			playerBike.riderShadow.gameObject.SetActive(false);
			if (replayPlayerBike == null) {
				if (playerBike.replayRecorder.filepath != null && File.Exists(playerBike.replayRecorder.filepath)) {
					replayPlayerBike = ReplayBike.LoadFromFile(playerBike.replayRecorder.filepath, playerBike.playerBikeNode);
				}

				if (replayPlayerBike == null) return;

				replayPlayerBike.transform.localPosition = new Vector3(0, 0, GetMaxBikeZBounds());
				replayPlayerBike.Setup(track, environmentInfo, 1);
				replayBikes.Add(replayPlayerBike);
				allBikes.Add(replayPlayerBike);
				replayPlayerBike.SetPlayerStartNumber(playerBike.playerStartNumber);
				// Once the bike is built from the file it is deleted; later calls reuse
				// replayPlayerBike instead of reading it again.
				playerBike.replayRecorder.DeleteFile();
			}
			if (replayPlayerBike != null) {
				LogicSystem.instance.ReplayRaceReset();
				foreach (ReplayBike bike in replayBikes) {
					bike.RestartFromBeginning();
				}
				bikeCamera.FollowBike(replayPlayerBike);
				bikeCamera.RestartFromBeginning();
			}
		}
	}

	public bool isReplayingRace {
		get {
			return replayPlayerBike != null;
		}
	}

	public void OnFinishCountdown() {
	}

	/// <summary>
	/// While watching a replay, only a reset of the first replay bike triggers the camera's reset
	/// handling.
	/// </summary>
	public void BikeResetInReplay(ReplayBike replayBike) {
		if (isWatchingReplay && replayBike == replayBikes[0]) {
			bikeCamera.BikeReset(0.75f);
		}
	}
}
