/*
 * Logs in on the TurboNet server with identity-provider credentials. The constructor copies
 * playerId and alias into the request parameters and sends them straight away to the servlet path
 * the caller gives, so creating the object starts the login. The inherited requestHandler passes
 * the response to HandleTNResponse. A successful response must contain userId, password and name;
 * these build a User that carries the credentials, which is passed to onFinish. Missing fields, or
 * a failed request, go to onFail with a status and a message.
 */
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// Represents an identity provider login.
	/// </summary>
	public class IdProviderLogin<Credentials> :  AbstractLogin<IdProviderCredentials, User> where Credentials : IdProviderCredentials
	{
		public string providerName { get; private set; }
		/// <summary>
		/// Request body, holding the "playerId" and "name" keys.
		/// </summary>
		protected readonly IDictionary<string, object> parameters = new Dictionary<string, object>();

		public IdProviderLogin(string loginServlet, string game, string gameVersion, string platform, Credentials credentials,
												LoginFinishedDelegate onFinish, LoginFailedDelegate onFail)
			: base(game, gameVersion, platform, credentials, onFinish, onFail)
		{
			providerName = credentials.providerName;
			parameters["playerId"] = credentials.playerId;
			parameters["name"] = credentials.alias;
			this.requestHandler.SendRequest(loginServlet, parameters, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status) {
					HandleTNResponse(responseData, success, status, credentials, onFinish, onFail);
			}, null, null);
		}

		private void HandleTNResponse(IDictionary<string, object> responseData, bool success, ResponseStatus status,
										Credentials credentials, LoginFinishedDelegate onFinish, LoginFailedDelegate onFail)
		{
			if (success) {
				User user;
				
				// GetRequiredValue fails on a missing field, which is reported as
				// INVALID_RESPONSE.
				try {
					string userId = responseData.GetRequiredValue<string>("userId");
					string password = responseData.GetRequiredValue<string>("password");
					string name = responseData.GetRequiredValue<string>("name");
					string username = responseData.GetValue<string>("username");

					UnityEngine.Debug.Log("Logged in " + username + " with " + providerName + " PlayerId = " + credentials.playerId);
					user = new User(userId, password, username, name, credentials);
				} catch (System.Exception e) {
					UnityEngine.Debug.LogException(e);
					onFail(ResponseStatus.INVALID_RESPONSE, e.Message);
					return;
				}
				
				// Called outside the try, so an exception thrown inside onFinish is not reported
				// as an invalid response.
				onFinish(user);
			} else {
				// Get error message from responseData
				string errorMessage = responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!");
				UnityEngine.Debug.LogWarning("Could not log in with " + providerName + " PlayerId = " + credentials.playerId + "\ndue to: " + status.ToString() + " " + errorMessage);
				onFail(status, errorMessage);
			}
		}
	}
}
