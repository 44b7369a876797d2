/*
 * Keeps at most one ActivityPopup open for its owner, and reuses it on repeated Show calls to
 * update the message and cancel handler.
 */
using System;
using UnityEngine;

public class SharedActivityPopup
{
	private ActivityPopup popup;

	private Action onCancel;

	public void Show(string message, Action onCancel = null)
	{
		this.onCancel = onCancel;
		ActivityPopup.CancelDelegate cancelDelegate = new ActivityPopup.CancelDelegate(this.Cancel);
		if (onCancel == null)
		{
			cancelDelegate = null;
		}
		if (this.popup == null)
		{
			this.popup = ActivityPopup.Show(message, cancelDelegate);
		}
		else
		{
			this.popup.SetMessage(message);
			this.popup.SetCancelDelegate(cancelDelegate);
		}
	}

	public void Cancel(ActivityPopup p)
	{
		this.popup = null;
		if (this.onCancel != null)
		{
			Action action = this.onCancel;
			// The callback is cleared before it runs, so it fires once even if it calls Show
			// again.
			this.onCancel = null;
			action();
		}
	}

	public void Hide()
	{
		if (this.popup != null)
		{
			PopupSystem.instance.Pop(null);
			this.popup = null;
			this.onCancel = null;
		}
	}
}
