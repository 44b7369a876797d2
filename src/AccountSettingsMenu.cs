/*
 * Drives the account settings screen. On start it opens a login flow if the player isn't
 * authenticated, and leaves the menu if that flow fails or is cancelled. Update polls any active
 * login flow or forced sync each frame. It refreshes the username label, vendor button and
 * disconnect button only when the authentication state changes. Logging out goes through a
 * confirmation alert, an activity popup and a forced synchronization; if the sync fails or the
 * popup is cancelled, the player is asked whether to log out anyway, and a yes disconnects and
 * reopens login.
 */
using UnityEngine;
using System;
using Drasania.Net;

public class AccountSettingsMenu : Menu
{    
    [Serializable]
    public class LoginMethod
    {
        public UILabel label;
        public UIButton button;
        public UISprite icon;
        public UIButton disconnect;
    }
		
	[SerializeField] private MenuButton disconnectButton;
    [SerializeField] private LoginMethod twitterMethod;
    [SerializeField] private LoginMethod facebookMethod;
    [SerializeField] private LoginMethod vendorSpecificMethod;
    [SerializeField] private UILabel usernameLabel;
	
    private bool isAuthenticated;
    private bool isConnectedToFacebook;
    private bool isConnectedToTwitter;
    private bool isConnectedToVendorSpecific;

	/// <summary>
	/// Starts true, so Start and UpdateConnectionStatus keep the disconnect button hidden whether
	/// or not the user is authenticated.
	/// </summary>
	bool isDisconnectDisabled = true;
	
    TurboNetLoginFlow login;
    ForcedSynchronization forcedSync;

    void SetVendorSpecificButtonInfo()
    {
		string sprite = null;
        sprite = "google";
        if (this.vendorSpecificMethod != null)
        {
            vendorSpecificMethod.icon.spriteName = sprite;
        }
    }

    protected override void Start()
    {
        disconnectButton.gameObject.SetActive(!isDisconnectDisabled);
        SetVendorSpecificButtonInfo();
        base.Start();

        // The login popup is opened only after the base menu has started.
        PopupLogin();
    }

    private void PopupLogin()
    {
        if (!MonoSingleton<TurboNet>.instance.IsAuthenticated())
        {
            // The failure and cancel callbacks both leave the menu through DoBack. The success
            // callback does nothing, because Update picks up the new authentication state on its
            // own.
            login = new TurboNetLoginFlow(gameObject, "account_settings",
                delegate { }, delegate { DoBack(); }, delegate { DoBack(); });
            // The flow is kept in a field because it only advances when Update calls Poll.
            login.Start();
        }
    }

	void OnClickConnectFacebook()
	{
	}
	
    private void OnClickConnectTwitter()
    {
    }

    private void OnClickConnectVendorSpecific()
    {
    }

    private void OnClickFindFriend()
    {
        if (MonoSingleton<TurboNet>.instance.IsAuthenticated())
        {
            MonoSingleton<PopupSystem>.instance.Push("FindFriend");
        }
    }

    private void LoginCancelled()
    {
        // Clearing the field stops Update from polling the flow.
        login = null;
    }

    private void OnLogoutSyncSuccess()
    {
        // Clearing forcedSync stops Update from polling it.
        forcedSync = null;
        MonoSingleton<PopupSystem>.instance.Pop();  // the "Logout progress" popup
        // The user is disconnected only after the upload has succeeded and the progress popup is
        // gone.
        MonoSingleton<TurboNet>.instance.DisconnectUser();
    }

    /// <summary>
    /// The status and message are ignored and the alert text is fixed. CancelPopup also calls this,
    /// with FAILED and "Cancelled", when the progress popup is dismissed.
    /// </summary>
    private void OnLogoutSyncFailure(ResponseStatus status, string errorMessage)
    {
        forcedSync = null;

        Action<MessagePopup, string> handler = (popup, action) =>
        {
            switch (action)
            {
                case "logout":
                    // Logging out here skips the failed upload.
                    SwapUser();
                    break;
                case "cancel":
                    break;
                default:
                    Debug.LogError("no action specified for " + action);
                    break;
            }
        };

        Alert.Show("Could not upload progress!",
            "Could not upload current progress, logging out now would mean that you might lose some progress.\n" +
            "Do you still want to log out?", handler, false, "cancel", new Alert.Button("Log out", "logout"), new Alert.Button("Cancel", "cancel"));
    }

    private void CancelPopup(ActivityPopup popup)
    {
        OnLogoutSyncFailure(ResponseStatus.FAILED, "Cancelled");
    }

    private void SwapUser()
    {
        // Disconnecting first makes IsAuthenticated false, so PopupLogin starts a fresh login
        // flow.
        MonoSingleton<TurboNet>.instance.DisconnectUser();
        PopupLogin();
    }

    private void OnClickSwapUser()
    {
        Action<MessagePopup, string> handler = (popup, action) =>
        {
            switch (action)
            {
                case "logout":
                    // The progress popup opens before the sync starts. Its cancel callback sends
                    // the player down the same path as a failed sync.
                    ActivityPopup.Show("Logout progress", CancelPopup);
                    const bool cloudSave = false;
                    MonoSingleton<Synchronizer>.instance.ForceSynchronization(cloudSave, OnLogoutSyncSuccess, OnLogoutSyncFailure, null);
                    break;
                case "cancel":
                    break;
                default:
                    Debug.LogError("no action specified for " + action);
                    break;
            }
        };

        Alert.Show("Are you sure you want to log out?", "All progress will be wiped on this device and you will have to log in again to restore your progress from the cloud.", handler, false, "cancel", new Alert.Button("Log out", "logout"), new Alert.Button("Cancel", "cancel"));
    }

    protected override void Update()
    {
        base.Update();

        TurboNet tnet = MonoSingleton<TurboNet>.instance;

        // The login flow and forced sync advance only through these Poll calls.
        if (login != null)
        {
            login.Poll();
        }

        if (forcedSync != null)
        {
            forcedSync.Poll();
        }

        // Comparing against the cached flag refreshes the UI only when authentication changes.
        // Because isAuthenticated starts false, a user who is already logged in triggers one
        // refresh on the first Update.
        if (tnet.IsAuthenticated() != isAuthenticated)
        {
            isAuthenticated = tnet.IsAuthenticated();
            UpdateConnectionStatus();
        }
    }

    void UpdateConnectionStatus()
    {
        TurboNet tnet = MonoSingleton<TurboNet>.instance;

        usernameLabel.gameObject.SetActive(isAuthenticated);	
        if (vendorSpecificMethod != null)
        {
            // The vendor connect button and the vendor label have opposite visibility: the button
            // shows while not connected, the label once connected.
            vendorSpecificMethod.button.gameObject.SetActive(!isConnectedToVendorSpecific);
            vendorSpecificMethod.label.gameObject.SetActive(isConnectedToVendorSpecific);
        }

        if (isAuthenticated)
        {
            usernameLabel.text = tnet.user.username;
			
			if (vendorSpecificMethod != null && isConnectedToVendorSpecific) {
			}
        }
       
        // The disconnect button needs both authentication and isDisconnectDisabled being false.
        disconnectButton.gameObject.SetActive(isAuthenticated && !isDisconnectDisabled);
		
    }

    void NotifyIfNoLongerAuthenticated()
    {
        if (!MonoSingleton<TurboNet>.instance.IsAuthenticated())
        {
        }
    }
	
	void OnClickDisconnectFacebook()
	{
	}
	
	void OnClickDisconnect()
	{
		// Disconnecting only shows an alert.
		Alert.Show ("Disconnecting is disabled.", Alert.Type.Ok, (Alert.Delegate)null);
	}
}
