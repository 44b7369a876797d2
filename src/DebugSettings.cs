/*
 * Holds a single, persistent MonoBehaviour of debug and tuning flags that other code reads through
 * DebugSettings.instance. The first access to instance, or any call to ClearAllSettings, destroys
 * the current object and builds a fresh GameObject with this component. Field initializer values
 * therefore become the active settings. Init names the object, keeps it alive across scene loads
 * and trims the turbonet URL. Update pushes timeScale into Time.timeScale each frame while
 * changeTimescale is set.
 */
using System;
using UnityEngine;

#pragma warning disable 0162

public class 
DebugSettings : MonoBehaviour {
    public const string PrefabPath = "Assets/Resources/DebugSettings.prefab";

    public enum ScriptEditedType 
    {
        DoNothing,          // Don't do anything
        Stop,               // Stops play mode
        StopAndRestart,     // Stops and starts play mode
    }

    /// <summary>
    /// Public and serialized but hidden in the Inspector.
    /// </summary>
    [HideInInspector]
    public ScriptEditedType scriptEditedResponse = ScriptEditedType.Stop;

    public OverrideQuality graphicQualityOverride = OverrideQuality.DontOverride;
    public bool useRawUserFiles;
    public bool editableBikeSkins;
    public bool showBikeSkeleton;

    public bool showOpponentArrowGizmo;

    public bool saveAllReplays;

    public float winAfterTime;
    public float loseAfterTime;

    public bool freeInAppPurchases;

    public bool alwaysUnlockNextDivision;
    public bool unlockAllTracks;

    public bool showAvailibleRocketsInHUD;
    public bool showPositionDiffs;

    public bool drawRestartDebugLines;
    public bool drawCameraDebugLines;
    public bool changeTimescale;
    public bool drawSpriteAABB;
    public bool showZipDebugMessages;

    public bool saveBikePoseButton;

    public bool diagonalControls;

    public float dpi;

    public bool printLoadedTextures;
    public bool verboseTwitterLogging;

    public bool insertLeaderboardFacebookTestData;
    public bool insertLeaderboardTwitterTestData;
    public bool dummyFollowings;

    public bool httpBadResponseBody;
    public bool httpResponse500;
    public float httpFailureRate;
    public float httpDelay;

    public bool debugAssetBundleLoading;

    public bool premiumEnabled;
    public bool unlockNextBike;

    public bool verboseSwrveLog;

    public bool drawEngineSliders;
    
    public bool showSoundToggler;
    
    public float pvpTime;
    public int pvpRestarts;
    public float windCalmTime;

    public bool infiniteLeaderboards;

    public bool recordMovie;
    public bool saveWatchedReplays;

    public string turbonetUrl = string.Empty;
    public string turbonetGame = "YOUR_TURBONET_GAME_ID";

    public bool showRidersLeftSide = true;

    /// <summary>
    /// Hidden in the Inspector like the other string fields marked this way below.
    /// </summary>
    [HideInInspector]
    public string startTrack = string.Empty;

    public GameSystem.GameMode gameMode = GameSystem.GameMode.Career;

    public int bikeClass = -1;


    [HideInInspector]
    public string environment = string.Empty;


    public float menuAnimationSpeed = 1.0f;


    public float timeScale = 1.0f;


    public string facebookAccessToken = string.Empty;

    public bool turboNetPollingEnabled = true;


    public bool autoLogin = true;
    public bool syncWithTurboCloud = true;


    public float throttleInAirForSecounds = 0.5f;


    public bool engineSound = true;
    public bool wheelsSound = true;
    public bool wheelCrunchSound = true;
    public bool riderArgsSound = true;
    public bool riderImpactSound = true;
    public bool bikeJumpSound = true;
    public bool bikeImpactSound = true;
    public bool bikeRocketSound = true;

    public bool windSound = true;
    public bool ambientBackgroundSound = true;

    public float windVolume = .25f;
    public float bikeJumpVolume = .5f;
    public float engineVolume = .75f;
    public float ambientBackgroundVolume = .75f;
    public float menuWhooshVolume = 1f;
    public float menuClickVolume = 1f;

    public SystemLanguage myLanguage = SystemLanguage.English;

    public int screenshotSuperSize = 1;
    public bool screenshotMode = false;
    public bool landscapeScreenshot = false;
    public bool hideBikes = false;

    public bool keyboardHidesButtons;

    public string adManager = string.Empty;

    [HideInInspector]
    public string playerSkin;

    [HideInInspector]
    public string opponentSkin;

    public enum OverrideQuality
    {
        DontOverride,
        High,
        Medium,
        Low
    }

    public string currentUserId;
    public string currentPassword;

    public string storedUserId;
    public string storedPassword;

    // Configuration instance
    private static DebugSettings m_instance;
    /// <summary>
    /// Never returns null, because first access creates the object. Use hasInstance to check
    /// without creating one.
    /// </summary>
    public static DebugSettings instance {
        get {
            if (m_instance == null) {
                ClearAllSettings();
            }

            return m_instance;
        }
    }

    /// <summary>
    /// Checks for a live instance without creating one as a side effect.
    /// </summary>
    public static bool hasInstance {
        get { return (m_instance != null); }
    }

    /// <summary>
    /// Replaces the current instance. Any values changed at runtime on the old one are lost,
    /// because the new component starts from the field initializers.
    /// </summary>
    public static void ClearAllSettings() {
        Destroy();

        GameObject address = new GameObject();
        m_instance = address.AddComponent<DebugSettings>();
        m_instance.Init();
    }

    private void Init() {
        gameObject.name = "DebugSettings";
        DontDestroyOnLoad(gameObject);

        // Removes one trailing slash, so "base/path/" becomes "base/path". A string ending in two
        // slashes keeps one.
        if (turbonetUrl.EndsWith("/")) {
            turbonetUrl = turbonetUrl.Substring(0, turbonetUrl.Length - 1);
        }
    }

    void Update() {
        if (changeTimescale) {
            Time.timeScale = timeScale;
        }
    }

    /// <summary>
    /// DestroyImmediate removes the old object at once, so ClearAllSettings never has two
    /// DebugSettings objects alive together.
    /// </summary>
    public static void Destroy() {
        if (m_instance != null) 
        {
            DestroyImmediate(m_instance.gameObject);
            m_instance = null;
        }
    }

    /// <summary>
    /// Calls compile only under TURBO_DEBUG. It checks achievements "bike1" through "bike6" in
    /// order, unlocks the first one that exists and is still locked, and then stops. Missing
    /// achievements are skipped.
    /// </summary>
    [System.Diagnostics.Conditional("TURBO_DEBUG")]
    public void UnlockNextBike() {
        for (int i = 1; i < 7; ++i) {
            Achievements.Achievement a = AchievementSystem.instance.GetAchievement("bike" + i);
            if ((a != null) && !a.unlocked) {
                a.Unlock(Achievements.DisplayMode.None);
                break;
            }
        }
    }
}
