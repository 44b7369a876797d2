/*
 * Runs the race rules on each physics step as a singleton: FixedUpdate ticks either the player
 * path or, when no player bike exists, a path driven by a replay bike. The player path advances
 * the race clock, shows laps, runs the start countdown, detects the finish line, steps through
 * results, menus and the after-race replay, and tracks stunts. Stunts go into shared pending
 * fields that are committed to totals and maxima only after the bike goes two seconds without
 * crashing, and a crash wipes them. ResetSystem clears per-race state and needs startGate
 * assigned.
 */
using UnityEngine;

public class LogicSystem : MonoSingleton<LogicSystem>
{
	public StartGate startGate;
	
	/* Stunt scoring */
	private const int flipCheckpointsSize = 4;
	private float waitBeforeDisplayingResultsTimer = 0;
	private static float timeBeforeResults = 1f;
	private static float timeBeforeReplay = 4.5f;
	/// <summary>
	/// Quarter-turn bounds that FindFlipCheckpoint uses to map an angle to a quadrant from 0 to 3.
	/// </summary>
	private float[] flipCheckpoints = new float[flipCheckpointsSize];

	/// <summary>
	/// Highest lap reached while the clock runs; starting at 1 means lap 1 never counts as new
	/// progress.
	/// </summary>
	private int lastLapState = 1;
	private int lastLap;

	private bool hasShownRaceResults;
	private bool isReplayingRace;
	
	public bool levelFinished { get; private set; }
	public bool crossedFinishLine { get; private set; }
	public bool raceStarted { get; private set; }

	public float? winTime { get; set; }

	public float? aceTime { get; set; }

	private float xPosPreviousFrame;

	private float interpolatedTimeToRemove;
	
	private const int nocrashTimerStart = 0;
	private const float nocrashTimerSuccess = 2; //Time required to not crash and get pending stunt results

	private float wheelyTimer;
	private float stoppieTimer;

	/// <summary>
	/// Each of these is null when nothing is pending, 0 once a stunt has just been recorded, and
	/// positive while the two-second survival wait runs.
	/// </summary>
	private float? nocrashWheelyTimer;
	private float? nocrashStoppieTimer;
	private float? nocrashBackflipTimer;
	private float? nocrashFrontflipTimer;

	private float lastGroundPos;
	private int consecutiveBackflips;
	private int consecutiveFrontflips;
	private int timePerFlip;

	private int backflipCheckpoint;
	private int frontflipCheckpoint;

	//Pending stunt results are to achieve stunts and not crash for nocrashBackflipTimer seconds
	private int pendingBackflips;
	private int pendingConsecutiveBackflips;
	private int pendingFrontflips;
	private int pendingConsecutiveFrontflips;
	private float pendingWheelyDuration;
	private float pendingStoppieDuration;

	private float m_maxWheely;
	private float m_maxStoppie;

	private int totalBackflips;
	private int maxConsecutiveBackflips;

	private int totalFrontflips;
	private int maxConsecutiveFrontflips;
	public float raceClock { get; private set; }
	public bool isRaceClockRunning { get; private set; } //True after countdown, false when the race is finished.

	/// <summary>
	/// How long the race has been, measured from the time the player passes the finish line.
	/// </summary>
	public float endClock { get; private set; }

	public float? playerTime { get; private set; } //The player's finish time.

	/// <summary>
	/// While the clock runs this is raceClock; once it has stopped with a nonzero clock it adds
	/// endClock, the time counted after crossing the finish.
	/// </summary>
	public float replayTime {
		get {
			if (isRaceClockRunning) {
				return raceClock;
			}
			else if (raceClock > 0) {
				return raceClock + endClock;
			}
			else {
				return 0;
			}
		}
	}

	public float? timeLeft { get; set; }
	public int? restartsLeft { get; set; }
	private float secsBetweenRestarts = 10;

	public float maxX { get; private set; }

	public float maxWheely { get { return m_maxWheely; } }
	public float maxStoppie { get { return m_maxStoppie; } }
	public int maxFrontflip { get { return maxConsecutiveFrontflips; } }

	public bool usedRocket;
	public int rocketsUsed;

	public long availableRockets {
		get {
			return Purchases.instance.GetNumberOfAvailableRockets();
		}
	}
	
	/// <summary>
	/// Time before we allow the player to restart again, specified as an
	/// unscaled time.
	/// </summary>
	private float nextAllowedRestart;

	/// <summary>
	/// Rockets are refused in Challenge mode, when there is no bike or bike node, on tracks that
	/// disallow them, when none are available, or while one is already enabled.
	/// </summary>
	public bool canUseRocket
	{
		get
		{
			GameSystem gameSystem = GameSystem.instance;
			bool allowedInGameMode = gameSystem.gameMode != GameSystem.GameMode.Challenge;
			PlayerBike bike = gameSystem.playerBike;
			if (bike != null && bike.bikeNode != null && allowedInGameMode)
			{
				return gameSystem.currentTrackDescriptor.allowRockets && availableRockets > 0 && !bike.bikeNode.rocketEnabled;
			}
			return false;
		}
	}
	
	/// <summary>
	/// timeLeft is cleared only here and not in ResetSystem, so a per-race reset keeps a
	/// challenge's remaining time and restart count.
	/// </summary>
	protected override void Init() 
	{
		ResetSystem();
		timeLeft = null;
		
		for (int i = 0; i < flipCheckpointsSize; i++)
		{
			// i = 0..3 gives (i+1)/4 of a full turn: π/2, π, 3π/2 and 2π.
			flipCheckpoints[i] = ((float)(i + 1) / 4) * 2 * Mathf.PI;
		}
	}
		
	/// <summary>
	/// Returns true if we're allowed to restart currently. Restarting is
	/// disabled in the first split second, unless the player has already
	/// crossed the finish line.
	/// </summary>
	/// <returns></returns>
	public bool IsAllowedToRestart()
	{
		// Skip check for first 0.5 seconds
		bool allowed = nextAllowedRestart < Time.realtimeSinceStartup 
						|| raceClock > 0.5f || crossedFinishLine;
		// A null budget means no limit; a time or restart budget of zero or less blocks restarting
		// even when the time check above passes.
		allowed = allowed && (!timeLeft.HasValue || timeLeft.Value > 0);
		allowed = allowed && (!restartsLeft.HasValue || restartsLeft.Value > 0);
		return allowed;
	}
	
	public void Restart()
	{
		// With restartsLeft null the decrement leaves it null; a limited count drops by one, for
		// example from 3 to 2.
		nextAllowedRestart = Time.realtimeSinceStartup + secsBetweenRestarts;
		
		if (restartsLeft.HasValue)
		{
			restartsLeft--;
		}
	}

	/// <summary>
	/// Resets only the clock and countdown so the finished race can replay, keeping stunt results,
	/// finish flags and player time, unlike ResetSystem.
	/// </summary>
	public void ReplayRaceReset()
	{
		raceClock = 0;
		isRaceClockRunning = false;
		endClock = 0;
		ResetCountdown();
		finishedCountdown = false;
		startGate.Reset ();
	}

	public void ResetSystem ()
	{
		levelFinished = false;
		crossedFinishLine = false;
		hasShownRaceResults = false;
		isReplayingRace = false;
		usedRocket = false;
		rocketsUsed = 0;
		waitBeforeDisplayingResultsTimer = 0;
		raceClock = 0;
		isRaceClockRunning = false;
		endClock = 0;
		playerTime = null;
		lastLapState = 1;
		maxX = 0;
		
		ResetStuntVariables();
		ResetCountdown();
		finishedCountdown = false;
		startGate.Reset ();
	}

	public bool finishedCountdown { get; private set; }
	private float countdownTime;

	private void ResetCountdown()
	{
		bool isInGame = MonoSingleton<GameSystem>.hasInstance 
						&& !MonoSingleton<GameSystem>.instance.isWatchingReplay;
		// The countdown is 1.2 s when recording a movie, when no GameSystem exists or when a
		// replay is being watched, and 0.6 s otherwise.
		countdownTime = DebugSettings.instance.recordMovie || !isInGame ? 1.2f : 0.6f;
	}

	private void ResetStuntVariables()
	{
		ResetPendingStuntVariables();
		m_maxWheely = 0f;
		m_maxStoppie = 0f;
		totalBackflips = 0;
		totalFrontflips = 0;
		maxConsecutiveBackflips = 0;
		maxConsecutiveFrontflips = 0;
	}

	private void ResetPendingStuntVariables()
	{
		backflipCheckpoint = -1;
		frontflipCheckpoint = 4;
		wheelyTimer = 0;
		stoppieTimer = 0;
		nocrashWheelyTimer = null;
		nocrashStoppieTimer = null;
		nocrashBackflipTimer = null;
		nocrashFrontflipTimer = null;
		pendingBackflips = 0;
		pendingFrontflips = 0;
		pendingConsecutiveBackflips = 0;
		pendingConsecutiveFrontflips = 0;
		pendingWheelyDuration = 0f;
		pendingStoppieDuration = 0f;
		consecutiveBackflips = 0;
		consecutiveFrontflips = 0;
	}
	
	/// <summary>
	/// Pausing freezes every clock here, since they all advance only through these ticks.
	/// </summary>
	void FixedUpdate()
	{
		GameSystem gameSystem = MonoSingleton<GameSystem>.instance;
		if (gameSystem.isPaused)
			return;
		
		if (MonoSingleton<GameSystem>.instance.isLevelLoaded)
		{
			float dt = Time.deltaTime;
			
			// Without a player bike the race clock and laps follow the first replay bike instead.
			if (gameSystem.playerBike == null)
			{
				TickWithReplay(dt);
			}
			else
			{
				TickWithPlayer(dt);
			}
		}
	}

	void TickCountdown(float dt)
	{
		// Once the countdown reaches zero it is held there; replays and movie recording finish it
		// at once, while a live player must press throttle or powerup before the race clock
		// starts.
		if (!finishedCountdown)
		{
			countdownTime -= dt;
			if (countdownTime <= 0f)
			{
				countdownTime = 0f;
                GameSystem gameSystem = GameSystem.instance;
                if (gameSystem.isWatchingReplay //Ghost rider replay
                    || gameSystem.isReplayingRace //Aftermovie 
					|| DebugSettings.instance.recordMovie)
                {
				    FinishCountdown ();
                }
                else
                {
					if (gameSystem.controls.state.throttle 
						|| gameSystem.controls.state.powerup) //throttle or nitro wakes up engine
					{
						FinishCountdown();
					}
				}
			}
		}
	}

	public void FinishCountdown()
	{
		GameSystem gameSystem = GameSystem.instance;
		finishedCountdown = true;
		gameSystem.OnFinishCountdown();
		isRaceClockRunning = true;
		BikeCamera camera = gameSystem.bikeCamera;
		if (camera.zoomTo != 0)
		{
			camera.ZoomOutOver(2);
		}
	}

	private void CheckStoppie(PlayerBike bike, float dt)
	{
		if (!isRaceClockRunning)
		{
			return;
		}
		
		// A stoppie counts while the front wheel has been in the air under 0.2 s and the rear over
		// 0.2 s. The timer clears only when the rear wheel touches, so other states, such as both
		// wheels up, keep its value.
		if (bike.frontWheel.inAirForTime < 0.2f && bike.rearWheel.inAirForTime > 0.2f)
		{
			stoppieTimer += dt;
			if (stoppieTimer > 1f)
			{
				MonoSingleton<GameSystem>.instance.hud.ShowStoppie(stoppieTimer);
			}
		} 
		else if (bike.isRearWheelInContact)
		{
			stoppieTimer = 0;
		}

		OnMaxStoppieChanged(stoppieTimer);
	}

	private void CheckWheely(PlayerBike bike, float dt)
	{
		if (!isRaceClockRunning)
		{
			return;
		}
		
		// Mirrors CheckStoppie with the wheels swapped, and shows no HUD message.
		if (bike.rearWheel.inAirForTime < 0.2f && bike.frontWheel.inAirForTime > 0.2f)
		{
			wheelyTimer += dt;
		} else if (bike.isFrontWheelInContact)
		{
			wheelyTimer = 0;
		}

		OnMaxWheelyChanged(wheelyTimer);
	}

	private int FindFlipCheckpoint(float angle)
	{
		// Only the first three bounds are tested: below π/2 gives 0, below π gives 1, below 3π/2
		// gives 2, and anything else, 2π included, gives 3. Example: 4.0 rad is past π but under
		// about 4.71, so 2.
		for (int i = 0; i < flipCheckpointsSize - 1; i++)
		{
			if (angle < flipCheckpoints[i])
			{
				return i;
			}
		}
		return flipCheckpointsSize - 1;
	}

	private void CheckBackFlip(float dt, float angle)
	{
		int currentCheckpoint = FindFlipCheckpoint(angle);
		// A backflip needs the quadrant to climb one step at a time from the -1 start: 0, 1, 2, 3.
		// Reaching 3 counts a flip and rearms at -1, so the next step into 0 begins the following
		// flip. Turning the other way moves the checkpoint back down, and the wrap from 0 to 3
		// rearms it without counting.
		int checkpointDifference = Mathf.Abs(currentCheckpoint - backflipCheckpoint);
		
		if (checkpointDifference == 1)
		{
			if (currentCheckpoint == flipCheckpointsSize - 1)
			{
				backflipCheckpoint = -1;
				pendingBackflips++;

				// A positive timer means the bike has landed since the last flip, so the streak
				// restarts at one; while still airborne the timer stays 0 and flips in the same
				// jump keep adding up.
				if (nocrashBackflipTimer != null && (float) nocrashBackflipTimer > 0)
				{
					consecutiveBackflips = 0;
				}
				
				consecutiveBackflips++;
				if (consecutiveBackflips > pendingConsecutiveBackflips)
				{
					pendingConsecutiveBackflips = consecutiveBackflips;
				}

				// Zero arms the timer, which starts counting on the first grounded tick and
				// commits the pending flips after 2 s.
				nocrashBackflipTimer = 0f;
			}
			else
			{
				backflipCheckpoint = currentCheckpoint;
			}
		} else if (currentCheckpoint == (flipCheckpointsSize - 1) && backflipCheckpoint == 0)
		{
			backflipCheckpoint = -1;
		}
	}

	private void CheckFrontFlip(float dt, float angle)
	{
		int currentCheckpoint = FindFlipCheckpoint(angle);
		// Mirrors CheckBackFlip with the quadrant descending 3, 2, 1, 0 from the start value of 4;
		// reaching 0 counts a flip and rearms at 4, and the wrap from 3 to 0 rearms without
		// counting.
		int checkpointDifference = Mathf.Abs(currentCheckpoint - frontflipCheckpoint);
		
		if (checkpointDifference == 1)
		{
			if (currentCheckpoint == 0) //last checkpoint
			{
				frontflipCheckpoint = flipCheckpointsSize;
				pendingFrontflips++;

				if (nocrashFrontflipTimer != null && (float) nocrashFrontflipTimer > 0)
				{
					consecutiveFrontflips = 0;
				}

				consecutiveFrontflips++;
				if (consecutiveFrontflips > pendingConsecutiveFrontflips)
				{
					pendingConsecutiveFrontflips = consecutiveFrontflips;
				}

				nocrashFrontflipTimer = 0f;
			}
			else
			{
				frontflipCheckpoint = currentCheckpoint;
			}
		} else if (currentCheckpoint == 0 && frontflipCheckpoint == flipCheckpointsSize -1)
		{
			frontflipCheckpoint = flipCheckpointsSize;
		}
	}

	void OnMaxWheelyChanged(float value)
	{
		// Called every tick with the running timer; only a duration beating both the pending and
		// the committed best becomes pending, which restarts the survival wait at 0. Example:
		// maxWheely 1.2, pending 0 and timer 1.3 make pending 1.3.
		if (value > pendingWheelyDuration && value > maxWheely)
		{
			pendingWheelyDuration = value;
			nocrashWheelyTimer = 0;
		}
	}

	void OnMaxStoppieChanged(float value)
	{
		if (value > pendingStoppieDuration && value > maxStoppie)
		{
			pendingStoppieDuration = value;
			nocrashStoppieTimer = 0;
		}
	}
	
	void TickWithPlayer(float dt)
	{
		DebugSettings debugSettings = DebugSettings.instance;
		TurboNet turboNet = TurboNet.instance;
		GameSystem gameSystem = GameSystem.instance;
		
		PlayerBike player = gameSystem.playerBike;
		TrackMesh track = gameSystem.track;

		// The clock advances before anything else reads it this tick, and the gate opens as soon
		// as the clock is positive.
		if (isRaceClockRunning)
		{
			raceClock += dt;
		}
		if (raceClock > 0) {
			startGate.Open ();
		}
		int currentLapNumber = track.GetLapNumberFromPosition(player.riderPos.x);

		if (currentLapNumber != lastLap)
		{
		    //HACK: don't tell them they're at lap 1
			//      unless they've actually passed the start line
			lastLap = currentLapNumber;
			if (currentLapNumber != 1) {
            	gameSystem.hud.ShowLap(currentLapNumber, gameSystem.currentTrackDescriptor.laps);
			}
		}
		
		TickCountdown(dt);
		
		// Check win condition first
		if (debugSettings.winAfterTime > 0 
		    && raceClock >= debugSettings.winAfterTime
		    && turboNet.game != "madskillsmotocross2-release")
		{
			// Debug settings can force a finish unless the network game id equals the release
			// value; a forced loss also sets raceClock to 99999, which then becomes the recorded
			// player time.
			currentLapNumber = track.numLaps;
			crossedFinishLine = true;
		}
		else if (debugSettings.loseAfterTime > 0 
		         && raceClock >= debugSettings.loseAfterTime
		         && turboNet.game != "madskillsmotocross2-release")
		{
			currentLapNumber = track.numLaps;
			crossedFinishLine = true;
			raceClock = 99999;
		}
		
		if (isRaceClockRunning && lastLapState < currentLapNumber)
		{
			lastLapState = currentLapNumber;
		}
		
		// In a play-time-limited challenge, running out of time stops finish detection and maxX
		// tracking and sends the race into the results path with no player time.
		bool stopBikeDueToTimeLimit = 
			Config.instance.challengeType == Config.ChallengeType.LimitPlayTime
			&& timeLeft != null
			&& timeLeft <= 0;
		
		if (!stopBikeDueToTimeLimit)
		{
			if (player.riderPos.x > track.finishLinePosition && !crossedFinishLine && !player.hasCrashed)
			{
				crossedFinishLine = true;

				// The share of this tick spent before the line is c = b/a, so d = 1 - c of dt came
				// after it. Example: previous x 98, now 102, line at 100, dt 0.02: a = 4, b = 2, c
				// = 0.5, and 0.01 s is taken off the finish time.
				var a = player.riderPos.x - xPosPreviousFrame;
				var b = track.finishLinePosition - xPosPreviousFrame;
				
				var c = b/a;
				var d = 1- c;
				interpolatedTimeToRemove = dt * d;
			}
			
			if (!player.hasCrashed)
			{
				// maxX never drops and never passes the finish line, because Clamp uses the old
				// maxX as its floor.
				maxX = Mathf.Clamp(player.bikePos.x, maxX, track.finishLinePosition);
			}
		}

		if (crossedFinishLine || stopBikeDueToTimeLimit)
		{
			// The timer below grows by dt each tick, so this block runs on the first finishing
			// tick only: it stops the bike, forces pending stunts to commit, decides the win and
			// records the time.
			if (waitBeforeDisplayingResultsTimer == 0)
			{
				gameSystem.CutEngineAndBreak();
				AwardPendingAchievementOnFinish();
				bool didWinRace = DidPlayerWin();
				if (stopBikeDueToTimeLimit)
				{
					playerTime = null;
				}
				else
				{
					gameSystem.CrossedFinishLine(didWinRace);
					playerTime = raceClock - interpolatedTimeToRemove;
					GameAchievements.CrossedFinishLine(didWinRace, (float) playerTime);
				}
			}
			
			waitBeforeDisplayingResultsTimer += dt;

			// Results advance through an else-if chain: after 1 s the end menus show once, then at
			// 4.5 s the race is finished and replayed. During replays a new replay starts once
			// raceClock passes playerTime plus 4.5 s; with no player time, as after a time-limit
			// stop, this branch never triggers.
			if (isReplayingRace)
			{
				float? pTime = playerTime != null ? playerTime + timeBeforeReplay : null;
				if (pTime != null && raceClock > pTime)
				{
					gameSystem.ReplayRace();
				} 
			} 
			else if (waitBeforeDisplayingResultsTimer >= timeBeforeResults && !hasShownRaceResults)
			{
				hasShownRaceResults = true;
				gameSystem.ShowEndRaceMenus();
			}
			else if (waitBeforeDisplayingResultsTimer >= timeBeforeReplay)
			{
				isReplayingRace = true;
				levelFinished = true;
				gameSystem.FinishRace();
				gameSystem.ReplayRace();
			}

			// endClock counts time after the finish and feeds replayTime.
			endClock += dt;
		} 
		else if (timeLeft != null && isRaceClockRunning 
		         && MonoSingleton<GameSystem>.hasInstance
		         && MonoSingleton<GameSystem>.instance.gameMode
			     == GameSystem.GameMode.Challenge)
		{
			// Remaining challenge time drains only while the clock runs and the results path has
			// not begun.
			timeLeft -= dt;
		}
		
		// Stored after the finish check so the next tick's interpolation sees this tick's
		// position.
		xPosPreviousFrame = player.riderPos.x;
	
		// A crash discards every uncommitted stunt and skips the stunt checks for this tick.
		if (player.hasCrashed)
		{
			ResetPendingStuntVariables();
			return;
		}

		if (!levelFinished)
		{
			CheckStoppie(player, dt);
			CheckWheely(player, dt);
			
			float playerBikeRotation = player.bikeRotation;
			// Normalizing to [0, 2π) lets FindFlipCheckpoint use fixed quarter bounds, however
			// much rotation has built up.
			playerBikeRotation = NormalizeAngle(playerBikeRotation);
			CheckBackFlip(dt, playerBikeRotation);
			CheckFrontFlip(dt, playerBikeRotation);
			PendingChangeTimers(dt,player.isAirborne);
		}
	}
	
	/// <summary>
	/// Converts to turns and keeps the fractional part, mirrored for negatives. Example: -π/2 is
	/// -0.25 turns, becomes 0.75, and returns 3π/2. A negative whole turn such as -2π returns 2π,
	/// which FindFlipCheckpoint still maps to quadrant 3.
	/// </summary>
	float NormalizeAngle(float a)
	{
		var once = a / (2.0f * (float) Mathf.PI);
		if (once < 0.0f)
		{
			once = -once;
			once -= Mathf.Floor(once);
			once = 1.0f - once;
		} else
		{
			once -= Mathf.Floor(once);
		}
		return once * (2.0f * (float) Mathf.PI);
	}

	/// <summary>
	/// After ticking all four timers, each one that has reached 2 s commits its stunt: wheelie and
	/// stoppie maxima are replaced, flip totals are added and saved to PlayerPrefs, streak records
	/// are kept if higher, and the timer returns to null. Achievements are reported once if
	/// anything was committed.
	/// </summary>
	void PendingChangeTimers(float dt, bool bikeIsAirborne)
	{
		IncrementTimerIfNeeded(dt, ref nocrashWheelyTimer, bikeIsAirborne);
		IncrementTimerIfNeeded(dt, ref nocrashStoppieTimer, bikeIsAirborne);
		IncrementTimerIfNeeded(dt, ref nocrashBackflipTimer, bikeIsAirborne);
		IncrementTimerIfNeeded(dt, ref nocrashFrontflipTimer, bikeIsAirborne);

		bool didAchieveStunts = false;

		if (nocrashWheelyTimer != null && (float) nocrashWheelyTimer >= nocrashTimerSuccess)
		{
			// Overwriting is enough because OnMaxWheelyChanged only stores a pending value above
			// the current max.
			m_maxWheely = pendingWheelyDuration;
			pendingWheelyDuration = 0;
			nocrashWheelyTimer = null;
			didAchieveStunts = true;
		}

		if (nocrashStoppieTimer != null && (float) nocrashStoppieTimer >= nocrashTimerSuccess)
		{
			m_maxStoppie = pendingStoppieDuration;
			pendingStoppieDuration = 0;
			nocrashStoppieTimer = null;
			didAchieveStunts = true;
		}

		if (nocrashBackflipTimer != null && (float) nocrashBackflipTimer >= nocrashTimerSuccess)
		{
			totalBackflips += pendingBackflips;

			PlayerPrefs.SetInt("totalBackflips", totalBackflips);
			
			if (pendingConsecutiveBackflips > maxConsecutiveBackflips)
			{
				maxConsecutiveBackflips = pendingConsecutiveBackflips;
			}

			pendingBackflips = 0;
			consecutiveBackflips = 0;
			pendingConsecutiveBackflips = 0;
			nocrashBackflipTimer = null;
			didAchieveStunts = true;
		}

		if (nocrashFrontflipTimer != null && (float) nocrashFrontflipTimer >= nocrashTimerSuccess)
		{
			totalFrontflips += pendingFrontflips;

			PlayerPrefs.SetInt("totalFrontflips", totalFrontflips);
			
			if (pendingConsecutiveFrontflips > maxConsecutiveFrontflips)
			{
				maxConsecutiveFrontflips = pendingConsecutiveFrontflips;
			}

			pendingFrontflips = 0;
			consecutiveFrontflips = 0;
			pendingConsecutiveFrontflips = 0;
			nocrashFrontflipTimer = null;
			didAchieveStunts = true;
		}

		if (didAchieveStunts)
		{
			GameAchievements.DidStunts(totalBackflips, maxConsecutiveBackflips, totalFrontflips, maxConsecutiveFrontflips, m_maxStoppie, m_maxWheely);
		}
	}

	/// <summary>
	/// A timer at exactly 0 waits for the bike to touch the ground before it starts; once positive
	/// it keeps counting whether airborne or not, and a null timer stays null.
	/// </summary>
	void IncrementTimerIfNeeded(float dt, ref float? timer, bool bikeIsAirborne) //Use ref to modify timer object in caller's context, not locally
	{
		if (timer != null)
		{
			if (timer == 0 && bikeIsAirborne == false)
			{
				timer += dt;
			} 
			else if ((float) timer > 0) //aka time has started to count.
			{
				timer += dt;
			}
		}
	}

	void AwardPendingAchievementOnFinish()
	{
		// A comparison against a null nullable is false, so only timers with something pending
		// jump to the 2 s mark, and the call with dt 0 then commits them at once.
		if (nocrashBackflipTimer >= 0)
		{
			nocrashBackflipTimer = nocrashTimerSuccess;
		}
		if(nocrashFrontflipTimer >= 0)
		{
			nocrashFrontflipTimer = nocrashTimerSuccess;
		}
		if (nocrashStoppieTimer >= 0)
		{
			nocrashStoppieTimer = nocrashTimerSuccess;
		}
		if (nocrashWheelyTimer >= 0)
		{
			nocrashWheelyTimer = nocrashTimerSuccess;
		}

		PendingChangeTimers(0, false);
	}
	
	/// <summary>
	/// After the countdown, once the clock passes the opponent's finish time plus 3 s, it marks the
	/// level finished and loads the menu scene once, popping the menu stash when loaded. Unlike the
	/// player path, the clock advances only after that check, and each new lap is shown when first
	/// reached.
	/// </summary>
	void TickWithReplay(float dt)
    {
		GameSystem gameSystem = GameSystem.instance;
		TrackMesh track = gameSystem.track;

		Replay opponent = gameSystem.GetReplayBike(0).replay;
		float posX = opponent.riderPos.x;
		
		TickCountdown(dt);
        if (raceClock > 0) {
            startGate.Open ();
        }
		if (!levelFinished && raceClock > opponent.opponentFinishTime + 3)
		{
            levelFinished = true;
			
			SceneLoader.Load(Scenes.menuScene, () => {
				MenuSystem menuSystem = MonoSingleton<MenuSystem>.instance;
				menuSystem.StashPop();
			}, null, null);
			
			return;
		}

		if (isRaceClockRunning)
		{
			raceClock += dt;
		}

		int currentLapNumber = track.GetLapNumberFromPosition(posX);

        if (isRaceClockRunning && lastLapState < currentLapNumber)
        {
			gameSystem.hud.ShowLap(currentLapNumber, gameSystem.currentTrackDescriptor.laps);
			lastLapState = currentLapNumber;
        }
    }
	
	private bool DidPlayerWin()
	{
		GameSystem gameSystem = GameSystem.instance;
		// In a play-time-limited challenge, having no time left is a loss even if the line was
		// crossed.
		if (gameSystem.gameMode == GameSystem.GameMode.Challenge)
		{
			if (Config.instance.challengeType == Config.ChallengeType.LimitPlayTime)
			{
				if (timeLeft != null && timeLeft <= 0)
				{
					return false;
				}
			}
		}
		// Without a winTime any finish counts as a win; with one the player's interpolated finish
		// time must be within it.
		return winTime != null ? crossedFinishLine && raceClock - interpolatedTimeToRemove <= winTime : true;
	}
}
