/*
 * An intro popup created and pushed by Show. Clicking OK pops it first and then runs onClickOK if
 * it is set.
 */
using System;

public class MultiOpponentIntroPopup : Popup
{
	public Action onClickOK;

	private void OnClickOK(MenuButton.ClickEvent e)
	{
		PopupSystem.instance.Pop(null);
		if (this.onClickOK != null)
		{
			this.onClickOK();
		}
	}

	public static MultiOpponentIntroPopup Show()
	{
		MultiOpponentIntroPopup multiOpponentIntroPopup = PopupSystem.instance.CreatePopup<MultiOpponentIntroPopup>("MultiOpponentIntroPopup");
		PopupSystem.instance.Push(new Popup[]
		{
			multiOpponentIntroPopup
		});
		return multiOpponentIntroPopup;
	}
}
