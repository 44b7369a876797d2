/*
 * A waiting popup whose Animator shows failure through its "failed" bool, which Awake clears.
 * Clicks on try-again and cancel, and each frame's Update, are forwarded to optional callbacks
 * that SharedSendToServerPopup wires up.
 */
using System;
using UnityEngine;

public class SendToServerPopup : Popup
{
	public delegate void CancelDelegate(SendToServerPopup popup);

	[SerializeField]
	private Animator animator;

	public Action onTryAgain;

	public Action onCancel;

	public Action onUpdate;

	public static SendToServerPopup Show()
	{
		PopupSystem instance = PopupSystem.instance;
		SendToServerPopup sendToServerPopup = instance.CreatePopup<SendToServerPopup>("SendToServerPopup");
		instance.Push(new Popup[]
		{
			sendToServerPopup
		});
		return sendToServerPopup;
	}

	private void Awake()
	{
		this.SetFailure(false);
	}

	public void SetFailure(bool failure)
	{
		this.animator.SetBool("failed", failure);
	}

	private void OnClickTryAgain()
	{
		if (this.onTryAgain != null)
		{
			this.onTryAgain();
		}
	}

	private void OnClickCancel()
	{
		if (this.onCancel != null)
		{
			this.onCancel();
		}
	}

	protected override void Update()
	{
		// Keeps the base back-key handling before the per-frame callback runs.
		base.Update();
		if (this.onUpdate != null)
		{
			this.onUpdate();
		}
	}
}
