/*
 * Implements a popup for linking social accounts at login. Awake relabels the vendor button as
 * Google Play, and Init records which menu opened the popup. GiveBonusRockets shows a
 * "Synchronizing..." activity popup, starts a forced synchronization and hides the activity popup
 * on success or failure. Update polls that synchronization each frame. The done button dismisses
 * the popup and then invokes onClickDone.
 */
using System;
using Drasania.Net;
using static Drasania.Net.Client;
using UnityEngine;

public class LoginFlowAttach : Popup
{
    public Action onClickDone;

    [SerializeField]
    private UIButton facebookButton = null;
    [SerializeField]
    private UIButton facebookLikeButton = null;
    [SerializeField]
    private UIButton twitterButton = null;
    [SerializeField]
    private UIButton twitterFollowButton = null;
    [SerializeField]
    private UIButton vendorSpecificButton = null;
    [SerializeField]
    private UISprite vendorSpecificButtonIcon = null;

    private ForcedSynchronization forcedSync;
    private SharedActivityPopup activityPopup = new SharedActivityPopup();
    private string openedFromMenu = "unknown";

    private void Awake()
    {
        deactivateOnPushOut = false;

        // GetComponentInChildren returns the first UILabel under the vendor button.
        vendorSpecificButton.GetComponentInChildren<UILabel>().text = "Google Play";
        vendorSpecificButtonIcon.spriteName = "google";

        ShowOrHideSocialLikeButtons();
    }

    private void ShowOrHideSocialLikeButtons()
    {
        User user = MonoSingleton<TurboNet>.instance.user;
    }

    public void Init(string openedFromMenu)
    {
        // Without a call to Init the stored menu name stays "unknown".
        this.openedFromMenu = openedFromMenu;
    }

    private void OnClickFacebook()
    {
    }

    private void OnClickFacebookLike()
    {
    }

    private void OnClickTwitter()
    {
    }

    private void OnClickTwitterFollow()
    {
    }

    private void OnClickVendorSpecific()
    {
    }

    private void GiveBonusRockets()
    {
        // The activity popup opens before the sync starts, and both sync callbacks hide it again.
        activityPopup.Show("Synchronizing...");
        bool isLogin = true;
        // The handle is kept in a field so that Update can poll it; the first argument is passed
        // as true.
        forcedSync = MonoSingleton<Synchronizer>.instance.ForceSynchronization(isLogin,
            delegate ()
            {
                PrivateProfile privateProfile = MonoSingleton<PrivateProfile>.instance;
                Purchases purchases = MonoSingleton<Purchases>.instance;
                activityPopup.Hide();

                User user = MonoSingleton<TurboNet>.instance.user;

                bool isNotNewPlayer = false;
                if (isNotNewPlayer && DebugSettings.instance.syncWithTurboCloud)
                {
                    AuthenticatedClient client = MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient();
                    client.SetUserData(delegate ()
                    {
                    }, delegate (ResponseStatus s, string m)
                    {
                    }, privateProfile);
                    client.SetUserData(delegate ()
                    {
                    }, delegate (ResponseStatus s, string m)
                    {
                    }, purchases);
                }

            }, delegate (ResponseStatus status, string message)
            {
                activityPopup.Hide();
            });
    }

    protected override void Update()
    {
        base.Update();

        // forcedSync is null until GiveBonusRockets runs. It is not cleared afterwards, so polling
        // continues after completion.
        if (forcedSync != null)
        {
            forcedSync.Poll();
        }

        User user = MonoSingleton<TurboNet>.instance.user;
    }

    private void OnClickDone()
    {
        // DoBack runs first, so the onClickDone listener sees the popup already dismissed.
        DoBack();

        onClickDone?.Invoke();
    }

    private void TrackStage(string loginMethod, string stage)
    {
    }
}
