/*
 * Runs the in-race pause menu. Awake sets the track-name label and Start shows either the
 * inventory or the rocket-purchase button, both depending on whether a GameSystem exists. Click
 * handlers push other menus, open a popup, reload the menu scene or restart the level. Update
 * polls input each frame, but only while MenuSystem is not transitioning.
 */
using Drasania;
using UnityEngine;

public class PauseMenu : Menu
{
	[SerializeField]
	UILabel labelTrackName;
	[SerializeField]
	GameObject buyRocketButton;
	[SerializeField]
	GameObject inventoryButton;
	
	void Awake()
	{
		// Without a GameSystem instance the label keeps whatever text it already had.
		if (MonoSingleton<GameSystem>.hasInstance)
		{
			labelTrackName.text = MonoSingleton<GameSystem>.instance.currentTrackDescriptor.name;
		}
	}
		
	public override void OnEnter()
	{
	}

	protected override void Start()
	{
		base.Start();

		// With no GameSystem, isChallenge is false, so the rocket button shows and the inventory
		// button hides.
		bool isChallenge = MonoSingleton<GameSystem>.hasInstance && MonoSingleton<GameSystem>.instance.gameMode == GameSystem.GameMode.Challenge;

		inventoryButton.SetActive(isChallenge);
		buyRocketButton.SetActive(!isChallenge);
	}

	public void OnClickTrackSelect()
	{
		SceneLoader.Load(Scenes.menuScene, delegate {
			MenuSystem.instance.StashPop();
		}, null, null);
	}
	
	public void OnClickOptions()
	{
		MenuSystem.instance.Push("Options");
	}

	public void OnClickRestart()
	{
		LogicSystem system = MonoSingleton<LogicSystem>.instance;
		float? timeLeft = system.timeLeft;
		// A null timeLeft skips this check, so the restart goes ahead; only a value at or below
		// zero blocks it, e.g. 0f shows the alert while 3.5f restarts.
		if (timeLeft.HasValue && timeLeft.Value <= 0f)
		{
			Alert.Show("Times up!", "You don't have any time left, you can complete the race but not restart."
				, Alert.Type.Ok, (Alert.Delegate)null);
		}
		else
		{
			MenuSystem.instance.Pop(null);
		
			MonoSingleton<GameSystem>.instance.RestartLevel();
		}
	}

	public void OnClickBuyRockets()
	{
		PopupSystem popupSystem = PopupSystem.instance;
		// Init runs before Push, so the popup is configured before the popup system receives it.
		BuyRocketsPopup popup = popupSystem.CreatePopup<BuyRocketsPopup>("BuyRockets");
		popup.Init(true, "pause", null);
		popupSystem.Push(popup);
	}
	
	void OnClickInventory()
	{
		MenuSystem.instance.Push("PVPInventory");
	}

    protected override void Update()
    {
        MenuSystem ms = MenuSystem.instance;
        base.Update();

        // Achievement data is saved from here only when dirty and never during a menu transition.
        if (!ms.IsTransitioning())
            MonoSingleton<AchievementSystem>.instance.SaveIfDirty();
        
        // GetButton is polled every frame, so OnClickRestart is called again on each frame the
        // button reads as held.
        if (!ms.IsTransitioning() && Drasania.Input.GetButton("Restart"))
        {
            OnClickRestart();
        }

        // Either Accelerate or Pause leaves the menu through the inherited OnClickBack.
        if ((!ms.IsTransitioning() && Drasania.Input.GetButton("Accelerate")) ||
            (!ms.IsTransitioning() && Drasania.Input.GetButton("Pause")))
        {
            OnClickBack();
        }
    }
}
