/*
 * Options screen that flips Config flags and redraws the control diagram to match. Each toggle
 * handler flips one Config value, pushes it into a running GameSystem where needed, and calls
 * UpdateGraphics. UpdateGraphics moves the control sprites between sides, shows or hides them and
 * refreshes button icons and labels. Gamepad binding steps through a list of control names one at
 * a time via BindRequest, and leaving by back saves PlayerPrefs first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OptionsMenu : Menu {

	private MenuButton accelerometerButton;
	private MenuButton autoThrottleButton;
	private MenuButton soundButton;
	
	[SerializeField]
	private GameObject go;

	[SerializeField]
	private GameObject throttle;

	[SerializeField]
	private GameObject brake;

	[SerializeField]
	private GameObject lean1;

	[SerializeField]
	private GameObject lean2;

	/// <summary>
	/// The three buttons are looked up by child path before UpdateGraphics runs, because
	/// UpdateGraphics swaps their transforms.
	/// </summary>
	protected override void Start() {
		base.Start();
		accelerometerButton = transform.FindChild("Buttons/Bottom/Accelerometer").GetComponent<MenuButton>();
		autoThrottleButton = transform.FindChild("Buttons/Bottom/AutoThrottle").GetComponent<MenuButton>();
		soundButton = transform.FindChild("Buttons/Center/Sound").GetComponent<MenuButton>();

     
        bool isGamepad = Config.instance.isJoystickConnected;

        EasterEggManager.State("OptionsMenu");
        UpdateGraphics();
	}

	/// <summary>
	/// When a race is running, its HUD is inverted at once as well as the Config flag.
	/// </summary>
	private void OnClickFlipControls() {
		var config = Config.instance;
		config.invertControls = !config.invertControls;

		if (GameSystem.hasInstance) {
			var hud = GameSystem.instance.hud;
			hud.InvertControls(config.invertControls);
		}
		UpdateGraphics();
        EasterEggManager.State("FlipControls");
    }

	private void OnClickToggleAccelerometerControls() {
		Config.instance.useAccelerometer = !Config.instance.useAccelerometer;
		UpdateGraphics();
	}

	private void OnClickToggleAutoThrottle() {
		Config.instance.useAutoThrottle = !Config.instance.useAutoThrottle;
		UpdateGraphics();
	}

	/// <summary>
	/// A running game's volume is set to 1 or 0 to follow the new sound flag.
	/// </summary>
	private void OnClickToggleSound() {
		Config.instance.enableSound = !Config.instance.enableSound;
        if (GameSystem.hasInstance) {
            GameSystem.instance.volume = Config.instance.enableSound ? 1 : 0;
        }

        UpdateGraphics();
        EasterEggManager.State("ToggleSound");
    }

	private void OnClickToggleMusic() {
		Config.instance.enableMusic = !Config.instance.enableMusic;
        UpdateGraphics();
	}

	private void OnClickToggleRockets() {
		Config.instance.enableRockets = !Config.instance.enableRockets;
		UpdateGraphics();
	}

	/// <summary>
	/// An alert appears only when the restore reports success; failure gives no feedback here.
	/// </summary>
	private void OnClickRestorePurchases() {
        Purchases.instance.RestorePurchases((bool success) => {
            if (success)
                Alert.Show("购物车已清空!", Alert.Type.Ok);
        });
	}

	private void OnClickLegal() {
        var msgLegal = "红牛注册商标归\n红牛公司所有.";
        Alert.Show(msgLegal, Alert.Type.Ok);
	}

	/// <summary>
	/// Exchanges both local position and local rotation, so each control takes on the other's exact
	/// placement.
	/// </summary>
	private static void Swap(Transform lhs, Transform rhs) {
		var lpos = lhs.localPosition;
		lhs.localPosition = rhs.localPosition;
		rhs.localPosition = lpos;

		var lrot = lhs.localRotation;
		lhs.localRotation = rhs.localRotation;
		rhs.localRotation = lrot;
	}

	/// <summary>
	/// The brake's x sign tells which layout is currently drawn: it must be positive when inverted
	/// and negative otherwise. Example: inverted with the brake at x = -100 triggers the swaps,
	/// after which the brake sits on the former lean1 spot.
	/// </summary>
	public void UpdateGraphics() {
		var config = Config.instance;

		var brakePosition = brake.transform.localPosition;
		if ((config.invertControls && brakePosition.x < 0) ||
		    (!config.invertControls && brakePosition.x > 0)) {
			Debug.Log(config.invertControls);
			Swap(brake.transform, lean1.transform);
			Swap(throttle.transform, lean2.transform);
			// The swaps happen only on a mismatch, so calling UpdateGraphics repeatedly never
			// flips the layout back.
			Swap(accelerometerButton.transform, autoThrottleButton.transform);
			Vector3 lpos = go.transform.localPosition;
			// The auto-throttle "go" control goes to positive x when inverted and negative x
			// otherwise.
			lpos.x = config.invertControls? Mathf.Abs(lpos.x) : -Mathf.Abs(lpos.x);
			go.transform.localPosition = lpos;
		}

		// With accelerometer steering the lean buttons are hidden. Auto throttle shows "go" in
		// place of throttle and brake, and the throttle sprite switches to "idle".
		lean1.SetActive(!config.useAccelerometer);
		lean2.SetActive(!config.useAccelerometer);

		go.SetActive(config.useAutoThrottle);
		throttle.SetActive(!config.useAutoThrottle);
		brake.SetActive(!config.useAutoThrottle);
		throttle.GetComponent<UISprite>().spriteName = config.useAutoThrottle? "idle" : "throttle";

		UpdateButton(accelerometerButton, config.useAccelerometer, "icon_accel_on", "icon_accel_off");
		UpdateButtonLabel(autoThrottleButton, config.useAutoThrottle, "自动", "常规");
		UpdateButton(soundButton, config.enableSound, "icon_volume_on", "icon_volume_off");

		brake.transform.localRotation = new Quaternion(0, 0, 0, brake.transform.localRotation.w);
		throttle.transform.localRotation = new Quaternion(0, 0, 0, throttle.transform.localRotation.w);

		// Lean arrows point at 135 and -45 degrees when inverted, and at 45 and -135 otherwise.
		lean1.transform.localEulerAngles = config.invertControls ? new Vector3(0, 0, 135) : new Vector3(0, 0, 45);
		lean2.transform.localEulerAngles = config.invertControls ? new Vector3(0, 0, -45) : new Vector3(0, 0, -135);
	}

	/// <summary>
	/// A null button is ignored. The text is written to the child named "Label", while UpdateButton
	/// sets the sprite of the child named "Icon".
	/// </summary>
	private void UpdateButtonLabel(MenuButton menuButton, bool enabled, string on, string off) {
		if (menuButton == null) {
			return;
		}

		UILabel label = menuButton.transform.Find("Label").GetComponent<UILabel>();
		label.text = (enabled ? on : off);
	}

	private void UpdateButton(MenuButton menuButton, bool enabled, string on, string off) {
		if (menuButton == null) {
			return;
		}

		UISprite icon = menuButton.transform.Find("Icon").GetComponent<UISprite>();
		icon.spriteName = (enabled ? on : off);
	}

	void OnClickBuyRockets() {
        BuyRocketsPopup popup = PopupSystem.instance.CreatePopup<BuyRocketsPopup>("BuyRockets");
        popup.Init(true, GameSystem.hasInstance ? "options_race" : "options_menu" );
        PopupSystem.instance.Push(popup);
	}

    void OnClickNotifications() {
        Alert.Show("NOT YET AVAILABLE!", Alert.Type.Ok);
    }

    void OnClickAccountSettings() {
        MenuSystem.instance.Push("AccountSettings");
    }

    /// <summary>
    /// Binds names[currentIndex], then moves to the next name either after an assignment or when
    /// the activity popup's callback destroys a still-existing input listener as a skip. Recursion
    /// ends once the index reaches names.Count.
    /// </summary>
    void BindRequest(List<string> names, int currentIndex) {
        var current = names[currentIndex];
        var senseInput = Drasania.Input.AssignButton(current, delegate(string n) {
            Debug.Log(current + " assigned to: " + n);
            PopupSystem.instance.Pop(null);
            if (++currentIndex < names.Count) {
                BindRequest(names, currentIndex);
            }
        });
        var title = "Press " + current + " button";
        ActivityPopup.Show(title, delegate (ActivityPopup popup) {
            if (senseInput != null && senseInput.gameObject != null) {
                Destroy(senseInput.gameObject);
                Debug.Log(current + " skipped");
                if (++currentIndex < names.Count) {
                    BindRequest(names, currentIndex);
                }
            }
        });
    }


    //hookup to gui
    public void OnClickGamepadSettings() {
        // Unknown controllers also bind Pause and both lean directions, giving seven prompts
        // instead of four.
        var names = new List<string> { "Accelerate", "Brake", "UseRocket", "Restart" };
        switch (Config.instance.joystickType) {
            case Config.JoystickType.Unknown:
                names.Add("Pause");
                names.Add("Lean Left");
                names.Add("Lean Right");
                break;
        }
        BindRequest(names, 0);
    }

    void MyBack() {
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Back input and the back button both save PlayerPrefs before leaving.
    /// </summary>
    protected override void DoBack() {
        MyBack();
        base.DoBack();
    }

    protected override void OnClickBack() {
        MyBack();
        base.OnClickBack();
    }
}
