/*
 * The Google Play form of the identity-provider login flow. Login adds the flow as a component to
 * the given GameObject and starts the inherited flow, which calls LoginToProvider. The player is
 * signed in to Google Play, at once if already authenticated or otherwise through the GameService
 * callbacks. Credentials built from the player id and alias then go to LoginTurboNetUser. The
 * factory methods supply the "login/googleplay" login and the Google Play attach step.
 */
using UnityEngine;
using System;

public class GooglePlayLoginFlow : IdProviderLoginFlow<Drasania.Net.GooglePlayCredentials>
{
    protected override Drasania.Net.AttachIdProvider<Drasania.Net.GooglePlayCredentials> CreateAttach(string game, string gameVersion, string platform, Drasania.Net.User user, Drasania.Net.GooglePlayCredentials credentials, Drasania.Net.AttachIdProvider<Drasania.Net.GooglePlayCredentials>.FinishedDelegate onFinish, Drasania.Net.AttachIdProvider<Drasania.Net.GooglePlayCredentials>.FailedDelegate onFail)
    {
        return new Drasania.Net.AttachGooglePlay(game, gameVersion, platform, user, credentials, onFinish, onFail);
    }

    protected override Drasania.Net.IdProviderLogin<Drasania.Net.GooglePlayCredentials> CreateLogin(string game, string gameVersion, string platform, Drasania.Net.GooglePlayCredentials credentials, Drasania.Net.AbstractLogin<Drasania.Net.IdProviderCredentials, Drasania.Net.User>.LoginFinishedDelegate onFinish, Drasania.Net.AbstractLogin<Drasania.Net.IdProviderCredentials, Drasania.Net.User>.LoginFailedDelegate onFail)
    {
        return new Drasania.Net.IdProviderLogin<Drasania.Net.GooglePlayCredentials>("login/googleplay", game, gameVersion, platform, credentials, onFinish, onFail);
    }

    protected override string GetProviderName()
    {
        return "Google Play";
    }
    
    /// <summary>
    /// Returns the added component so that the caller can keep a reference to the running flow.
    /// </summary>
    public static GooglePlayLoginFlow Login(GameObject attachee, SharedActivityPopup activityPopup, Action<Drasania.Net.User, Drasania.Net.DummyFriendManager> onSuccess, Action onFailed = null, Action onCanceled = null)
    {
        GooglePlayLoginFlow flow = attachee.AddComponent<GooglePlayLoginFlow>();
        flow.activityPopup = activityPopup;
        flow.Login(onSuccess, onFailed, onCanceled);
        return flow;
    }
    
    protected override void LoginToProvider()
    {
        if (GameService.Binding.isPlayerAuthenticated) {
            loginSuccessful();
        } else {
            // Handlers are set before authentication starts so that the result event is not
            // missed.
            GameService.Manager.playerAuthenticated = loginSuccessful;
            GameService.Manager.playerFailedToAuthenticate = loginFailed;
            GameService.Binding.AuthenticateLocalPlayer();
        }
    }
    
    private void loginSuccessful() {
        // Both handlers are cleared first so that a later sign-in event does not call back into
        // this flow.
        GameService.Manager.playerAuthenticated = null;
        GameService.Manager.playerFailedToAuthenticate = null;
        // A success event alone is not accepted; if Binding still reports the player as signed
        // out, the login fails.
        if (!GameService.Binding.isPlayerAuthenticated) {
            loginFailed("Success, but not authenticated");
            return;
        }

        // Id and alias are null if the plugin gives no player info.
        Drasania.Net.GooglePlayCredentials credentials = new Drasania.Net.GooglePlayCredentials(GameService.Binding.playerIdentifier, GameService.Binding.playerAlias);
        LoginTurboNetUser(credentials);
    }
    
    private void loginFailed(string errorMessage) {
		GameService.Manager.playerAuthenticated = null;
        GameService.Manager.playerFailedToAuthenticate = null;
        
        // A message containing either spelling of "cancelled" counts as a user cancel. Other
        // messages become a user-facing failure with the raw message as the detail.
        if (errorMessage == "cancelled" || errorMessage == "canceled" || errorMessage.Contains("cancelled") || errorMessage.Contains("canceled")) {
            LoginCanceled("User canceled " + GetProviderName() + " login with message: " + errorMessage);
            
        } else {
            LoginFailed("We couldn't log you in with " + GetProviderName() + ". Please try again.", errorMessage);
        }
    }

    protected override void LogOut()
    {
        GameService.Binding.Logout();
    }
}
