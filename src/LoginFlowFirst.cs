/*
 * Offers a choice of sign-in routes; each button handler pops the top popup from the popup system
 * and then calls its matching optional callback. Back and DoBack both route to the cancel path.
 */
using System;
using UnityEngine;


public class LoginFlowFirst : Popup
{
	public Action onClickFacebook;
	public Action onClickTwitter;
	public Action onClickGameCenter;
	public Action onClickGooglePlay;
	public Action onClickCancel;
	
	[SerializeField] GameObject buttonVendorSpecific;
	[SerializeField] UISprite buttonIconVendorSpecific;
	[SerializeField] UILabel buttonLabelVendorSpecific;
	
	protected override void Start()
	{
		// The vendor-specific button is set up as Google Play here, matching
		// OnClickVendorSpecific, which calls onClickGooglePlay.
		buttonLabelVendorSpecific.text = "Google Play";
		buttonIconVendorSpecific.spriteName = "google";
		
		base.Start();
	}
	
	void OnClickFacebook()
	{
		MonoSingleton<PopupSystem>.instance.Pop(null);
		if(onClickFacebook != null) onClickFacebook();
	}
	
	void OnClickTwitter()
	{
		MonoSingleton<PopupSystem>.instance.Pop(null);
		if(onClickTwitter != null) onClickTwitter();
	}
	
	void OnClickVendorSpecific()
	{
		MonoSingleton<PopupSystem>.instance.Pop(null);
		if(onClickGooglePlay != null) onClickGooglePlay();
	}
	
	void OnClickCancel()
	{
		MonoSingleton<PopupSystem>.instance.Pop(null);
		if(onClickCancel != null) onClickCancel();
	}
	
	protected override void OnClickBack()
	{
		OnClickCancel();
	}
		
	protected override void DoBack()
	{
		OnClickCancel();
	}
}
