using UnityEngine;

/// <summary>
/// Base for popups: back and escape close the top popup, and Start is left empty on purpose so the
/// menu setup is skipped.
/// </summary>
public class Popup : Menu
{
	protected override void Start()
	{
	}

	protected override void OnClickBack()
	{
		PopupSystem.instance.Pop(null);
	}

	protected override void DoBack()
	{
		PopupSystem.instance.Pop(null);
	}

	protected override void DoContextMenu()
	{
	}

	protected override void Update()
	{
		// Keys are ignored while scenes load or any popup or menu transition runs, so one press
		// cannot pop twice mid-animation.
		if (SceneLoader.isLoading || PopupSystem.instance.IsEmpty() || PopupSystem.instance.IsTransitioning() || MenuSystem.instance.IsTransitioning())
		{
			return;
		}
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			this.DoBack();
		}
		else if (Input.GetKeyUp(KeyCode.Menu))
		{
			this.DoContextMenu();
		}
		// The brake button acts as a second back key, and is ignored in a frame where another key already acted.
		else if (Drasania.Input.GetButtonUp("Brake"))
		{
			this.DoBack();
		}
	}
}
