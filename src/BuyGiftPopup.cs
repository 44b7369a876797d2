/*
 * Popup whose buy button forwards the gift purchase to RecvAndroidMessage.BuyGift. Awake calls
 * Init with defaults, and a later Init call replaces the stored menu name and analytics payload.
 */
using System.Collections.Generic;

public class BuyGiftPopUp : Popup
{
    string openedFromMenu;

    Dictionary<string, string> analyticsPayload; 

    protected void Awake()
    {
        Init(false, null);
    }

    protected override void Start()
    {
        base.Start();
    }

    public void Init( bool showRefillDescription, string openedFromMenu, Dictionary<string, string> analyticsPayload = null)
    {
        this.openedFromMenu = openedFromMenu;
        this.analyticsPayload = analyticsPayload;
    }

    private void OnClickBuyGift() 
    {
        RecvAndroidMessage.BuyGift();
    }
}
