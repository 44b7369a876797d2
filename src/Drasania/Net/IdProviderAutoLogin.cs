/*
 * Restores a saved identity-provider login when the app starts. Login reads the user's stored
 * credentials of type Credentials and asks the subclass to authenticate with the provider; the
 * subclass then reports back through AuthenticationFinished. If the player is signed in, the
 * provider's current player is checked against the stored playerId. A different player logs the
 * user out; a match sets up the friend manager and logs in on TurboNet through a login the
 * subclass creates. Failures ask TurboNet.HandleFailure what to do next, and Poll carries out a
 * scheduled retry after RetrySeconds. The done flag is set on success, logout or giving up, and
 * IsDone reports it.
 */
using UnityEngine;
using System;

namespace Drasania.Net
{
	/// <summary>
	/// Represents an automatic login with an identity provider.
	/// For example Facebook or Google Play.
	/// </summary>
	public abstract class IdProviderAutoLogin<Credentials, ProviderLogin> : Pollable where Credentials : IdProviderCredentials
																				    where ProviderLogin : IdProviderLogin<Credentials>
	{
		/// <summary>
		/// Used only in log messages.
		/// </summary>
		protected abstract string autoLoginName { get; }

		protected abstract IdProviderLogin<Credentials> CreateLogin(string game, string gameVersion, string platform, Credentials credentials,
																    AbstractLogin<IdProviderCredentials, User>.LoginFinishedDelegate onFinish,
																	AbstractLogin<IdProviderCredentials, User>.LoginFailedDelegate onFail);
		/// <summary>
		/// Returns the provider's current player id and alias. It is called on the first check and
		/// again on each retry.
		/// </summary>
		protected abstract CredentialsVerification VerifyCredentials();
		protected abstract void SetTurboNetFriendManager(TurboNet instance, string friendsFile);
		/// <summary>
		/// Implementations must eventually call AuthenticationFinished; nothing else moves the flow
		/// forward.
		/// </summary>
		protected abstract void AuthenticateWithProvider();

		private const float RetrySeconds = 5f;
		
		private bool done = false;
		private bool retryLogin = false;
		private DateTime lastRetryTime;
		private Credentials credentials;
		private IdProviderLogin<Credentials> login = null;
		private string friendsFile;

		protected IdProviderAutoLogin() {}

		public void Login(User user, string friendsFile)
		{
			this.friendsFile = friendsFile;
			// Credentials of this provider type are taken from the user; the later playerId
			// comparison relies on them.
			this.credentials = user.GetCredentials<Credentials>();
			AuthenticateWithProvider();
		}

		/// <summary>
		/// If the provider reports the player is not signed in, TurboNet drops this credential type
		/// and the auto login ends.
		/// </summary>
		protected void AuthenticationFinished(bool loggedIn)
		{
			if (loggedIn) {
				VerifyCredentialsFinished(VerifyCredentials());
			} else {
				Debug.LogWarning("TurboNet user has " + autoLoginName + " credentials but the user is not logged in to " + autoLoginName);
				MonoSingleton<TurboNet>.instance.LogOut<Credentials>();
				done = true;
			}			
		}
		
		private void VerifyCredentialsFinished(CredentialsVerification verification)
		{
			// Kept in a local so that an exception below can clear it and send control into the
			// failure handling.
			bool success = verification.success;
			
			// Verify playerId
			string loginPlayerId = verification.playerId;
			string loginPlayerAlias = verification.playerAlias;
			if (success) {
				try {
					// A different provider player means another account is signed in on the
					// device, so the stored user is logged out rather than logged in.
					if (credentials.playerId != loginPlayerId) {
						Debug.LogWarning ("User changed login from " + autoLoginName + " playerId=" + credentials.playerId + " to playerId=" + loginPlayerId + " and will now be logged out.");
						MonoSingleton<TurboNet>.instance.LogOut<Credentials>();
						done = true;
						return;
					}
					
					// Keep FriendManager remembering the same set of friends
					SetTurboNetFriendManager(MonoSingleton<TurboNet>.instance, friendsFile);
					
					// Check if the player changed display name on the platform
					bool changedAlias = false;
					// A changed alias is only logged; the stored credentials are passed to the
					// login unchanged.
					if (credentials.alias != loginPlayerAlias) {
						Debug.Log("User changed " + autoLoginName + " alias from " + credentials.alias + " to " + loginPlayerAlias + ".");
						changedAlias = true;
					}

					if (changedAlias || true) {
						LoginOnTurboNet();
					} else {
						AutoLoginFinished();
					}
				} catch (Exception e) {
					Debug.LogWarning("Invalid " + autoLoginName + " response: " + e.ToString());
					success = false;
				}
			}
			
			// If we failed to login, determine what to do next
			if (!success) {
				// Retry schedules another verification and LoginAgain ends the auto login; other
				// actions leave the state unchanged.
				FailureAction failureAction = MonoSingleton<TurboNet>.instance.HandleFailure();
				switch (failureAction) {
				case FailureAction.Retry:
					ScheduleRetry();
					break;
				case FailureAction.LoginAgain:
					done = true;
					break;
				}
			}
		}
		
		private void LoginOnTurboNet()
		{
			// Constructing the login sends the request at once; the instance is kept so that Poll
			// can drive it until a callback clears it.
			login = CreateLogin(MonoSingleton<TurboNet>.instance.game, MonoSingleton<TurboNet>.instance.gameVersion, MonoSingleton<TurboNet>.instance.platform, credentials,
				delegate(User user)
				{
					TurboNet turboNet = MonoSingleton<TurboNet>.instance;
					login = null;
					
					// The server's userId must match the user TurboNet already holds. If none is
					// connected, previousUserId is null, which never equals a returned id, so the
					// user is logged out.
					string previousUserId = (turboNet.user == null) ? null : turboNet.user.userId;
					if (previousUserId != user.userId)
					{
						Debug.LogWarning("User changed login from userId=" + previousUserId + " to userId=" + user.userId + " and will now be logged out.");
						turboNet.LogOut<Credentials>();
						done = true;
					}
					else
					{
						turboNet.ConnectUser(user);
						AutoLoginFinished();
					}
				},
				delegate(ResponseStatus status, string errorMessage)
				{
					login = null;
					// A retryable failure schedules a new verification; any other failure ends the
					// auto login with a warning.
					FailureAction failureAction = MonoSingleton<TurboNet>.instance.HandleFailure();
					switch (failureAction)
					{
					case FailureAction.Retry:
						ScheduleRetry(errorMessage);
						break;
					default:
						Debug.LogWarning(autoLoginName + " auto login failed: " + errorMessage);
						done = true;
						break;
					}
				}
			);
		}
		
		private void AutoLoginFinished()
		{
			Debug.Log(autoLoginName + " auto login finished.");
			done = true;
		}

		private void ScheduleRetry(string message = "")
		{
			// A retry is scheduled only while TurboNet still counts this credential type as logged
			// in; otherwise no retry is set.
			if (MonoSingleton<TurboNet>.instance.IsLoggedIn<Credentials>()) {
				Debug.Log(autoLoginName + " auto login failed and will be retried in " + RetrySeconds + " seconds.\n" + message);
				retryLogin = true;
				lastRetryTime = DateTime.UtcNow;
			}
		}

		public bool IsDone()
		{
			return done;
		}

		public void Poll()
		{
			// A retry restarts at VerifyCredentials, not at provider authentication.
			if (retryLogin && !TimeUtil.IsUpToDate(System.DateTime.UtcNow, lastRetryTime, RetrySeconds)) {
				retryLogin = false;
				VerifyCredentialsFinished(VerifyCredentials());
			}
			
			if (login != null) {
				login.Poll();
			}
		}
	}
	
	/// <summary>
	/// Result that VerifyCredentials hands to the playerId and alias checks.
	/// </summary>
	public class CredentialsVerification
	{
		public bool success;
		public string playerId;
		public string playerAlias;

		public CredentialsVerification(bool success, string playerId, string playerAlias)
		{
			this.success = success;
			this.playerId = playerId;
			this.playerAlias = playerAlias;
		}
	}
}
