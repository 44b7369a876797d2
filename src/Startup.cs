/*
 * Scene entry component that shows the loading screen and, on the first Awake in the process, sets
 * up the shared services; the static initialized flag stops that block running again when later
 * scenes hold another Startup. Any exception in Awake or Start is logged, stored on Bailout and
 * sends the game to the bailout scene. Pausing saves achievements and refreshes analytics user
 * properties when they are due.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class Startup : MonoBehaviour
{
    public static bool initialized { get; private set; }
    public static bool started { get; private set; }
    
    [SerializeField]
    private LoadingScreen loadingScreen;

    private void Awake()
    {
        try
        {
            Debug.Log("Startup is waking up!");

            // Loading screen
            if (loadingScreen == null)
            {
                Debug.LogWarning("No attached loading screen to this scene");
            }
            else
            {
       
                // Scenes without a loading screen only log a warning and go on.
                loadingScreen.gameObject.SetActive(true);
            }

            // Setup some loaders when the game first loads.
            if (!initialized)
            {
                // Load values from disk.
                Prime31.Json.useSimpleJson = true;
                TimeUtil.Load();
                Platform.Awake();

                MonoSingleton<Purchases>.instance.Startup();
                Divisions.instance.LoadDefaults(false);
                MonoSingleton<GameSoundManager>.EnsureExistance();

                // Turbonet
                MonoSingleton<TurboNet>.instance.Initialize();
                MonoSingleton<PrivateProfile>.EnsureExistance();
                MonoSingleton<AchievementSystem>.EnsureExistance();

                // Start analytics
                GameAnalytics.Init();
                MonoSingleton<Analytics>.instance.Track("Startup");

                // Set only after every call above has returned; if one throws, the next Startup
                // runs the whole block again.
                initialized = true;
                
            }
            Startup.SetUnknownAtlasQuality();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Bailout.exception = e;
            Application.LoadLevel(Scenes.bailoutScene);
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // Only the move into pause saves; resuming does nothing here.
        if (pause)
        {
            MonoSingleton<AchievementSystem>.instance.SaveIfDirty();

            // Refresh user properties when it is time to do so
            if (GameAnalytics.IsTimeToUpdateSessionUserProperties())
            {
                GameAnalytics.UpdateSessionUserProperties();
            }

        }
    }
    
    void Start()
    {
        // Start does nothing when Awake's first-time setup has not finished.
        if(!initialized)
        {
            return;            
        }

        try
        {
            if (!started)
            {
                started = true;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Bailout.exception = e;
            Application.LoadLevel(Scenes.bailoutScene);
        }
    }

    public static void SetUnknownAtlasQuality()
    {
    }
}
