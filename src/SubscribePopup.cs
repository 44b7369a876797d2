/*
 * A yes/no subscription prompt filled by Init with its text, callbacks and an optional privacy
 * link; the privacy button shows only when the link is non-empty. Yes and No pop the popup before
 * running their callback, and Privacy opens the link.
 */
using System;
using UnityEngine;

public class SubscribePopup : Popup
{
	private Action onYes;

	private Action onNo;

	private string privacyLink;

	[SerializeField]
	private UILabel messageLabel;

	[SerializeField]
	private GameObject privacyButton;

	public void Init(Action onYes, Action onNo, string privacyLink, string subscribeText)
	{
		this.messageLabel.text = subscribeText;
		this.privacyButton.SetActive(!string.IsNullOrEmpty(privacyLink));
		this.privacyLink = privacyLink;
		this.onNo = onNo;
		this.onYes = onYes;
	}

	private void OnClickYes()
	{
		PopupSystem.instance.Pop(null);
		if (this.onYes != null)
		{
			this.onYes();
		}
	}

	private void OnClickNo()
	{
		PopupSystem.instance.Pop(null);
		if (this.onNo != null)
		{
			this.onNo();
		}
	}

	private void OnClickPrivacy()
	{
		Application.OpenURL(this.privacyLink);
	}
}
