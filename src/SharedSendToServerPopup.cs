/*
 * Wraps one SendToServerPopup so that repeated Show calls replace the callbacks without opening a
 * second popup. The popup's buttons and frames route through this object's methods, which call
 * whatever callbacks are current. Hide pops the popup and clears them all.
 */
using System;

public class SharedSendToServerPopup
{
	private SendToServerPopup popup;

	public Action onTryAgain;

	public Action onCancel;

	public Action onUpdate;

	public void Show(Action onTryAgain, Action onCancel, Action onUpdate = null)
	{
		this.onTryAgain = onTryAgain;
		this.onCancel = onCancel;
		this.onUpdate = onUpdate;
		if (this.popup == null)
		{
			this.popup = SendToServerPopup.Show();
			this.popup.onTryAgain = new Action(this.TryAgain);
			this.popup.onCancel = new Action(this.Cancel);
			this.popup.onUpdate = new Action(this.Update);
		}
	}

	public void Cancel()
	{
		// The cancel callback is captured before Hide clears it, so it still runs after the popup
		// is popped.
		Action action = this.onCancel;
		this.Hide();
		if (action != null)
		{
			action();
		}
	}

	public void SetFailure()
	{
		if (this.popup != null)
		{
			this.popup.SetFailure(true);
		}
	}

	public void TryAgain()
	{
		if (this.popup != null)
		{
			this.popup.SetFailure(false);
		}
		if (this.onTryAgain != null)
		{
			this.onTryAgain();
		}
	}

	private void Update()
	{
		if (this.onUpdate != null)
		{
			this.onUpdate();
		}
	}

	public void Hide()
	{
		if (this.popup != null)
		{
			PopupSystem.instance.Pop(null);
			this.popup = null;
			this.onTryAgain = null;
			this.onCancel = null;
			this.onUpdate = null;
		}
	}
}
