/*
 * Drives the on-screen race controls. Start keeps one button layout (diagonal or straight, tablet
 * or phone) and destroys the rest, nulling their fields so later code can tell which layout
 * survived. It then rescales colliders for the screen's physical height and records button
 * positions that InvertControls mirrors from. ProcessTouches raycasts every touch into the UI and
 * compares the result with the objects held on the previous call, sending press and release calls
 * to HUDButton components, which write into the shared touchController. Update refreshes restart
 * buttons, timer labels, rocket and auto-throttle buttons, and the opponent arrow every frame.
 */
using System.Linq;
using static Controls;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class HUD : MonoBehaviour {
    [SerializeField] private UICamera uiCamera;
    [SerializeField] private Material lineMaterial;
    [SerializeField] private OpponentArrow opponentArrowTemplate;

	/// <summary>
	/// Shown whenever race buttons are shown; Update sets this every frame.
	/// </summary>
	public GameObject BuyRockets;
	
    [SerializeField] private GameObject accelerateAndBrake;
    [SerializeField] private GameObject accelerate;
    [SerializeField] private GameObject brake;
    [SerializeField] private GameObject idle;
    [SerializeField] private GameObject accelerateAndBrakeDiagonal;
    [SerializeField] private GameObject accelerateDiagonal;
    [SerializeField] private GameObject brakeDiagonal;
    [SerializeField] private GameObject idleDiagonal;
    [SerializeField] private GameObject lean;
    [SerializeField] private GameObject leanLeft;
    [SerializeField] private GameObject leanRight;
    [SerializeField] private GameObject gumblerForfeit;
    [SerializeField] private GameObject pauseAndRestart;
    [SerializeField] private GameObject pauseAndRestartTablet;
    [SerializeField] private GameObject rocket;
    [SerializeField] private UISprite rocketSprite;
    [SerializeField] private UIAnchor rocketAnchor;
    [SerializeField] private GameObject restartTablet;
    [SerializeField] private UIAnchor restartAnchorTablet;
    /// <summary>
    /// At Start the last of these that is active supplies restartAnimator; Update shows or hides
    /// all of them every frame.
    /// </summary>
    [SerializeField] private GameObject[] restartButtons;
    /// <summary>
    /// Each label shows restarts left if there is a restart limit, otherwise the remaining time.
    /// </summary>
    [SerializeField] private UILabel[] timerLabels;
    /// <summary>
    /// Shifted vertically at Start; in the phone layout the restartTablet entry is filtered out
    /// first.
    /// </summary>
    [SerializeField] private BoxCollider[] bikeControlButtons;
    [SerializeField] private BoxCollider rocketButton;
    [SerializeField] private MultiVsStrip stripMultiVs;
    [SerializeField] private OneVsOneStrip stripOneVsOne;
    [SerializeField] private LapStrip stripLap;
    [SerializeField] private StoppieDisplay stoppieDisplay;
    [SerializeField] private UILabel numberOfRocketsLabel;
    [SerializeField] private GameObject autoThrottleButton;
    [SerializeField] private UIAnchor autoThrottleAnchor;

    /// <summary>
    /// Created in Awake, before Start runs, so Reset and ProcessTouches always have a controller;
    /// HUDButton writes its flags.
    /// </summary>
    public InputController touchController { get; private set; }

    /// <summary>
    /// Its "crashed" bool is set while the player is crashed and cleared on restart or once the
    /// player passes a replay bike.
    /// </summary>
    private Animator restartAnimator;
    
    /// <summary>
    /// Objects held as of the last ProcessTouches call; a press is sent when an object joins this
    /// list and a release when it leaves it.
    /// </summary>
    private List<GameObject> touchedGameObjects = new List<GameObject>();
    /// <summary>
    /// Scratch lists filled and emptied within one ProcessTouches call.
    /// </summary>
    private List<GameObject> newlyTouchedGameObjects = new List<GameObject>();
    private List<GameObject> newlyReleasedGameObjects = new List<GameObject>();

    /// <summary>
    /// Race clock of the most recent frame the player was crashed; 0 means no crash is waiting to
    /// be cleared.
    /// </summary>
    private float crashTime;

    public bool isShowingRaceButtons { get; private set; }

    /// <summary>
    /// Whichever brake and idle objects survived Start, so Update can toggle them without knowing
    /// the layout.
    /// </summary>
    private GameObject brakeButton;
    private GameObject idleButton;

    /// <summary>
    /// Null unless CreateOpponentArrow made one; when present it holds exactly one arrow.
    /// </summary>
    private OpponentArrow[] opponentArrows;
    private bool isShowingHUD = true;

    /// <summary>
    /// Baseline x values captured by StoreButtonPositions. InvertControls sets x to this value or
    /// its negation, so calling it twice with the same flag gives the same layout instead of
    /// flipping back.
    /// </summary>
    private float accelerateColliderX;
    private float brakeColliderX;
    private float accelerateImageX;
    private float brakeImageX;

    /// <summary>
    /// Baseline pose of the diagonal buttons and lean buttons, captured once so mirroring always
    /// starts from the unmirrored layout.
    /// </summary>
    private Vector3 accelerateDiagonalPos;
    private Vector3 brakeDiagonalPos;

    private float accelerateDiagonalRotation;
    private float brakeDiagonalRotation;

	private Vector3 leanLeftPos;
	private Vector3 leanRightPos;
	private float leanLeftRotation;
	private float leanRightRotation;

	private float rocketX;
	private float restartTabletX;

    /// <summary>
    /// The one-vs-one strip stays hidden until ShowVersus finds exactly one opponent.
    /// </summary>
    private void Awake() {
        touchController = new InputController();

        stripOneVsOne.gameObject.SetActive(false);
    }

    /// <summary>
    /// Clearing the touch lists without release calls means held buttons get no release event;
    /// touchController.Clear is what resets their input state.
    /// </summary>
    public void Reset() {
        touchController.Clear();

        // Reset touch id's
        touchedGameObjects.Clear();
        newlyTouchedGameObjects.Clear();
        newlyReleasedGameObjects.Clear();
    }
    
     /// <summary>
     /// During a replay, only the pause and restart groups follow the flag; race buttons and
     /// opponent arrows stay hidden.
     /// </summary>
     private void ShowButtons(bool show) {
      if (pauseAndRestart != null) {
            pauseAndRestart.SetActive(show);
        }
        if (pauseAndRestartTablet != null) {
            pauseAndRestartTablet.SetActive(show);
        }

        bool isPlayingReplay = MonoSingleton<GameSystem>.instance.isWatchingReplay;
        ShowRaceButtons(show && !isPlayingReplay);

        if (opponentArrows != null) {
            for (int opponentIndex = 0; opponentIndex < opponentArrows.Length; opponentIndex++) {
                opponentArrows[opponentIndex].gameObject.SetActive(show && !isPlayingReplay);
            }
        }
    }
    
    /// <summary>
    /// Pausing the one-vs-one strip while the HUD is hidden and resuming it when shown keeps it in
    /// step with the visible HUD.
    /// </summary>
    public void ShowHUD(bool show) {
        isShowingHUD = show;
        uiCamera.enabled = show;

        ShowButtons(show);
        UpdateRocketCount();
        
        stripOneVsOne.isPaused = !show;
    }
    
    /// <summary>
    /// UICamera's own mouse and touch handling is switched off so that input reaches the buttons
    /// only through the raycasts in ProcessTouches.
    /// </summary>
    private void Start() {
        uiCamera.useMouse = false;
        uiCamera.useTouch = false;
        
        if (Platform.hasDiagonalControls) {
            // Destroy takes effect at the end of the frame, so the fields of the discarded layout
            // are nulled at once; ShowRaceButtons, StoreButtonPositions and InvertControls check
            // those nulls to know which layout exists.
            accelerateAndBrakeDiagonal.SetActive(true);
            brakeButton = brakeDiagonal;
            idleButton = idleDiagonal;
            Destroy(accelerateAndBrake);
            accelerateAndBrake = null;
            accelerate = null;
            brake = null;
        } else {
           accelerateAndBrake.SetActive(true);
            brakeButton = brake;
            idleButton = idle;
            Destroy(accelerateAndBrakeDiagonal);
            accelerateAndBrakeDiagonal = null;
            accelerateDiagonal = null;
            brakeDiagonal = null;
        }

        bool gumbler = false;
        if (gumbler) {
            gumblerForfeit.SetActive(true);
            Destroy(pauseAndRestart);
            Destroy(pauseAndRestartTablet);
            pauseAndRestart = null;
            pauseAndRestartTablet = null;
        } else if (Platform.isTablet) {
            pauseAndRestartTablet.SetActive(true);
            pauseAndRestart.SetActive(false);
            Destroy(pauseAndRestart);
            Destroy(gumblerForfeit);

            // The loop does not stop at the first match, so if several restart buttons are active
            // the last one's Animator is used.
            for (int i = 0; i < restartButtons.Length; i++) {
                if (restartButtons[i].activeSelf) {
                    restartAnimator = restartButtons[i].GetComponent<Animator>();
                }
            }
        } else {
            // Phone layout: restartTablet is taken out of bikeControlButtons and nulled along with
            // its anchor, so the shift loop, StoreButtonPositions and InvertControls skip it.
            pauseAndRestart.SetActive(true);
            if (pauseAndRestartTablet != null) {
                pauseAndRestartTablet.SetActive(false);
            }
            Destroy(pauseAndRestartTablet);
            Destroy(gumblerForfeit);

            for (int i = 0; i < restartButtons.Length; i++) {
                if (restartButtons[i].activeSelf) {
                    restartAnimator = restartButtons[i].GetComponent<Animator>();
                }
            }
           bikeControlButtons = bikeControlButtons
                 .Where(button => button.gameObject != restartTablet)
                 .ToArray();
           restartTablet = null;
            restartAnchorTablet = null;
        }

        
        // UI offset
        if (Platform.dpi > 0) {
            // The dpi check keeps the inch conversion from dividing by zero when the platform
            // reports no dpi.
            float scaleFactor = 2f;

            // Example: 2400 px at 400 dpi is 6 inches, halved to 3; since 3 > 2.1, buttonScale =
            // 2.1 / 3 = 0.7. At 1600 px and 400 dpi the halved height is 2, so the scale stays 1.
            float screenHeightInInches = Screen.height / (float)Platform.dpi;
            float scaleDownScreenHeightInInches = screenHeightInInches / scaleFactor;

            float buttonScaleBoostMinHeight = 1f;
            float buttonScaleBoostMaxHeight = 2.1f;

            float buttonScale = 1f;

            if (scaleDownScreenHeightInInches > buttonScaleBoostMaxHeight) {
                buttonScale = buttonScaleBoostMaxHeight / scaleDownScreenHeightInInches;
            }

            // Fraction of the way from 1 to 2.1 halved inches, clamped to 0..1; a halved height of
            // 2 gives (2 - 1) / 1.1 ≈ 0.91.
            float pct = Mathf.Clamp01((scaleDownScreenHeightInInches - buttonScaleBoostMinHeight) / (buttonScaleBoostMaxHeight - buttonScaleBoostMinHeight));

            float yOffset = 0f;
            float yValue = yOffset * pct;
            for (int i = 0; i < bikeControlButtons.Length; i++) {
               Vector3 v = bikeControlButtons[i].transform.localPosition;
                v.y += yValue;
                bikeControlButtons[i].transform.localPosition = v;
            }
            
            
            
            
            float xOffset = 0f;
            float xValue = xOffset * pct;
            
            Vector3 v2 = rocketButton.transform.localPosition;
            v2.y += xValue;
            rocketButton.transform.localPosition = v2;
            
            
            
            if (restartTablet != null) {
                Vector3 v3 = restartTablet.transform.localPosition;
                v3.y += xValue;
                restartTablet.transform.localPosition = v3;
            }
            
            
            // GetComponentsInChildren skips inactive objects by default, so only colliders active
            // at this point, after the chosen layouts were enabled, are rescaled.
            BoxCollider[] colliders = GetComponentsInChildren<BoxCollider>();
            for (int i = 0; i < colliders.Length; i++) {
                Vector3 s = colliders[i].transform.localPosition;

                // Positions are multiplied, so buttons move toward their parent's origin in
                // proportion. Scale is assigned outright, replacing any earlier local scale with
                // buttonScale.
                s.x *= buttonScale;
                s.y *= buttonScale;

                colliders[i].transform.localPosition = s;
                colliders[i].transform.localScale = new Vector3(buttonScale, buttonScale, buttonScale);
            }
        }
       
        // The baselines must be stored after rescaling and before InvertControls, which reads
        // them.
        StoreButtonPositions();
        InvertControls(Config.instance.invertControls);
        UpdateRocketCount();
    }

    public void RestartLevel() {
        // The versus strips are rebuilt on each restart, since the opponent set can change.
        ShowVersus();
        stoppieDisplay.Hide();

        // Prevent restarting button to pop up on each level reload
       if (restartAnimator != null && restartAnimator.gameObject.activeInHierarchy) {
            restartAnimator.SetBool("crashed", false);
        } 
    }

    public void RaceStarted() {
        stripMultiVs.RaceStarted();
        stripOneVsOne.RaceStarted();
    }

    public void ShowLap(int lap, int maxLaps) {
        stripLap.gameObject.SetActive(true);
        stripLap.ShowLap(lap, maxLaps);
    }

    /// <summary>
    /// With a versus strip showing, the first lap appears after 0.5 × 6 = 3 seconds instead of at
    /// once.
    /// </summary>
    private const float firstLapDelayTimeSeconds = 0.5f;
    public void LevelLoaded() {
        bool showVersus = ShowVersus();

        GameSystem instance = MonoSingleton<GameSystem>.instance;
        ShowRaceButtons(instance.playerBike != null);

        // Invoke finds the method by name, so renaming ShowFirstLap would stop the lap from
        // appearing with no build error.
        Invoke("ShowFirstLap", showVersus ? (firstLapDelayTimeSeconds * 6f) : 0f);

        if (instance.playerBike != null) {
            stoppieDisplay.Init(instance.playerBike);
        }
    }

    public void ShowStoppie(float stoppie)
    {
    }

    private void ShowFirstLap() {
        GameSystem instance = MonoSingleton<GameSystem>.instance;
        // The lap strip appears only in races with opponents.
        if (instance.opponents.Any()) {
            ShowLap(1, instance.currentTrackDescriptor.laps);
        }    
    }

    /// <summary>
    /// Example: with auto-throttle available but off, accelerate, brake and idle are hidden and the
    /// auto-throttle button shows. When it is on, brake and idle show. When it is unavailable,
    /// accelerate and brake show, and idle and the auto-throttle button stay hidden. Lean arrows
    /// hide when the accelerometer steers.
    /// </summary>
    public void ShowRaceButtons(bool show) {
        isShowingRaceButtons = show;
        Config config = Config.instance;
        // Update repeats the auto-throttle part every frame, so these values only last until the
        // next frame.
        bool autoThrottleAvailable = config.useAutoThrottle;
        bool autoThrottleOn = MonoSingleton<GameSystem>.instance.isAutoThrottleEnabled;

        bool throttleButtonsVisible = show && (!autoThrottleAvailable || autoThrottleOn);
        bool autoThrottleButtonsVisible = show && autoThrottleAvailable && autoThrottleOn;

        SetActiveIfNotNull(accelerateAndBrake, show);
        SetActiveIfNotNull(accelerateAndBrakeDiagonal, show);
        SetActiveIfNotNull(accelerate, show && !autoThrottleAvailable);
        SetActiveIfNotNull(accelerateDiagonal, show && !autoThrottleAvailable);
        SetActiveIfNotNull(brake, throttleButtonsVisible);
        SetActiveIfNotNull(brakeDiagonal, throttleButtonsVisible);
        SetActiveIfNotNull(lean, show);
        SetActiveIfNotNull(leanLeft, show && !config.useAccelerometer);
        SetActiveIfNotNull(leanRight, show && !config.useAccelerometer);
        SetActiveIfNotNull(idle, autoThrottleButtonsVisible);
        SetActiveIfNotNull(idleDiagonal, autoThrottleButtonsVisible);
        SetActiveIfNotNull(rocket, show && MonoSingleton<LogicSystem>.instance.canUseRocket && config.enableRockets);
        SetActiveIfNotNull(autoThrottleButton, isShowingRaceButtons && autoThrottleAvailable && !autoThrottleOn);
    }

    /// <summary>
    /// Needed because Start nulls the fields of whichever layout it destroyed.
    /// </summary>
    private void SetActiveIfNotNull(GameObject gameObject, bool setActive) {
        if (gameObject != null) {
            gameObject.SetActive(setActive);
        }
    }

    /// <summary>
    /// Career mode never shows a strip. Otherwise a player bike with more than one opponent gets
    /// the multi strip, and with one opponent the one-vs-one strip. The return value tells the
    /// caller whether either was shown.
    /// </summary>
    private bool ShowVersus() {
        bool multipleOpponents = false;
        bool hasOpponent = false;

        GameSystem gameSystem = MonoSingleton<GameSystem>.instance;

        if (gameSystem.gameMode != GameSystem.GameMode.Career) {
            if (gameSystem.opponents.Any() && gameSystem.playerBike != null) {
                if (gameSystem.opponents.Length > 1) {
                    multipleOpponents = true;
                } else {
                    hasOpponent = true;
                }
            }
        }

        if (multipleOpponents) {
            stripMultiVs.gameObject.SetActive(true);

            stripMultiVs.Init(PublicProfile.GetMe(), gameSystem.opponents);
        } else {
            stripMultiVs.gameObject.SetActive(false);
        }

        if (hasOpponent) {
            stripOneVsOne.gameObject.SetActive(true);

            stripOneVsOne.Init(PublicProfile.GetMe(), gameSystem.opponent);
        } else {
            stripOneVsOne.gameObject.SetActive(false);
        }

        return multipleOpponents || hasOpponent;
    }

    private void StoreButtonPositions() {
        // accelerate and brake are read only when the straight layout survived; Start nulls them
        // together with accelerateAndBrake. Child 0 of each button is moved separately from its
        // collider.
        if (accelerateAndBrake != null) {
            accelerateColliderX = accelerate.GetComponent<BoxCollider>().center.x;
            accelerateImageX = accelerate.transform.GetChild(0).localPosition.x;

            brakeColliderX = brake.GetComponent<BoxCollider>().center.x;
            brakeImageX = brake.transform.GetChild(0).localPosition.x;
        }
        if (accelerateAndBrakeDiagonal != null) {
            accelerateDiagonalPos = accelerateDiagonal.transform.localPosition;
            brakeDiagonalPos = brakeDiagonal.transform.localPosition;

            accelerateDiagonalRotation = accelerateDiagonal.transform.localRotation.eulerAngles.z;
            brakeDiagonalRotation = brakeDiagonal.transform.localRotation.eulerAngles.z;
        }

		// The lean and rocket buttons are read without null checks, since no layout choice removes
		// them.
		leanLeftPos 		= leanLeft.transform.localPosition;
		leanRightPos 		= leanRight.transform.localPosition;
		leanLeftRotation 	= leanLeft.transform.localRotation.eulerAngles.z;
		leanRightRotation 	= leanRight.transform.localRotation.eulerAngles.z;
		
		rocketX 			= rocket.transform.localPosition.x;
		// 0 stands in for the x value when the phone layout dropped the tablet restart button.
		restartTabletX      = restartTablet == null ? 0f : restartTablet.transform.localPosition.x;
    }

    public void ProcessTouches()
    {
        // Pause and restart reset at the start of every call, so a press counts for only one call;
        // HUDButton does nothing for them on release.
        touchController.pause = false;
        touchController.restart = false;

        RaycastHit hit;
        hit = new RaycastHit();

        int touchCount = Input.touchCount;
        // A touch counts as holding a button only in the Began, Moved or Stationary phase. An
        // Ended or Canceled touch adds nothing, so its button drops out and gets a release below.
        for (int i = 0; i < touchCount; i++) {
            Touch touch = Input.GetTouch(i);
            Vector2 touchPos = touch.position;
            
            bool touchPhaseIsTouching = false;
            if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved ||
                touch.phase == TouchPhase.Stationary) {
                touchPhaseIsTouching = true;
            }
            
            bool cast = UICamera.Raycast(touchPos, out hit);
            GameObject touchedGO = cast ? hit.collider.gameObject : null;
            // Each object is added once, so two fingers on one button make one press; lifting one
            // of them keeps it held.
            if (touchPhaseIsTouching && touchedGO != null && !(newlyTouchedGameObjects.Contains(touchedGO))) {
                newlyTouchedGameObjects.Add(touchedGO);
            }
        }
        
        // Check all newly touched game objects against previously touched game objects
        for (int goIndex = 0; goIndex < newlyTouchedGameObjects.Count; goIndex++) {
            // Example: a finger sliding from accelerate to brake makes brake a new object here
            // (press) and leaves accelerate out of the new set (release), both in the same call.
            GameObject goToTest = newlyTouchedGameObjects[goIndex];
            if (!touchedGameObjects.Contains(goToTest)) {
                // This is a new touch!
                touchedGameObjects.Add(goToTest);
                HandleButton(goToTest.GetComponent<HUDButton>(), true);
            }
        }

        // Check all currently touched game objects against newly touched game objects
        newlyReleasedGameObjects.Clear();
        for (int goIndex = 0; goIndex < touchedGameObjects.Count; goIndex++) {
            GameObject goToTest = touchedGameObjects[goIndex];
            if (!newlyTouchedGameObjects.Contains(goToTest)) {
                // This is a released touch!
                newlyReleasedGameObjects.Add(goToTest);
            }
        }
        // Emptied after the comparison so the next call builds its set from scratch.
        newlyTouchedGameObjects.Clear();

        for (int goIndex = 0; goIndex < newlyReleasedGameObjects.Count; goIndex++) {
            GameObject goToTest = newlyReleasedGameObjects[goIndex];
            if (touchedGameObjects.Contains(goToTest)) {
                // This was a released touch!
                touchedGameObjects.Remove(goToTest);

                HandleButton(goToTest.GetComponent<HUDButton>(), false);
            }
        }
        newlyReleasedGameObjects.Clear();
        
        
        // Rocket wins over brake: after all button events, brake is forced off while powerup is
        // set.
        if (touchController.powerup == true)
            touchController.brake = false;
    }

    private void HandleButton(HUDButton button, bool pressed) {
        // Objects hit without a HUDButton component are ignored.
        if (button) {
            button.OnButtonPress(pressed, touchController);
        }
    }

    /// <summary>
    /// At most one arrow is made, however many replay bikes there are; Update points it at the
    /// leading one. The template is hidden either way.
    /// </summary>
    public void CreateOpponentArrow(PlayerBike playerBike, int replayBikeCount) {
        // Arrows
        if (replayBikeCount > 0 && playerBike != null) {
            opponentArrows = new OpponentArrow[1];
            opponentArrows[0] = Instantiate(opponentArrowTemplate) as OpponentArrow;
            // Setting transform.parent keeps the world scale, so local scale is set back to one to
            // match the template's siblings.
            opponentArrows[0].transform.parent = opponentArrowTemplate.transform.parent;
            opponentArrows[0].transform.localScale = Vector3.one;
            opponentArrows[0].gameObject.SetActive(true);
        }
        opponentArrowTemplate.gameObject.SetActive(false);
    }

    

    /// <summary>
    /// Values above 999 show as "999+". Update later overwrites this label every frame with the
    /// count from Purchases.
    /// </summary>
    public void UpdateRocketCount() {
        long rocketsAvailable = MonoSingleton<LogicSystem>.instance.availableRockets;
        if (rocketsAvailable > 999L) {
            numberOfRocketsLabel.text = "999+";
        } else {
            numberOfRocketsLabel.text = rocketsAvailable.ToString();
        }
    }

    private void Update() {
        GameSystem instance = MonoSingleton<GameSystem>.instance;
        LogicSystem logic = MonoSingleton<LogicSystem>.instance;

        Config config = Config.instance;

        // A null timeLeft means no time limit; a negative value is shown as 0, so -0.3 becomes 0.
        float? timeLeft = logic.timeLeft == null || logic.timeLeft.Value >= 0f ? logic.timeLeft : 0;
        int? restartsLeft = logic.restartsLeft;
        bool timeLeftToRace = (timeLeft != null && timeLeft > 0f) || timeLeft == null;
        // Restart buttons show when time remains (or there is no limit) and restarts remain (or
        // there is no limit); restartsLeft of 0 hides them.
        bool showRestartButtons = timeLeftToRace && ((restartsLeft != null && restartsLeft > 0) || restartsLeft == null);

        if (instance.playerBike != null && restartAnimator && showRestartButtons && isShowingHUD) {
            // crashTime is refreshed on every crashed frame, so the 4 seconds below count from the
            // last frame the bike was crashed.
            if (instance.playerBike.hasCrashed) {
                restartAnimator.SetBool("crashed", true);
                crashTime = logic.raceClock;
            }

            // Example: crashed last at 10.0 and now at 14.5, the gap of 4.5 passes the check, and
            // the crashed state clears once the player's x is ahead of any replay bike.
            if (crashTime > 0f && logic.raceClock - crashTime > 4d) {
                for (int replayIndex = 0; replayIndex < instance.replayBikeCount; replayIndex++) {
                    if (instance.playerBike.bikePos.x > instance.replayBikes[replayIndex].bikePos.x) {
                        restartAnimator.SetBool("crashed", false);
                        crashTime = 0f;
                        break;
                    }
                }
            }
        }

        for (int labelIndex = 0; labelIndex < timerLabels.Length; labelIndex++) {
            if (timerLabels[labelIndex] != null) {
                timerLabels[labelIndex].gameObject.SetActive(timeLeft != null || restartsLeft != null);
                // A restart limit takes priority over the timer in the label text.
                if (restartsLeft != null) {
                    timerLabels[labelIndex].text = logic.restartsLeft.ToString();
                } else if (timeLeft != null) { 
                    float t = timeLeft.Value;
                    // Example: 75.6 s gives "1:15", 65 s gives "1:05" and 8.2 s gives "08"; the
                    // minutes part is left out under one minute.
                    int minutes = (int)(t / 60f);
                    int seconds = (int)(t - minutes * 60);

                    StringBuilder stringBuilder = new StringBuilder();
                    if (minutes > 0) {
                        stringBuilder.Append(minutes);
                        stringBuilder.Append(":");
                    }
                    if (seconds < 10) {
                        stringBuilder.Append("0");
                    }
                    stringBuilder.Append(seconds);

                    string s = stringBuilder.ToString();

                    timerLabels[labelIndex].text = s;
                }
            }
        }

        // Restart visibility
		for (int i = 0; i < restartButtons.Length; i++) {
            // Missing entries are skipped; every remaining one follows the same visibility.
            if (restartButtons[i] != null) {
                restartButtons[i].SetActive(showRestartButtons);
            }
        }

        // The count label follows the rocket button's own active state, which is set on the line
        // above.
        rocket.SetActive(isShowingRaceButtons && MonoSingleton<LogicSystem>.instance.canUseRocket && config.enableRockets);
        BuyRockets.SetActive(isShowingRaceButtons);
        numberOfRocketsLabel.gameObject.SetActive(rocket.activeSelf);

        long rockets = MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets();
        if (rockets > 999L) {
            numberOfRocketsLabel.text = "999+";
        } else {
            // Adding string.Empty turns the count into text.
            numberOfRocketsLabel.text = rockets + string.Empty;
        }

        // Each frame the idle and brake buttons follow auto-throttle being on, and the enable
        // button shows only while it is off.
        if (config.useAutoThrottle) {
            bool autoThrottleOn = instance.isAutoThrottleEnabled;
            autoThrottleButton.SetActive(isShowingRaceButtons && !autoThrottleOn);
            idleButton.SetActive(isShowingRaceButtons && autoThrottleOn);
            brakeButton.SetActive(isShowingRaceButtons && autoThrottleOn);
        }

        PlayerBike playerBike = instance.playerBike;
        if (opponentArrows != null) {
            // Index 0 is read without a check; the arrow exists only if replayBikeCount was above
            // zero when it was made. The leader is the bike with the greatest rider x.
            ReplayBike closestOpponent = instance.GetReplayBike(0);
            for (int replayIndex = 1; replayIndex < instance.replayBikeCount; replayIndex++) {
                ReplayBike opponentBike = instance.GetReplayBike(replayIndex);
                if (opponentBike.riderPos.x > closestOpponent.riderPos.x) {
                    closestOpponent = opponentBike;
                }
            }
            opponentArrows[0].Set(closestOpponent, playerBike);
        }
    }

    public void InvertControls(bool invert) {
        // Accelerate/brake buttons
        if (accelerateAndBrake != null) {
            // Inverting puts the throttle group at the bottom right. Idle takes the accelerate
            // baselines because it sits where accelerate sits.
            UIAnchor accelerateAndBrakeAnchor = accelerateAndBrake.GetComponent<UIAnchor>();
            accelerateAndBrakeAnchor.side = invert ? UIAnchor.Side.BottomRight : UIAnchor.Side.BottomLeft;

            InvertBoxColliderX(accelerate, invert, accelerateColliderX);
            InvertPositionX(accelerate.transform.GetChild(0), invert, accelerateImageX);

			InvertBoxColliderX(idle, invert, accelerateColliderX);
            InvertPositionX(idle.transform.GetChild(0), invert, accelerateImageX);

            InvertBoxColliderX(brake, invert, brakeColliderX);
            InvertPositionX(brake.transform.GetChild(0), invert, brakeImageX);
        }
        if (accelerateAndBrakeDiagonal != null) {
            UIAnchor accelerateAndBrakeAnchor = accelerateAndBrakeDiagonal.GetComponent<UIAnchor>();
            accelerateAndBrakeAnchor.side = invert ? UIAnchor.Side.BottomRight : UIAnchor.Side.BottomLeft;

            if (invert) {
                // Mirroring negates x and subtracts 90 degrees from the stored rotation; a stored
                // 30 becomes -60.
                Vector3 invertedAccelerate = new Vector3(-accelerateDiagonalPos.x, accelerateDiagonalPos.y, accelerateDiagonalPos.z);
                Vector3 invertedBrake = new Vector3(-brakeDiagonalPos.x, brakeDiagonalPos.y, brakeDiagonalPos.z);

                SetPositionAndRotation(accelerateDiagonal, invertedAccelerate, accelerateDiagonalRotation - 90f);
                SetPositionAndRotation(idleDiagonal, invertedAccelerate, accelerateDiagonalRotation - 90f);
                SetPositionAndRotation(brakeDiagonal, invertedBrake, brakeDiagonalRotation - 90f);
            } else {
                SetPositionAndRotation(accelerateDiagonal, accelerateDiagonalPos, accelerateDiagonalRotation);
                SetPositionAndRotation(idleDiagonal, accelerateDiagonalPos, accelerateDiagonalRotation);
                SetPositionAndRotation(brakeDiagonal, brakeDiagonalPos, brakeDiagonalRotation);
            }
        }

        autoThrottleAnchor.side = invert ? UIAnchor.Side.BottomRight : UIAnchor.Side.BottomLeft;
        Vector3 p = autoThrottleButton.transform.localPosition;
        // Abs makes x positive normally and negative when inverted, whatever its current sign, so
        // a stored -50 becomes 50 when not inverted.
        p.x = Mathf.Abs(p.x) * (invert ? -1 : 1);
        autoThrottleButton.transform.localPosition = p;
        
        // Lean buttons, rocket button
        UIAnchor leanAnchor = lean.GetComponent<UIAnchor>();
        // The lean group is always anchored on the side opposite the throttle group.
        leanAnchor.side = invert ? UIAnchor.Side.BottomLeft : UIAnchor.Side.BottomRight;
        rocketAnchor.side = invert ? UIAnchor.Side.BottomRight : UIAnchor.Side.BottomLeft;
        if (restartAnchorTablet != null) {
            restartAnchorTablet.side = invert ? UIAnchor.Side.BottomLeft : UIAnchor.Side.BottomRight;
        }
        if (restartTablet != null) {
            InvertPositionX(restartTablet.transform, invert, restartTabletX);
        }
		InvertPositionX(rocket.transform, invert, rocketX);
		
        
        if (invert) {
            Vector3 invertedLeanRight = new Vector3(-leanRightPos.x, leanRightPos.y, leanRightPos.z);
            Vector3 invertedLeanLeft = new Vector3(-leanLeftPos.x, leanLeftPos.y, leanLeftPos.z);

            // Each lean button takes the negated position of the other. With leanLeft at -80 and
            // leanRight at 80, each keeps its own x, so left stays left of right while the anchor
            // moves the group.
            SetPositionAndRotation(leanLeft, invertedLeanRight, leanLeftRotation - 90f);
            SetPositionAndRotation(leanRight, invertedLeanLeft, leanRightRotation - 90f);
        } else {
            SetPositionAndRotation(leanLeft, leanLeftPos, leanLeftRotation);
            SetPositionAndRotation(leanRight, leanRightPos, leanRightRotation);
        }
    }

    
    
    /// <summary>
    /// Sets the collider's centre x to the stored baseline or its negation, never to a value
    /// derived from the current one.
    /// </summary>
    private void InvertBoxColliderX(GameObject gameObject, bool invert, float x) {
        BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
        Vector3 center = boxCollider.center;
        center.x = invert ? -x : x;
        boxCollider.center = center;
    }

    private void InvertPositionX(Transform transform, bool invert, float x) {
        Vector3 position = transform.localPosition;
        position.x = invert ? -x : x;
        transform.localPosition = position;
    }

    /// <summary>
    /// Replaces the whole local rotation with a z-only one, dropping any x or y rotation.
    /// </summary>
    private void SetPositionAndRotation(GameObject gameObject, Vector3 pos, float rotation) {
        Transform t = gameObject.transform;
        t.localPosition = pos;
        t.localRotation = Quaternion.Euler(0, 0, rotation);
    }
}
