/*
 * A popup button with a label that MessagePopup.AddButton sets.
 */
using UnityEngine;

public class MessagePopupButton : PopupButton
{
	public	UILabel label;
}
