using System;
using UnityEngine;
using Drasania.Net;

/// Helper class to login to user accounts of id providers.
public abstract class IdProviderLoginFlow<Credentials> : MonoBehaviour where Credentials : IdProviderCredentials
{
  /// Activity popup that shows the current status to the user
  public SharedActivityPopup activityPopup
  {
    get;
    set;
  }
  
  private Action<User, DummyFriendManager> onSuccessAction;
  private Action onFailedAction;
  private Action onCanceledAction;
  
  private bool done;
  
  // These fields are fetched to do the login
  private User user;
  private DummyFriendManager friendManager;
  
  // These objects are long running requests.
  private IdProviderLogin<Credentials> login;
  private AttachIdProvider<Credentials> attach;
  
  /// Creates a new AttachIdProvider request when needed
  protected abstract AttachIdProvider<Credentials> CreateAttach(string game, string gameVersion, string platform,
    User user, Credentials credentials, AttachIdProvider<Credentials>.FinishedDelegate onFinish,
    AttachIdProvider<Credentials>.FailedDelegate onFail);
  
  /// Creates a new IdProviderLogin request when needed
  protected abstract IdProviderLogin<Credentials> CreateLogin(string game, string gameVersion, string platform,
    Credentials credentials, AbstractLogin<IdProviderCredentials, User>.LoginFinishedDelegate onFinish,
    AbstractLogin<IdProviderCredentials, User>.LoginFailedDelegate onFail);
  
  /// Returns the name of the provider for dialogs and other user interface
  protected abstract string GetProviderName();
  
  /// This function actually logs into the provider, eg. asks the user whether he wants to
  /// sign in, and calls either LoginTurboNetUser or LoginFailed depending
  /// on the outcome.
  protected abstract void LoginToProvider();
  
  /// This function performs the logout process for the id provider, if there is one.
  protected abstract void LogOut();

  /// Perform the login flow.
  protected void Login(Action<User, DummyFriendManager> onSuccess, Action onFailed, Action onCanceled)
  {
    // Any session already signed in through this provider type is signed out first, so a stale
    // session can't be reused or attached to twice.
    TurboNet.instance.LogOut<Credentials>();
    Debug.Log("Logging in with " + GetProviderName());
    
    // Cleared so that destroying the component from here on counts as an unfinished flow and
    // OnDestroy aborts it.
    done = false;
    onSuccessAction = onSuccess;
    onFailedAction = onFailed;
    onCanceledAction = onCanceled;
    
    // Closing the popup cancels the whole flow, which also destroys this component.
    activityPopup.Show("Connecting with " + GetProviderName(), delegate()
    {
      LoginCanceled("User closed activity popup.");
    });
    
    LoginToProvider();
  }

  /// Take the credentials fetched from the platform effort and login with TurboNet.
  /// Depending on the state, decide how to handle this: attach to the existing user,
  /// login with existing user or register a new user.
  protected void LoginTurboNetUser(Credentials credentials)
  {
    done = false;
    
    if (TurboNet.instance.IsAuthenticated())
    {
      // existing TurboNet user who wants to attach this account
      string alias = credentials.alias;

      Alert.Show("Connect with " + credentials.providerName, "Are you sure you want to connect " +
        alias + " to your account " + TurboNet.instance.user.username + "?",
        Alert.Type.YesNo,
        delegate(MessagePopup popup, string action)
      {
        // The answer is compared with the exact action string the YesNo alert returns; any other
        // answer, including a closed dialog, counts as a cancel.
        if (action == "是")
        {
          Debug.Log("Attach " + credentials.providerName + " to the current account.");
          
          // The request object is only created here; Update polls it until it calls
          // AttachSuccessful or AttachFailed.
          attach = CreateAttach(TurboNet.instance.game, TurboNet.instance.gameVersion, TurboNet.instance.platform,
            TurboNet.instance.user, credentials, AttachSuccessful, AttachFailed);
        }
        else
        {
          LoginCanceled("User didn't want to attach " + credentials.providerName);
        }
      });
    }
    else
    {
      // new TurboNet user or login as existing user
      login = CreateLogin(TurboNet.instance.game, TurboNet.instance.gameVersion, TurboNet.instance.platform,
        credentials, TurboNetLoginSuccessful, TurboNetLoginFailed);
    }
  }

  /// <summary>
  /// Reports a failure: aborts and logs out of the provider, calls the failure callback, shows an
  /// error and destroys this component. The technical detail goes on its own line after the
  /// friendly text.
  /// </summary>
  protected void LoginFailed(string userFriendlyMessage, string errorMessage = null)
  {
    string finalMessage = userFriendlyMessage;
    if (errorMessage != null)
    {
      finalMessage += "\n" + errorMessage;
    }
    Debug.LogWarning("Login failed: " + finalMessage);
    
    // Aborting first sets done, so the Destroy call below does not run AbortLogin a second time
    // from OnDestroy.
    AbortLogin();
    
    if (onFailedAction != null)
    {
      onFailedAction();
    }
    
    Alert.ShowError(userFriendlyMessage, errorMessage);
    
    // Each flow component is single use; a new login needs a new instance.
    Destroy(this);
  }
  
  protected void LoginCanceled(string cancelMessage)
  {
    Debug.Log("Login canceled: " + cancelMessage);
    
    AbortLogin();
    
    if (onCanceledAction != null)
    {
      onCanceledAction();
    }
    
    Destroy(this);
  }

  private void TurboNetLoginSuccessful(User user)
  {
    // Cleared so Update stops polling the finished request.
    login = null;
    this.user = user;
    FetchFriends();
  }

  private void TurboNetLoginFailed(ResponseStatus status, string errorMessage)
  {
    switch (status)
    {
    case ResponseStatus.BELONGS_TO_OTHER_USER:
      LoginFailed("That username is already taken by another player. Please select a different name.", errorMessage);
      break;
    
    case ResponseStatus.USER_MESSAGE:
      LoginFailed(errorMessage);
      break;
    
    case ResponseStatus.WWW_ERROR:
      LoginFailed("It looks like you don't have an Internet connection. Please try again.", errorMessage);
      break;
    
    default:
      // Unexpected statuses keep the status name in the technical detail so it can be told apart
      // in logs.
      LoginFailed("Couldn't sign in to the Mad Skills Motocross 2 server. Please try again.", status + ": " + errorMessage);
      break;
    }
  }

  private void AttachSuccessful(Credentials credentials)
  {
    attach = null;
    
    User originalUser = TurboNet.instance.user;
    // Builds a copy of the current user with the new credentials rather than changing the
    // signed-in user in place.
    user = new User(originalUser.userId, originalUser.password,
      originalUser.username, originalUser.name, credentials);

    FetchFriends();
  }
  
  private void AttachFailed(Credentials credentials, ResponseStatus status, string errorMessage)
  {
    switch (status)
    {
    case ResponseStatus.BELONGS_TO_OTHER_USER:
      LoginFailed(credentials.providerName +
        " user " + credentials.alias +
        " is registered with another account and can't be added to your current account. Please sign out if you want to switch accounts.", errorMessage);
      break;
    
    case ResponseStatus.USER_MESSAGE:
      LoginFailed(errorMessage);
      break;
    
    case ResponseStatus.WWW_ERROR:
      LoginFailed("It looks like you don't have an Internet connection. Please try again.", errorMessage);
      break;
    
    default:
      LoginFailed("Couldn't sign in to the Mad Skills Motocross 2 server. Please try again.", status + ": " + errorMessage);
      break;
    }
  }

  private void FetchFriends()
  {
    friendManager = new DummyFriendManager(user);
    Debug.Log("Skip fetching friends for now.");
    // Success is reported at once, since the friend manager is created but no friends are fetched.
    FriendsUpdated(friendManager, true);
  }

  private void FriendsUpdated(DummyFriendManager manager, bool friendsChanged)
  {
    Debug.Log(GetProviderName() + " login successful.");
    
    // Set before the callback and Destroy, so OnDestroy does not abort and log out a successful
    // login.
    done = true;
    // onSuccess is called without a null check, so Login must always be given a success callback.
    onSuccessAction(user, friendManager);
    Destroy(this);
  }

  private void FriendsUpdateFailed(DummyFriendManager manager)
  {
    LoginFailed("We couldn't fetch your friends on " + GetProviderName() + ". Please try again.");
  }
  
  private void AbortLogin()
  {
    activityPopup.Hide();
    
    login = null;
    attach = null;
    friendManager = null;
    
    // Logs out of the provider so a failed or cancelled flow leaves no half-open provider session
    // behind.
    LogOut();
    
    done = true;
  }
  
  /// <summary>
  /// The login, attach and friend requests only progress while this component is polled each frame.
  /// </summary>
  private void Update()
  {
    if (login != null)
    {
      login.Poll();
    }
    
    if (attach != null)
    {
      attach.Poll();
    }
    
    if (friendManager != null)
    {
      friendManager.Poll();
    }
  }
  
  private void OnDestroy()
  {
    // Covers the component or its object being destroyed mid-flow, such as on a scene change.
    if (!done)
    {
      AbortLogin();
    }
  }
}
