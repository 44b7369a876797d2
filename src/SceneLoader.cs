/*
 * Loads a Unity scene behind a fading loading screen: Load spawns a persistent object carrying
 * this component, disables menu and popup input and prepares the loading screen. Update waits
 * until no level is loading, raises fadeAlpha to 1, then starts LoadScene, which loads
 * asynchronously, frees memory, calls onDoneLoading and begins fading out. When the fade-out ends,
 * the loading screen and the loader are destroyed, isLoading is cleared and onDoneLoadingAfterFade
 * runs.
 */
using System.Collections;

using UnityEngine;

using Drasania.Net;


public class SceneLoader : MonoBehaviour
{
	#region Types
	public delegate void OnDoneLoadingDelegate();
	public class Arguments 
	{
		public string loadingText = null;
		public GameSystem.GameMode gameMode;
		public Drasania.Net.Event evnt = null;
	}
	enum Fade { NONE, IN, OUT }
	#endregion

	#region Data
	/// <summary>
	/// Alpha moves by capped frame time times this factor, so a full fade takes at least half a
	/// second.
	/// </summary>
	const float fadeSpeedFactor = 2;
    AsyncOperation async;

    string scene;
    OnDoneLoadingDelegate onDoneLoading;
    OnDoneLoadingDelegate onDoneLoadingAfterFade;
    float m_fadeAlpha;
    Fade fade;
	/// <summary>
	/// Static, so a newer loader's FadeIn overwrites it and ends an older loader's fade-out at
	/// once.
	/// </summary>
	static Fade sFade = Fade.NONE;
    int wait;
    LoadingScreen loadingScreen;
	#endregion
	
	#region Properties
	float fadeAlpha {
        get {
            return m_fadeAlpha;
        }
        // Clamped to 0..1 and pushed to the loading screen on every set.
        set {
            m_fadeAlpha = Mathf.Clamp01(value);
            UpdateLoadingScreen(m_fadeAlpha);
        }
    }

    public static bool isLoading { get; private set; }

    #endregion

    #region Methods
    public static void Load(string scene, OnDoneLoadingDelegate onDoneLoading = null, OnDoneLoadingDelegate onDoneLoadingAfterFade = null, Arguments arguments = null)
	{
        if (arguments == null) arguments = new Arguments();

        // The event defaults to the GameSystem's current one so the loading screen can show it.
        if (arguments.evnt == null && MonoSingleton<GameSystem>.hasInstance) {
            arguments.evnt = MonoSingleton<GameSystem>.instance.settings.evnt; 
        }

		// Save achievements when loading another scenes
		if (MonoSingleton<AchievementSystem>.hasInstance && MonoSingleton<AchievementSystem>.instance.isDirty) {
			MonoSingleton<AchievementSystem>.instance.Save();
		}

        // The loader object survives the scene switch it triggers and destroys itself after fading
        // out.
        var go = new GameObject("SceneLoader");
        GameObject.DontDestroyOnLoad(go);
        
        SceneLoader l = go.AddComponent<SceneLoader>();
        l.LoadInternal(scene, onDoneLoading, onDoneLoadingAfterFade, arguments);

		// The joystick checker is created once; later loads find it by name and skip this block.
		const string joystickCheckerGOName = "Joystick Checker";
		GameObject checkGO = GameObject.Find(joystickCheckerGOName);
		if(checkGO == null) {
			checkGO = new GameObject(joystickCheckerGOName);
			GameObject.DontDestroyOnLoad(checkGO);
			CoroutineStarter starter = checkGO.AddComponent<CoroutineStarter>();
			Config.instance.CheckForJoysticks(starter);
		}
		
		if(scene != Scenes.gameScene) {
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		} else {
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}

	void LoadInternal(string scene, OnDoneLoadingDelegate onDoneLoading, OnDoneLoadingDelegate onDoneLoadingAfterFade, Arguments arguments) {
        
		this.scene = scene;
        this.onDoneLoading = onDoneLoading;
        this.onDoneLoadingAfterFade = onDoneLoadingAfterFade;
        
        if (MonoSingleton<MenuSystem>.hasInstance) {
	        MonoSingleton<MenuSystem>.instance.inputEnabled = false;
        }
        if (MonoSingleton<PopupSystem>.hasInstance) {
	        MonoSingleton<PopupSystem>.instance.inputEnabled = false;
        }
		// The loading screen is found by tag and kept across the switch; without it the fades
		// still run but nothing is drawn.
		var loadingScreenGO = GameObject.FindGameObjectWithTag("LoadingScreen");
		if(loadingScreenGO != null) {
			DontDestroyOnLoad(loadingScreenGO);
			loadingScreen = loadingScreenGO.GetComponent<LoadingScreen>();
			
			InitLoadingScreen(arguments);
			UpdateLoadingScreen(0f);
		}
	}

    void Update()
    {
        // Frame time is capped at the fixed timestep so a long frame, such as one during loading,
        // can't jump the fade.
        float d = Mathf.Clamp(RealTime.deltaTime, 0f, Time.fixedDeltaTime);
		// The fade-in starts only once Unity reports no level loading; the static isLoading also
		// holds back a new loader while another is still busy.
		if(!Application.isLoadingLevel && fade == Fade.NONE && !isLoading) {
			FadeIn();
			isLoading = true;
		}
        switch (fade)
        {
            case Fade.NONE:
                break;
            case Fade.IN:
                if (fadeAlpha >= 1f)
                {
                    fade = Fade.NONE;
                    StartCoroutine(LoadScene());
                }
                else {
					fadeAlpha += d*fadeSpeedFactor;
				}
                break;
            case Fade.OUT:
				// The fade-out ends when alpha reaches 0 or when sFade is no longer OUT, e.g.
				// after another loader began fading in.
				if (!(sFade == Fade.OUT && (fadeAlpha > 0)))
				{
					if (sFade != Fade.OUT) sFade = Fade.NONE;
                    fade = Fade.NONE;
                    if (loadingScreen != null) {
						// The loading screen was kept with DontDestroyOnLoad, so it has to be
						// destroyed here.
						DestroyImmediate(loadingScreen.gameObject);
						loadingScreen = null;
					}
                    Destroy(gameObject);
                    isLoading = false;
                    if (onDoneLoadingAfterFade != null) onDoneLoadingAfterFade();
                }else{
					fadeAlpha -= d*fadeSpeedFactor;
				}
                break;
        }
    }

    IEnumerator LoadScene()
    {
        if (MonoSingleton<TurboNet>.hasInstance) {
            MonoSingleton<TurboNet>.instance.OnLoadNewScene();
        }
        async = Application.LoadLevelAsync(scene);
        print("Loading Scene "+scene+"...");
        fadeAlpha = 1;
        yield return async;
        fadeAlpha = 1;

		// --- IMPORTANT: do not remove this call to GC.Collect() and Resources.UnloadUnusedAssets()
		//
		// Second time the game is loaded there seem to happen some issue that garbage collector removes assets from
		// new assetbundle just after game starts.
		// 
		// To make sure memory is freed try to do full GC here.
		//
		System.GC.Collect(); 
		Resources.UnloadUnusedAssets();
		// ---

        FadeOut();
        // Restores the device frame rate in case SetHalfFrameRate lowered it.
        Platform.SetFullFrameRate();
        // Runs while the loading screen is still fully opaque; onDoneLoadingAfterFade runs only
        // once the fade-out ends.
        if (onDoneLoading != null) onDoneLoading();
        MonoBehaviour.print("Loading complete");
	}

	void InitLoadingScreen(Arguments arguments) {
		if(loadingScreen != null) {
            // In the game scene, Jam mode with an existing event shows that event, otherwise the
            // next bike; other scenes show the Jam return screen or hide everything.
            if (scene == Scenes.gameScene) {
                if (arguments.gameMode == GameSystem.GameMode.Jam && arguments.evnt != null && arguments.evnt.exists) {
                    loadingScreen.ShowJamEvent(arguments.loadingText, arguments.evnt);
                } else {
                    loadingScreen.ShowNextBike(arguments.loadingText);
                }
            } else {
                if (arguments.gameMode == GameSystem.GameMode.Jam && arguments.evnt != null && arguments.evnt.exists) {
                    loadingScreen.ShowJamEventReturnToMenu(arguments.evnt);
                } else {
                    loadingScreen.HideAll();
                }
            }
        }
    }
	
	void UpdateLoadingScreen(float alpha) {
		if(loadingScreen != null) {
			loadingScreen.SetAlpha(alpha);
			// Touches reach the loading screen only when it is fully transparent.
			loadingScreen.SetEnableTouches(alpha <= 0f);
		}
	}

    void FadeIn()
    {
        fadeAlpha = 0;
        sFade = fade = Fade.IN;
    }

    void FadeOut()
    {
        fadeAlpha = 1;
        sFade = fade = Fade.OUT;
    }
    #endregion
}
