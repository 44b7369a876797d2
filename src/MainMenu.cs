/*
 * Drives the main menu: click handlers push other menus or popups, and Update polls the pending
 * jam-round listener, the event button helper and any login flow. Update also spawns an easter egg
 * every few minutes. Jam access starts in OnClickJam, which shows a one-time tutorial and then
 * calls JamTryConnection. That method either starts a login flow or refreshes the cached jam round
 * before pushing the jam screen. The cachedJamRoundListener field is shared by the badge update
 * and the jam connection path, and each listener callback sets it back to null. Back asks for
 * confirmation before quitting, except on iPhone or right after the help alert.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using Drasania.Net;

public class MainMenu : Menu {

    /// <summary>
    /// Passed to PrivateProfile HasSeen/DidSee so the pre-jam tutorial appears only once, and used
    /// as the popup name for MultiMessagePopup.Show.
    /// </summary>
    public const string preJamTutorial = "PreJamTutorial";
    public const string cancelJamTutorial = "CancelJamTutorial";
    /// <summary>
    /// Set to 1 when the help alert opens, so the next back press only resets it to 0 and offers no
    /// quit dialog.
    /// </summary>
    public int mState = 0;
    public MenuButton accountSettings;
    public MenuButton rateUsButton;
    public GameObject BuyGiftButton;
    public GameObject jamNotificationBadge;

#pragma warning disable 649
    [SerializeField]
    private UIButton jamButton;

    [SerializeField]
    private GameObject jamMultiplayerLabel;

    [SerializeField]
    private GameObject jamLabel;
#pragma warning restore 649

    /// <summary>
    /// Created in SetupEvent and polled from Update only while no menu transition is running.
    /// </summary>
    private Pollable jamButtonEvent;

    private GUIStyle style;
    private GUIStyle styleShadow;

    /// <summary>
    /// Non-null only while a jam-round refresh is pending; Update calls Poll on it so its callback
    /// can run, and that callback nulls the field again.
    /// </summary>
    FileCacheListener cachedJamRoundListener;

    /// <summary>
    /// Created by JamTryConnection when authentication is not intact; Update polls it every frame
    /// while it is non-null.
    /// </summary>
    TurboNetLoginFlow login;

    /// <summary>
    /// Holds the eggs made by SpawnEasterEgg so that OnExit can destroy them.
    /// </summary>
    private List<GameObject> activeEggs = new List<GameObject>();
    private float timeLastEasterEgg;
    [SerializeField]
    private GameObject[] easterEggs;

    /// <summary>
    /// Throttles the achievements-button check in Update; the interval is one second in DateTime
    /// ticks, i.e. 10,000,000.
    /// </summary>
    private long latestHideShowTicks = DateTime.Now.Ticks;
    private readonly long hideShowInterval = new TimeSpan(0, 0, 1).Ticks;


    private bool isUsingEventButton = false;

    /// <summary>
    /// UnityEngine method.
    /// </summary>
    private void Awake() {
        // A missing "gift" preference is created as 0, and any positive stored value hides the
        // gift purchase button, so a stored 1 keeps it hidden on every later launch.
        int gifted = 0;
        if (!PlayerPrefs.HasKey("gift")) {
            PlayerPrefs.SetInt("gift", 0);
            gifted = 0;
        } else {
            gifted = PlayerPrefs.GetInt("gift");
        }

        if (gifted > 0) {
            BuyGiftButton.SetActive(false);
        }
        timeLastEasterEgg = Time.time;

        LocalNotification.ClearBadge();
    }

    public void OnClickDownloadHiRes() {
        StartCoroutine(DownloadHiRes());
    }

    /// <summary>
    /// Deletes the skip marker in a loop, yielding one frame between attempts until File.Exists
    /// reports it gone. It then destroys both profiles and loads the install-assets scene, whose
    /// callback discards event textures, unloads unused assets and forces a collection.
    /// </summary>
    IEnumerator DownloadHiRes() {
        while (File.Exists(InstallAssets.skippedDownloadPath)) {
            File.Delete(InstallAssets.skippedDownloadPath);
            yield return new WaitForEndOfFrame(); // ensure that android has unlocked the selected file
        }

        PublicProfile.DestroyMe();
        DestroyImmediate( PrivateProfile.instance );

        SceneLoader.Load(Scenes.installAssets, delegate() {
            var eM = TurboNet.instance.eventManager;
            eM.DiscardAllTextures();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        });
    }

    /// <summary>
    /// Builds a white text style with a black copy for shadows and tries the daily free rocket.
    /// SetupEvent then creates the jam button helper that Update polls.
    /// </summary>
    protected override void Start() {
        base.Start();

        style = new GUIStyle();
        style.normal.textColor = Color.white;
        styleShadow = new GUIStyle(style);
        styleShadow.normal.textColor = Color.black;

        // Get a free rocket if available
        FreeRocketManager.TryGetDailyFreeRocket();

        SetupEvent();
    }

    public override void OnEnter() {
        base.OnEnter();

        PrivateProfile profile = PrivateProfile.instance;
        Config config = Config.instance;

        // The rate-us counter grows only when the A/B test gives a jam-attempt requirement and the
        // player has met it, versionRated is below a fixed threshold, and the shown count is under
        // the limit if one exists. Example: requirement 3, completed 5, limit 2, shown 2 gives no
        // increment; with no limit value the last test passes.
        int? jamAttemptsRequirement = GameABTests.rateUsJamAttemptsRequirement;
        int jamAttemptsCompleted = MonoSingleton<AchievementSystem>.instance.GetVariable<int>("jam_attempts");
        int? timesBeforeHide = GameABTests.rateUsShownNumberOfTimes;
        if (jamAttemptsRequirement.HasValue
            && jamAttemptsCompleted >= jamAttemptsRequirement.Value
            //is valid version
            && profile.versionRated < 16973824
            //maximum number of times shown rate us
            && !(timesBeforeHide.HasValue && profile.rateUsShownNumberOfTimes >= timesBeforeHide.Value)) {
                profile.IncreaseTimesRateButtonHasBeenShown();
        }
            
        // Restarting the timer here means an egg appears only after 180 seconds spent on this menu
        // since entering it.
        timeLastEasterEgg = Time.time;

        UpdateJamRoundBadge();

        // DidSee is recorded before the alert, so the gamepad question is asked once even if
        // dismissed. "Yes" creates the options menu and pushes it with a callback that starts
        // gamepad binding.
        if (config.isJoystickConnected &&
            config.joystickType == Config.JoystickType.Unknown &&
            !profile.HasSeen("hasAskedAboutGamepadConfigure")) {
            profile.DidSee("hasAskedAboutGamepadConfigure");
            Alert.Show("Game Controller", "I see that you have a game controller connected...\nDo you want to configure it now?",
                Alert.Type.YesNo, (popup, action) => {
                    if (action == "是") {
                        MenuSystem ms = MenuSystem.instance;
                        var options = ms.CreateMenu<OptionsMenu>("Options");
                        ms.Push(delegate (Menu menu) {
                            options.OnClickGamepadSettings();
                        }, options);
                    } else {
                        Alert.Show("Remember: You can always configure your controllers from the Options menu");
                    }
                });
        }

        // Re-applies the event styling on every entry, not only when the helper calls back.
        SetupEventJamButton();
    }

    /// <summary>
    /// Wraps the cached current event in a ButtonRestore with the jam button and two sprite names.
    /// It passes SetupEventJamButton and a delegate that re-enables both default labels as the two
    /// callbacks the helper may invoke.
    /// </summary>
    private void SetupEvent() {
        EventManager eventManager = TurboNet.instance.eventManager;
        jamButtonEvent = new EventMenuHelper.ButtonRestore(eventManager.cachedCurrentEvent, jamButton,
            "main_menu_jam_button_up_v2", "main_menu_jam_button_down_v2", SetupEventJamButton, delegate {
                jamMultiplayerLabel.SetActive(true);
                jamLabel.SetActive(true);
            });
    }

    /// <summary>
    /// Acts only when all event data is loaded and the button sprite already comes from the event's
    /// atlas; then it hides the default labels and plays the button's Animation if present.
    /// Otherwise nothing changes.
    /// </summary>
    private void SetupEventJamButton() {
        EventManager eventManager = TurboNet.instance.eventManager;
        Drasania.Net.Event pubEvent = eventManager.cachedCurrentEvent.Get();

        if (eventManager.IsAllEventDataLoaded(pubEvent) && jamButton.sprite.atlas == eventManager.GetAtlas(pubEvent)) {
            jamMultiplayerLabel.SetActive(false);
            jamLabel.SetActive(false);

            var anim = jamButton.GetComponent<Animation>();
            if(anim) anim.Play();
        }
    }

    /// <summary>
    /// Returns early if no jam round was ever entered or the badge is unassigned. Otherwise the
    /// badge is hidden and shown again only for an authenticated player whose cached round number
    /// exceeds the last entered one: cached 12 against entered 11 shows it.
    /// </summary>
    private void UpdateJamRoundBadge() {
        if (GamePrefs.lastEnteredJamRound == null || jamNotificationBadge == null) {
            return;
        }

        var turboNet = TurboNet.instance;

        jamNotificationBadge.SetActive(false);
            if (turboNet.IsAuthenticationIntact()) {
                CachedJamRound cachedJamRound = turboNet.jamManager.cachedJamRound;
                JamRound cachedJamRoundValue = cachedJamRound.Get();
                // A missing or closed cached round forces a refresh, and the same comparison then
                // runs inside the listener on success.
                if (cachedJamRoundValue == null || cachedJamRoundValue.isClosed) {
                    this.cachedJamRoundListener = new FileCacheListener(delegate (FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage) {
                        this.cachedJamRoundListener = null;
                        switch (status) {
                            case FileCacheStatus.Success:
                                cachedJamRoundValue = cachedJamRound.Get();
                                if (cachedJamRoundValue != null && cachedJamRoundValue.roundNumber > GamePrefs.lastEnteredJamRound) {
                                    jamNotificationBadge.SetActive(true);
                                }
                                break;
                            case FileCacheStatus.Retrying:
                                break;
                            default:
                                /* jam might not be active, but we should still be able to
                                 * play the game. So just ignore the error and go to the menu.
                                 */
                                Debug.Log("Could not fetch Jam Round due to: " + errorMessage);
                                break;
                        }
                    });
                    // The cache is marked out of date before RefreshNow, and the listener lives in
                    // the field so that Update's Poll delivers the result.
                    cachedJamRound.MarkOutOfDate();
                    cachedJamRound.RefreshNow(cachedJamRoundListener);
                    
                } else if (cachedJamRoundValue.roundNumber > GamePrefs.lastEnteredJamRound) {
                    jamNotificationBadge.SetActive(true);
                }
            }
    }

    private void HideOrShowAchievementsButton(string playerId = null) {
        bool show = GameService.Binding.isPlayerAuthenticated;
    }

    /// <summary>
    /// Destroys every spawned egg and empties the list, so eggs never outlive a visit to this menu.
    /// </summary>
    public override void OnExit() {
        base.OnExit();

        for (int i = 0; i < activeEggs.Count; i++) {
            Destroy(activeEggs[i]);
        }
        activeEggs.Clear();
    }

    void OnClickPlay() {
        int done = 0, total = 0;
        Divisions.instance.CountCompletedTracks(out done, out total);
        MenuSystem.instance.Push("DivisionSelect");
    }

    /// <summary>
    /// On first use the tutorial popup's callback pops it, records it as seen and calls
    /// JamTryConnection by name after 0.01 seconds. Later clicks connect directly.
    /// </summary>
    public void OnClickJam() {
        if (PrivateProfile.instance.HasSeen(preJamTutorial)) {
            JamTryConnection();
        } else {
            MultiMessagePopup.Show(preJamTutorial, delegate(MultiMessagePopup popup, string action)
            {
                PopupSystem.instance.Pop(null);
                PrivateProfile.instance.DidSee(preJamTutorial);
                Invoke("JamTryConnection", 0.01f);
            });
        }
    }

    public void OnClickChallenges() {
    }

    /// <summary>
    /// When authenticated, an open cached round goes straight to OpenJamMain. Otherwise a
    /// "Contacting Server" popup is shown while the round refreshes. The popup's callback nulls the
    /// listener, which stops Update from polling it.
    /// </summary>
    void JamTryConnection() {

        if (TurboNet.instance.IsAuthenticationIntact()) {
            CachedJamRound cachedJamRound = TurboNet.instance.jamManager.cachedJamRound;
            JamRound cachedJamRoundValue = cachedJamRound.Get();
            if (cachedJamRoundValue == null || cachedJamRoundValue.isClosed) {
                ActivityPopup.Show("Contacting Server...", delegate(ActivityPopup popup) {
                    cachedJamRoundListener = null;
                });
                // The listener pops the activity popup, then opens the jam on success. It shows a
                // connection message on ConnectionFailed or a generic error for other non-retry
                // statuses.
                this.cachedJamRoundListener = new FileCacheListener(delegate (FileCacheFileStatus fileStatus, FileCacheStatus status, string errorMessage) {
                    this.cachedJamRoundListener = null;
                    PopupSystem.instance.Pop(null);
                    switch (status) {
                        case FileCacheStatus.Success:
                            OpenJamMain();
                            break;
                        case FileCacheStatus.Retrying:
                            break;

                        case FileCacheStatus.ConnectionFailed:
                            Alert.ShowError("We couldn't connect to the Jam server. Please make sure you have an Internet connection and try again.", errorMessage, Alert.Type.Ok);
                            break;

                        default:
                            Alert.ShowError("Failed to open the Jam", errorMessage, Alert.Type.Ok);
                            break;
                    }
                });
                cachedJamRound.MarkOutOfDate();
                cachedJamRound.RefreshNow(cachedJamRoundListener);

            } else {
                OpenJamMain();
            }
        } else {
            // Without authentication a login flow starts. Its first callback retries
            // JamTryConnection, and its third shows the cancel tutorial once per profile.
            login = new TurboNetLoginFlow(gameObject, "jam", () => JamTryConnection(),
                /*when successfully logged in*/
                delegate {

            }, delegate {
                if (!PrivateProfile.instance.HasSeen(MainMenu.cancelJamTutorial)) {
                    PrivateProfile.instance.DidSee(MainMenu.cancelJamTutorial);

                    MultiMessagePopup.Show(MainMenu.cancelJamTutorial, null);
                }
            });
            login.Start();
        }
    }

    void OpenJamMain() {
        MenuSystem.instance.Push("JamMain");
    }

    void OnClickPits() {
        MenuSystem.instance.Push("Pits");
    }

    /// <summary>
    /// Opens the rocket shop popup, tagged with "main_menu" as its source.
    /// </summary>
    void OnClickBuyRockets() {
        BuyRocketsPopup popup = PopupSystem.instance.CreatePopup<BuyRocketsPopup>("BuyRockets");
        popup.Init(false, "main_menu");
        PopupSystem.instance.Push(popup);
    }

    void OnClickBuyGift() {
        BuyGiftPopUp popup = PopupSystem.instance.CreatePopup<BuyGiftPopUp>("BuyGift");
        popup.Init(false, "main_menu");
        PopupSystem.instance.Push(popup);
    }

    /// <summary>
    /// The message names the current version if the profile has rated before, or "this game"
    /// otherwise. Either answer hides the rate button and marks this version rated; only "yes"
    /// opens the store page.
    /// </summary>
    void OnClickRateUs() {
        var url = string.Empty;

        url = "market://details?id=" + Game.storeId;

        var title = "Rate Mad Skills Motocross 2";
        var msgAlert = "\nWould you like to rate ";
        if (PrivateProfile.instance.versionRated != 0)
            msgAlert += "version " + Game.version;
        else
            msgAlert += "this game";
         
        msgAlert += "?\nIt'd be very much appreciated and it'll only take a few seconds of your time.";
        
        Alert.Show(
            title ,
            msgAlert,
            Alert.Type.YesNo,
            (popup, action) => {
                if (action == "是") {
                    Application.OpenURL(url);
                }
                rateUsButton.gameObject.SetActive(false);
                PrivateProfile.instance.CheckThisVersionAsRated();
            }
        );


    }

    void OnClickAwards() {
        Alert.Show("NOT YET AVAILABLE!", Alert.Type.Ok);
    }

    void OnClickOtherGames() {
    	Application.OpenURL ("http://www.play.cn/");
    }

    void OnClickOptions() {
        MenuSystem.instance.Push("Options");
    }

    void OnClickHelp() {
        var translateHelp = TranlationStr.m_Help;
        Alert.Show(translateHelp, Alert.Type.Ok);

        mState = 1;
    }

    void OnClickAccountSettings() {
        MenuSystem.instance.Push("AccountSettings");
    }

    /// <summary>
    /// Static, so the achievement resend happens at most once per process run, however many times
    /// the menu is entered.
    /// </summary>
    private static bool hasAttemptedToResendCompletedAchievements = false;

    /// <summary>
    /// Before showing the achievements UI, each achievement is asked to resend to the external
    /// service if needed, using DisplayMode.None.
    /// </summary>
    void OnClickGooglePlay() {
        if (!hasAttemptedToResendCompletedAchievements) {
            hasAttemptedToResendCompletedAchievements = true;

            var achievementSystem = MonoSingleton<AchievementSystem>.instance;
            foreach (var achievement in achievementSystem.GetAchievements()) {
                achievement.ResendToExternalServiceIfNeeded(Achievements.DisplayMode.None);
            }
        }

        PlayGameServices.showAchievements();
    }

    void OnClickGameCenter() {
    }

    /// <summary>
    /// iPhone never gets the quit prompt, and a back press that follows the help alert only clears
    /// mState. Other platforms ask for confirmation and quit on "yes".
    /// </summary>
    protected override void DoBack() {
        bool doBack;
        switch (Application.platform) {
            case RuntimePlatform.IPhonePlayer:
                doBack = false;
                break;
            default:
                doBack = true;
                break;
        }
        if (mState == 1) {
            mState = 0;
            doBack = false;
        }
        if (doBack) {
            var title = "退出";
            var msgAlert = "大爷您要走吗?";
            Alert.Show(title, msgAlert,
                Alert.Type.YesNo,
                (popup, action) => {
                    if (action == "是") {
                        Application.Quit();
                    }
                }
            );
        }
    }

    /// <summary>
    /// The context-menu input opens Options, and the next-menu input acts like Play.
    /// </summary>
    protected override void DoContextMenu() {
        OnClickOptions();
    }

    protected override void DoNextMenu() {
        OnClickPlay();
    }

    public void OnClickCheatMoveDivision() {
    }

    /// <summary>
    /// The jam listener and event helper are polled only outside menu transitions, while the login
    /// flow is polled every frame.
    /// </summary>
    protected override void Update() {
        base.Update();

        if (!MenuSystem.instance.IsTransitioning()) {
            if (cachedJamRoundListener != null) {
                cachedJamRoundListener.Poll();
            }
            if (jamButtonEvent != null) {
                jamButtonEvent.Poll();
            }
        }

        if (login != null) {
            login.Poll();
        }

        // Uses Time.time, so the 180-second egg timer follows game time; it is reset in Awake and
        // OnEnter.
        if (Time.time - timeLastEasterEgg > 180f) {
            timeLastEasterEgg = Time.time;
            SpawnEasterEgg();
        }

        // Calls HideOrShowAchievementsButton at most once per second of wall-clock time.
        long nowTicks = DateTime.Now.Ticks;
        if (nowTicks > latestHideShowTicks + hideShowInterval) {
            latestHideShowTicks = nowTicks;
            HideOrShowAchievementsButton();
        }
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so 3 prefabs give an index of 0, 1 or
    /// 2. The egg is parented to this menu and tracked for OnExit.
    /// </summary>
    void SpawnEasterEgg() {
        if (easterEggs != null && easterEggs.Length > 0) {
            var i = UnityEngine.Random.Range(0, easterEggs.Length);
            GameObject egg = (GameObject)Instantiate(easterEggs[i]);
            activeEggs.Add(egg);
            GameObjectTools.AddChild(transform, egg.transform);
            EasterEggManager.State("SpawnEasterEgg");
        }
    }

    void OnGUI() {
    }
}
