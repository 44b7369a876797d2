/// <summary>
/// Routes menu navigation to the popup stack: "Back" pops, and any other name pushes that popup
/// prefab.
/// </summary>
public class PopupButton : MenuButton
{
	protected override void SwitchMenu(string nextMenu)
	{
		if (nextMenu == "Back")
		{
			PopupSystem.instance.Pop(null);
		}
		else
		{
			PopupSystem.instance.Push(nextMenu);
		}
	}

	protected override void AssertStart()
	{
	}
}
