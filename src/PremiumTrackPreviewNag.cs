/*
 * Popup whose back action removes it through PopupSystem and then notifies the caller through the
 * optional onFinished callback.
 */
using UnityEngine;

public class PremiumTrackPreviewNag : Popup
{
	public System.Action onFinished;
	public string analyticsName = "track_preview_nag";

	protected override void Start()
	{
		base.Start();
	}

	protected void OnClickGetIt()
	{
	}

	protected override void OnClickBack()
	{
		DoBack();
	}

	protected override void DoBack()
	{
		// Popping first means onFinished runs after this popup is off the stack.
		MonoSingleton<PopupSystem>.instance.Pop();

		if (onFinished != null) {
			onFinished();
		}
	}
}
