/*
 * Links an external identity provider account to an existing user with one server request. The
 * constructor builds a TNRequestHandler from the user's id and password. It sends the provider's
 * playerId and alias to the servlet path that the subclass supplies, and routes the reply to
 * HandleTNResponse. On success that method logs and calls onFinish; on failure it logs and calls
 * onFail with the status and the server's error message. Poll only forwards to the request
 * handler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net
{
	public abstract class AttachIdProvider<Credentials> : Pollable where Credentials : IdProviderCredentials
	{
		public delegate void FailedDelegate(Credentials credentials, ResponseStatus status, string errorMessage);
		public delegate void FinishedDelegate(Credentials credentials);
		
		public TNRequestHandler requestHandler;
		
		protected AttachIdProvider(string game, string gameVersion, string platform, string attachServlet, 
		                           User user, Credentials credentials, FinishedDelegate onFinish, FailedDelegate onFail)
		{
			// The request is sent from the constructor itself, so creating an instance is what
			// starts the attach; the class has no separate start method.
			requestHandler = new TNRequestHandler(game, gameVersion, platform, "0.6", user.userId, user.password);
			var requestData = new Dictionary<string, object>();
			requestData["playerId"] = credentials.playerId;
			requestData["name"] = credentials.alias;
			
			requestHandler.SendRequest(attachServlet, requestData, (responseData, success, status) => 
			{ 
				HandleTNResponse(responseData, success, status, credentials, onFinish, onFail);
			});
		}
		
		
		static void HandleTNResponse(IDictionary<string, object> responseData, bool success, ResponseStatus status, Credentials credentials, FinishedDelegate onFinish, FailedDelegate onFail)
		{
			if (success)
			{
				Debug.Log("Attached " + credentials.providerName + " playerId = " + credentials.playerId);
				onFinish(credentials);				
			}
			else
			{
				string errorMessage = responseData.GetValue("errorMessage", "MISSING ERROR MESSAGE!");
				Debug.LogWarning("Couldn't attach " + credentials.providerName + " user playerId = " + credentials.playerId + "\ndue to: " + status + " " + errorMessage);
				onFail(credentials, status, errorMessage);
			}
		}
		
		public void Poll()
		{
			requestHandler.Poll();
		}
	}
}
