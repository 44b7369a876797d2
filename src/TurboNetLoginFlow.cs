/*
 * Steps a player through a login made of popups and asynchronous server calls. The steps are:
 * choose a provider, sign in with Google Play, download the profile, pick a nation (locating the
 * country first if needed), save a username, connect the user, force a progress sync, and
 * optionally show the attach popup before onSuccess. The owner must call Poll repeatedly, because
 * that is what advances the client and the forced sync while they exist. Once the first popup has
 * been shown, failures and cancellations clear the flow's state and reopen that popup. loginType
 * and loginStage record where the flow currently is.
 */
using System;
using UnityEngine;
using Drasania.Net;

public class TurboNetLoginFlow : Pollable
{
    private Action onSuccess = null;
    private Action onFailure = null;
    private Action onCancelled = null;
    private GameObject attachee = null;
    /// <summary>
    /// A single busy popup is shared by every step. Each step shows it with its own message and
    /// cancel action.
    /// </summary>
    private SharedActivityPopup activityPopup = new SharedActivityPopup();
    private User user = null;
    private DummyFriendManager gpFriendManager = null;
    private Nation nation = null;
    private Region region = null;
    private PublicProfile profile = null;
    /// <summary>
    /// Created lazily with ??, and set to null after failures so that the next attempt builds a
    /// fresh client.
    /// </summary>
    private AuthenticatedClient client = null;
    private ForcedSynchronization forcedSync = null;
    /// <summary>
    /// Set to true in OpenLoginFlowFirst and never reset. After that, LoginFailed and
    /// LoginCancelled reopen the first popup instead of calling onFailure or onCancelled.
    /// </summary>
    private bool didOpenLoginFlowFirst = false;
    /// <summary>
    /// Becomes part of loginType and is also passed to the attach popup.
    /// </summary>
    private string openedFromMenu = null;
    private string loginType = null;
    private string loginStage = null;

    // Set to false to skip the attach popup.
    public bool showAttachPopup = true;

    public TurboNetLoginFlow(
        GameObject attachee,
        string openedFromMenu,
        Action onSuccess,
        Action onFailure,
        Action onCancelled
    )
    {
        this.openedFromMenu = openedFromMenu;
        this.onSuccess = onSuccess;
        this.onFailure = onFailure;
        this.onCancelled = onCancelled;
        this.attachee = attachee;
    }

    public void Start()
    {
        // Passes false, so an unauthenticated player is tracked as "first" rather than "restart".
        OpenLoginFlowFirst(false);
    }

    private void OpenLoginFlowFirst(bool didFailOrCancel)
    {
        PopupSystem popupSystem = MonoSingleton<PopupSystem>.instance;

        TrackLoginStart(didFailOrCancel);

        LoginFlowFirst first = popupSystem.CreatePopup<LoginFlowFirst>("LoginFlowFirst");
        first.onClickFacebook = () => { LoginFacebook(); };
        first.onClickTwitter = () => { LoginTwitter(); };
        first.onClickGooglePlay = () => { LoginGooglePlay(); };
        first.onClickCancel = () =>
        {
            AbortLogin();
            if (onCancelled != null)
                onCancelled();
        };
        popupSystem.Push(first);

        didOpenLoginFlowFirst = true;
    }

    private void TrackLoginStart(bool didFailOrCancel)
    {
        TurboNet tn = MonoSingleton<TurboNet>.instance;
        string postfix = null;
        // An authenticated player gets "add" or "recover". For example, opening from "settings"
        // unauthenticated after a failure gives "login.from_settings.restart".
        if (tn.IsAuthenticated())
        {
            if (tn.IsAuthenticationIntact())
                postfix = "add";
            else
                postfix = "recover";
        }
        else
        {
            if (didFailOrCancel)
                postfix = "restart";
            else
                postfix = "first";
        }

        this.loginType = "login.from_" + this.openedFromMenu + "." + postfix;
    }

    private void TrackLoginStage(string stage)
    {
        // If a stage is recorded before any start, loginType is computed first, treating it as a
        // first attempt.
        if (this.loginType == null)
            TrackLoginStart(false);
        this.loginStage = stage;
    }

    public void LoginFacebook()
    {
    }

    public void LoginTwitter()
    {
    }

    public void LoginGooglePlay()
    {
        // On success the user and friend manager are stored before the flow moves on. Failure and
        // cancel go to LoginFailed and LoginCancelled.
        GooglePlayLoginFlow.Login(attachee, activityPopup, (u, friendManager) =>
        {
            user = u;
            gpFriendManager = friendManager;
            LoginMethodFinished();
        }, LoginFailed, LoginCancelled);
    }

    private void LoginMethodFinished()
    {
        TrackLoginStage("load_profile");
        LoadProfile();
    }

    private void LoadProfile()
    {
        TurboNet turboNet = MonoSingleton<TurboNet>.instance;

        client = client ?? new AuthenticatedClient(turboNet.game, turboNet.gameVersion, turboNet.platform, "0.6", user);
        profile = PublicProfile.GetMe();

        // Cancelling from the busy popup aborts the whole login.
        activityPopup.Show("Loading your profile...", () => { LoginCancelled(); });

        client.GetUserData(
            (synchronizables) =>
            {
                // A profile that already has a nation skips both country detection and the nation
                // popup, and reuses the stored region.
                if(profile.nation != null)
                    OnClickNationDone(profile.nation, profile.region);
                else
                    DetectCountry();
            },
            (status, errorMessage) =>
            {
                activityPopup.Hide();

                // Retry runs LoadProfile again. No onCancel is passed, so declining ends in
                // LoginFailed.
                AlertRetry(
                    status,
                    "Failed to download your profile.",
                    errorMessage,
                    LoadProfile
                );
            },
            profile
        );
    }

    private void DetectCountry()
    {
        TrackLoginStage("detect_country");

        // The locator is asked to locate only when no country code is known yet. Otherwise the
        // flow goes straight to the nation popup.
        if (String.IsNullOrEmpty(MonoSingleton<CountryDetection>.instance.countryCode))
        {
            activityPopup.Show("Locating country...", () =>
            {
                MonoSingleton<CountryDetection>.instance.StopLocating();
                LoginCancelled();
            });

            MonoSingleton<CountryDetection>.instance.LocateNow(() =>
            {
                activityPopup.Hide();
                OpenLoginFlowNation();
            });
        }
        else
        {
            activityPopup.Hide();
            OpenLoginFlowNation();
        }
    }

    private void OpenLoginFlowNation()
    {
        PopupSystem popupSystem = MonoSingleton<PopupSystem>.instance;

        TrackLoginStage("select_nation");

        LoginFlowNation nation = popupSystem.CreatePopup<LoginFlowNation>("LoginFlowNation");
        nation.onClickDone = (n, r) => { OnClickNationDone(n, r); };
        nation.onClickCancel = () => { LoginCancelled(); };
        popupSystem.Push(nation);
    }

    private void OnClickNationDone(Nation nation, Region region)
    {
        this.nation = nation;
        this.region = region;

        // The nation and region are written onto the profile that SetUserData uploads after the
        // username has been saved.
        profile.nation = nation;
        profile.region = region;

        // A known username skips the popup but still goes through UpdateUser and SetUserData.
        if (user.username == null)
        {
            activityPopup.Hide();

            TrackLoginStage("select_username");
            OpenLoginFlowUsername();
        }
        else
        {
            OnClickUsernameDone(user.username);
        }
    }

    private void OpenLoginFlowUsername()
    {
        PopupSystem popupSystem = MonoSingleton<PopupSystem>.instance;

        LoginFlowUsername username = popupSystem.CreatePopup<LoginFlowUsername>("LoginFlowUsername");
        username.onClickDone = (u) => { OnClickUsernameDone(u); };
        username.onClickCancel = () => { LoginCancelled(); };
        popupSystem.Push(username);
    }

    private void OnClickUsernameDone(string username)
    {
        TurboNet turboNet = MonoSingleton<TurboNet>.instance;

        client = client ?? new AuthenticatedClient(turboNet.game, turboNet.gameVersion, turboNet.platform, "0.6", user);

        activityPopup.Show("Saving your username...", () => { LoginCancelled(); });

        // UpdateUser and SetUserData run in sequence. user.username changes only after both have
        // succeeded.
        client.UpdateUser(
            username,
            onSuccess: () =>
            {
                client.SetUserData(
                    () =>
                    {
                        user.username = username;
                        LoginSuccessful();
                    },
                    (status, message) =>
                    {
                        activityPopup.Hide();
                        // The client is dropped so that the retried username step builds a new
                        // one.
                        client = null;

                        AlertRetry(
                            status,
                            "Failed to save your username.",
                            message,
                            OpenLoginFlowUsername
                        );
                    },
                    profile
                );
            },
            onFail: (status, message) =>
            {
                activityPopup.Hide();
                client = null;

                // A username that is taken reopens the username popup with a plain OK alert
                // instead of offering a retry.
                if (status == ResponseStatus.BELONGS_TO_OTHER_USER)
                {
                    OpenLoginFlowUsername();

                    Alert.Show(
                        "Username is not available.\nPlease pick another.",
                        Alert.Type.Ok
                    );
                }
                else
                {
                    AlertRetry(
                        status,
                        "Failed to save your username.",
                        message,
                        OpenLoginFlowUsername
                    );
                }
            }
        );
    }

    private void OpenLoginFlowAttach(Action onClickDone)
    {
        PopupSystem popupSystem = MonoSingleton<PopupSystem>.instance;

        LoginFlowAttach attach = popupSystem.CreatePopup<LoginFlowAttach>("LoginFlowAttach");
        attach.Init(openedFromMenu);
        attach.onClickDone = onClickDone;
        popupSystem.Push(attach);
    }

    private void AlertRetry(
        ResponseStatus status,
        string userFriendlyMessage,
        string errorMessage,
        Action onRetry,
        Action onCancel = null
    )
    {
        switch(status)
        {
            // A connection error replaces the friendly text with a no-connection message. Any
            // other status is prefixed to the technical detail instead.
            case ResponseStatus.WWW_ERROR:
                userFriendlyMessage = "It looks like you don't have an Internet connection.";
                break;
            default:
                errorMessage = status.ToString() + ": " + errorMessage;
                break;
        }

        userFriendlyMessage += "\nWould you like to try again?";

        Alert.ShowError(userFriendlyMessage, errorMessage, Alert.Type.YesNo,
            (MessagePopup popup, string action) =>
            {
                // Retry runs only when the chosen action equals this label. Otherwise onCancel
                // runs, or LoginFailed when no onCancel was given.
                if (action == "是")
                    onRetry();
                else
                {
                    if (onCancel == null)
                        LoginFailed();
                    else
                        onCancel();
                }
            }
        );
    }

    private void LoginSuccessful()
    {
        TurboNet turboNet = MonoSingleton<TurboNet>.instance;

        // The user is connected first, because CopyFromUser reads turboNet.user.
        turboNet.ConnectUser(user);

        // This local profile hides the field of the same name.
        PublicProfile profile = PublicProfile.GetMe();
        profile.CopyFromUser(turboNet.user);
        profile.nation = nation;
        profile.region = region;
        profile.UpdateModificationDateAndSave();

        GameAchievements.LoginTurboNet();

        TrackLoginStage("synchronize");
        SynchronizeProgress();
    }

    private void SynchronizeProgress()
    {
        TurboNet turboNet = MonoSingleton<TurboNet>.instance;

        client = client ?? new AuthenticatedClient(turboNet.game, turboNet.gameVersion, turboNet.platform, "0.6", user);

        // A null cancel action means the sync cannot be cancelled from the busy popup.
        activityPopup.Show("Synchronizing...", null);

        PublicProfile.GetMe();
        // These singletons are made to exist before the forced synchronization starts.
        MonoSingleton<PrivateProfile>.EnsureExistance();
        MonoSingleton<AchievementSystem>.EnsureExistance();
        MonoSingleton<TurboNet>.instance.EnsureJamManagerExists();
        MonoSingleton<Purchases>.EnsureExistance();

        forcedSync = MonoSingleton<Synchronizer>.instance.ForceSynchronization(true,
            () =>
            {
                PrivateProfile priv = MonoSingleton<PrivateProfile>.instance;
                Purchases pur = MonoSingleton<Purchases>.instance;

                bool doCloudSync = false;

                // sync both private profile and purchases to cloud
                if (doCloudSync && DebugSettings.instance.syncWithTurboCloud)
                {
                    client.SetUserData(
                            () => { },
                            (s, m) => { },
                            MonoSingleton<PrivateProfile>.instance
                    );

                    client.SetUserData(
                            () => { },
                            (s, m) => { },
                            MonoSingleton<Purchases>.instance
                    );
                }


            FinishLoginFlow();
            },
            (status, message) =>
            {
                activityPopup.Hide();
                // Declining a sync retry still calls FinishLoginFlow, so the login stays connected
                // even though the sync failed.
                AlertRetry(
                    status,
                    "Failed to synchronize your progress.",
                    message,
                    SynchronizeProgress,
                    FinishLoginFlow);
            });
    }

    private void FinishLoginFlow()
    {
        activityPopup.Hide();

        // The attach popup calls onSuccess when it is closed with Done. Without the popup,
        // onSuccess runs directly.
        if (showAttachPopup)
        {
            OpenLoginFlowAttach(onSuccess);
        }
        else
        {
            if (onSuccess != null)
                onSuccess();
        }
    }

    private void LoginFailed()
    {
        AbortLogin();

        // The first popup is reopened with true, so the restart is tracked as "restart".
        if (didOpenLoginFlowFirst)
            OpenLoginFlowFirst(true);
        else
        {
            if (onFailure != null)
                onFailure();
        }
    }

    private void LoginCancelled()
    {
        AbortLogin();

        // Differs from LoginFailed only in which callback it calls when the first popup was never
        // opened.
        if (didOpenLoginFlowFirst)
            OpenLoginFlowFirst(true);
        else
        {
            if (onCancelled != null)
                onCancelled();
        }
    }

    private void AbortLogin()
    {
        activityPopup.Hide();

        // Clearing these makes Poll stop advancing them. The user and profile are kept.
        client = null;
        forcedSync = null;
        if (user != null)
        {
        }

        nation = null;
        region = null;
    }

    /// <summary>
    /// Must be called regularly while the flow runs, since server callbacks only arrive through it.
    /// </summary>
    public void Poll()
    {
        if (client != null)
            client.Poll();

        if (forcedSync != null)
            forcedSync.Poll();
    }
}
