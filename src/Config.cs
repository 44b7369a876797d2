/*
 * Lazily created singleton that loads player options from PlayerPrefs once, in its constructor,
 * and writes each option back whenever it is set. Setters only update PlayerPrefs in memory, so
 * Save must be called to flush them to storage. A coroutine, started through any MonoBehaviour,
 * polls for controllers every three seconds outside active racing. It tracks connect and
 * disconnect transitions, detects a PS3 pad by its name and hands the detected type to the input
 * layer.
 */
using UnityEngine;
using System.Collections;
using System;

public class Config
{
    public enum ChallengeType
    {
        LimitedRestartTime,
        LimitPlayTime,
        LimitedNumberOfRestarts,
    }

    public enum JoystickType
    {
        Unknown,
        MFi,
        PS3,
    }

    /// <summary>
    /// Unlike the options below, this field is not stored in PlayerPrefs.
    /// </summary>
    public ChallengeType challengeType = ChallengeType.LimitPlayTime;

    #region PlayerPref Keys

    private const string invertControlsString = "invertControls";
    private const string useAccelerometerString = "useAccelerometer";
    private const string useAutoThrottleString = "useAutoThrottle";
    private const string enableSoundString = "enableSound";
    private const string enableMusicString = "enableMusic";
    private const string enableRocketsString = "enableRockets";
    private const string enableGumblerButtonString = "enableGumblerButton";
    private const string jamOpponentCountString = "jamOpponentCount";
    private const string wasJoystickConnectedString = "wasJoystickConnected";

    #endregion

    #region PlayerPref Getter & Setter

    private bool m_invertControls;
    /// <summary>
    /// Every setter below writes through to PlayerPrefs at once, storing bools as 1 or 0 via
    /// Convert.ToInt32; nothing is flushed until Save.
    /// </summary>
    public bool invertControls
    {
        get
        {
            return m_invertControls;
        }
        set
        {
            m_invertControls = value;
            PlayerPrefs.SetInt(invertControlsString, Convert.ToInt32(value));
        }
    }

    private bool m_useAccelerometer;
    public bool useAccelerometer
    {
        get
        {
            return m_useAccelerometer;
        }
        set
        {
            m_useAccelerometer = value;
            PlayerPrefs.SetInt(useAccelerometerString, Convert.ToInt32(value));
        }
    }

    private bool m_useAutoThrottle;
    public bool useAutoThrottle
    {
        get
        {
            return m_useAutoThrottle;
        }
        set
        {
            m_useAutoThrottle = value;
            // Setting the value, even to false, marks auto throttle as configured for the rest of
            // the session.
            hasAutoThrottleVariableBeenConfigured = true;
            PlayerPrefs.SetInt(useAutoThrottleString, Convert.ToInt32(value));
        }
    }

    private bool m_enableSound;
    public bool enableSound
    {
        get
        {
            return m_enableSound;
        }
        set
        {
            m_enableSound = value;
            PlayerPrefs.SetInt(enableSoundString, Convert.ToInt32(value));
        }
    }

    private bool m_enableMusic;
    public bool enableMusic
    {
        get
        {
            return m_enableMusic;
        }
        set
        {
            m_enableMusic = value;
            PlayerPrefs.SetInt(enableMusicString, Convert.ToInt32(value));
        }
    }

    private bool m_enableRockets;
    public bool enableRockets
    {
        get
        {
            return m_enableRockets;
        }
        set
        {
            m_enableRockets = value;
            PlayerPrefs.SetInt(enableRocketsString, Convert.ToInt32(value));
        }
    }

    private bool m_enableGumblerButton;
    public bool enableGumblerButton
    {
        get
        {
            return m_enableGumblerButton;
        }
        set
        {
            m_enableGumblerButton = value;
            PlayerPrefs.SetInt(enableGumblerButtonString, Convert.ToInt32(value));
        }
    }

    private int m_jamOpponentCount;
    public int jamOpponentCount
    {
        get
        {
            return m_jamOpponentCount;
        }
        set
        {
            m_jamOpponentCount = value;
            PlayerPrefs.SetInt(jamOpponentCountString, value);
        }
    }

    private bool m_wasJoystickConnected;
    public bool wasJoystickConnected
    {
        get { return m_wasJoystickConnected; }
        // Only the joystick check sets this value, which records that a controller was ever seen.
        private set
        {
            m_wasJoystickConnected = value;
            PlayerPrefs.SetInt(wasJoystickConnectedString, Convert.ToInt32(m_wasJoystickConnected));
        }
    }

    #endregion

    #region Singleton

    private static Config m_instance;
    /// <summary>
    /// The instance is created on first access, and that is when every option is read from
    /// PlayerPrefs.
    /// </summary>
    public static Config instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new Config();
            }

            return m_instance;
        }
    }

    #endregion

    #region Non changeable game parameters

    /// <summary>
    /// True once a useAutoThrottle value exists in PlayerPrefs or has been set during this session.
    /// </summary>
    public bool hasAutoThrottleVariableBeenConfigured { get; private set; }

    #endregion

    #region Save Function

    public void Save()
    {
        PlayerPrefs.Save();
    }

    #endregion

    #region Constructor

    /// <summary>
    /// When a key is absent, each option takes its default: sound, music and rockets are on,
    /// jamOpponentCount is 3, and all others are off. The auto throttle probe defaults to -1
    /// because the setter only stores 0 or 1, so -1 can only mean the key was never written.
    /// </summary>
    private Config()
    {
        // Auto throttle counts as configured once a value has been stored
        hasAutoThrottleVariableBeenConfigured = (PlayerPrefs.GetInt(useAutoThrottleString, -1) == -1) ? false : true;

        // Convert.ToBoolean treats any nonzero stored int as true.
        m_invertControls = Convert.ToBoolean(PlayerPrefs.GetInt(invertControlsString, 0));
        
        m_useAccelerometer = Convert.ToBoolean(PlayerPrefs.GetInt(useAccelerometerString, 0));
        
        m_useAutoThrottle = Convert.ToBoolean(PlayerPrefs.GetInt(useAutoThrottleString, 0));

        m_enableSound = Convert.ToBoolean(PlayerPrefs.GetInt(enableSoundString, 1));

        m_enableMusic = Convert.ToBoolean(PlayerPrefs.GetInt(enableMusicString, 1));

        m_enableRockets = Convert.ToBoolean(PlayerPrefs.GetInt(enableRocketsString, 1));

        m_enableGumblerButton = Convert.ToBoolean(PlayerPrefs.GetInt(enableGumblerButtonString, 0));

        m_jamOpponentCount = PlayerPrefs.GetInt(jamOpponentCountString, 3);

        m_wasJoystickConnected = Convert.ToBoolean(PlayerPrefs.GetInt(wasJoystickConnectedString, 0));
    }

    #endregion

    #region Joystick Handling

    public bool isJoystickConnected { get { return m_isJoystickConnected; } }

    private bool m_isJoystickConnected;
    /// <summary>
    /// Becomes true on the first polling pass that actually runs a check; after that,
    /// CheckForJoysticks starts no further loop.
    /// </summary>
    private bool isJoystickChecking = false;

    private string joystickName;
    private JoystickType m_joystickType;

    public JoystickType joystickType
    {
        get { return m_joystickType; }
    }

    /// <summary>
    /// Acts only on transitions. It connects when no controller was tracked and at least one name
    /// is reported, and disconnects when one was tracked and no names remain; otherwise it does
    /// nothing.
    /// </summary>
    private void ForceCheckForJoystickOnce()
    {
        string[] joystickNames = Input.GetJoystickNames();

        if (!m_isJoystickConnected && joystickNames.Length > 0)
        {
            // Only the first reported controller is tracked. Its name is lowercased so the tests
            // in CheckJoystickType ignore case.
            joystickName = joystickNames[0].ToLower();
            m_isJoystickConnected = true;

            // preparing "true config"
            if (!wasJoystickConnected)
            {
                // Written and flushed only the first time a controller is ever seen.
                wasJoystickConnected = true;
                Save();
            }

            CheckJoystickType();

            Debug.Log("Controller " + joystickName + " Connected");

            // Config joystick specific control layout, since it's not handled via input manager anymore
            // due to bugs in unity
            Drasania.Input.ConfigureControls(m_joystickType);
        }
        else if (m_isJoystickConnected && joystickNames.Length == 0)
        {
            joystickName = null;
            m_joystickType = JoystickType.Unknown;
            m_isJoystickConnected = false;

            Debug.Log("Controller Disconnected");
        }
    }

    /// <summary>
    /// All three substrings must be present, so "playstation 3 controller" becomes PS3 and any
    /// other name stays Unknown. MFi is never assigned anywhere in this class.
    /// </summary>
    private void CheckJoystickType()
    {
        m_joystickType = JoystickType.Unknown;

        if (joystickName.Contains("playstation") && joystickName.Contains("3") && joystickName.Contains("controller"))
        {
            m_joystickType = JoystickType.PS3;
            return;
        }
    }

    /// <summary>
    /// The coroutine runs on coroutineStarter, so it ends when Unity stops that behaviour's
    /// coroutines, for example when its GameObject is destroyed.
    /// </summary>
    public void CheckForJoysticks(MonoBehaviour coroutineStarter)
    {
        if (!isJoystickChecking)
        {
            coroutineStarter.StartCoroutine(CheckForJoysticks_internal());
        }
    }

    private IEnumerator CheckForJoysticks_internal()
    {
        // A single WaitForSeconds instance is reused for every pass of the loop.
        WaitForSeconds wait = new WaitForSeconds(3);

        // The loop never exits on its own.
        while (true)
        {
            GameSystem gameSystem = GameSystem.weakInstance;
            LogicSystem logicSystem = LogicSystem.weakInstance;
            bool isInGame = gameSystem != null && logicSystem != null;
            bool isGamePaused = isInGame && gameSystem.isPaused;
            bool isRaceClockRunning = isInGame && logicSystem.isRaceClockRunning;
 
            // avoid check while player is ingame to prevent input conflicts
            if (!isInGame || (isGamePaused || !isRaceClockRunning))
            {
                isJoystickChecking = true;
                ForceCheckForJoystickOnce();
            }
            
            yield return wait;
        }
    }

    #endregion
}
