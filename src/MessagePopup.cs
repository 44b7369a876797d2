/*
 * Shows a caption, a scrollable message and a row of buttons created at runtime, each carrying an
 * action string. Button clicks, and back when backAction is set, pass that string to
 * popupDelegate; CallDelegate itself does not close the popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MessagePopup : Popup
{
	public delegate void Delegate(MessagePopup popup, string action, out bool closePopup);
	public const string ActionClose = "Close";
	
	public string backAction;
	public Action<MessagePopup, string> popupDelegate;
	
	[SerializeField] UILabel		captionLabel;
	[SerializeField] UILabel		messageLabel;
	[SerializeField] Transform		buttonPanel;
	[SerializeField] MessagePopupButton closeButton;
	[SerializeField] MessagePopupButton buttonTemplate;
	[SerializeField] float			buttonSpacingX;
	[SerializeField] UIScrollView 	scrollView;
	
	List<MessagePopupButton> buttons = new List<MessagePopupButton>();
	
	public string caption
	{
		get
		{
			return captionLabel.text;
		}
		set
		{
			captionLabel.text = value;
		}
	}
	
	public string message
	{
		get
		{
			return messageLabel.text;
		}
		set
		{
			messageLabel.text = value;
			
			BoxCollider collider = messageLabel.GetComponent<BoxCollider>();
			UIPanel panel = scrollView.GetComponent<UIPanel>();
			float vspace = panel.baseClipRegion.w;
			// The collider is at least twice the clip height, so a short message still fills the
			// drag area: printed height 150 with clip height 200 gives 400.
			float maxHeight = Mathf.Max(messageLabel.printedSize.y, vspace * 2.0f);
			collider.size = new Vector3(collider.size.x, maxHeight, collider.size.z);
			scrollView.UpdatePosition();
		}
	}
	
	public void	EnableCloseButton(bool enable)
	{
		closeButton.gameObject.SetActive(enable);
	}
	
	public void	AddButton(string label, string action)
	{
		// The template stays inactive and is cloned, so each call adds one new button.
		buttonTemplate.gameObject.SetActive(false);
		GameObject buttonGameObject = Instantiate(buttonTemplate.gameObject) as GameObject;
		GameObjectTools.AddChild(buttonPanel, buttonGameObject.transform);
		buttonGameObject.SetActive(true);
		buttonGameObject.name = label;
		MessagePopupButton button = buttonGameObject.GetComponent<MessagePopupButton>();
		button.label.text = label;
		button.arguments.Add(action);
		buttons.Add(button);
		
		// Every button is repositioned after each add, with x from Math.CenteredList and y and z
		// at zero.
		for(int i = 0;i < buttons.Count;i++)
		{
			Vector3 pos = Vector3.zero;
			pos.x = Math.CenteredList(i, buttons.Count, buttonSpacingX);
			buttons[i].transform.localPosition = pos;
		}
	}
	
	void OnClickButton(MenuButton.ClickEvent e)
	{
		CallDelegate(e.arguments[0]);
	}
	
	protected override void DoBack()
	{
		// With no backAction, back does nothing and the popup stays open.
		if(backAction != null)
		{
			CallDelegate(backAction);
		}
	}
	
	void CallDelegate(string action)
	{
		if(popupDelegate != null)
		{
			popupDelegate(this, action);
		}
	}
}
