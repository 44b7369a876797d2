/*
 * Asks the player whether to keep auto throttle. Both buttons write the choice to
 * Config.useAutoThrottle, pop this popup and then show the HUD again. The back, context-menu and
 * next-menu overrides are empty, so one of the two buttons is the only way out.
 */
using UnityEngine;

public class AutoThrottleIntroPopup : Popup
{
    private void OnClickOK( MenuButton.ClickEvent e )
    {
        Config.instance.useAutoThrottle = true;
        MonoSingleton<PopupSystem>.instance.Pop();
        MonoSingleton<GameSystem>.instance.ShowHUD(true);
    }

    private void OnClickRevert( MenuButton.ClickEvent e )
    {
        Config.instance.useAutoThrottle = false;
        MonoSingleton<PopupSystem>.instance.Pop();
        MonoSingleton<GameSystem>.instance.ShowHUD(true);
    }

    public static AutoThrottleIntroPopup Show()
    {
        PopupSystem popupMenu = MonoSingleton<PopupSystem>.instance;

        AutoThrottleIntroPopup popup = popupMenu.CreatePopup<AutoThrottleIntroPopup>("AutoThrottleIntroPopup");
        popupMenu.Push(popup);

        return popup;
    }

    #region Button navigation functions
    protected override void DoBack()
    {
        //empty to avoid back
    }

    protected override void DoContextMenu()
    {
        //empty to avoid context menu
    }

    protected override void DoNextMenu()
    {
        //empty to avoid next track
    }
    #endregion
}
