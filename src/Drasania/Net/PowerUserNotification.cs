/*
 * Sends a one-time "poweruserconnected" request for a Twitter account and records success in a
 * per-account JSON file under the documents path, so later instances for the same id skip the
 * request. The constructor sends at once unless that file says the request was already sent. Poll
 * must then be called repeatedly to drive the client and to resend 20 real-time seconds after a
 * failure.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net
{
	public class PowerUserNotification : Pollable
	{
		private const float RetrySeconds = 20;

		private string twitterId;
		private string twitterHandle;
		private int numFollowers;

		private string filepath;
		private Client client;

		private bool requestFailed;
		private float requestFailedTime;

		public PowerUserNotification(string twitterId, string twitterHandle, int numFollowers)
		{
			this.twitterId = twitterId;
			this.twitterHandle = twitterHandle;
			this.numFollowers = numFollowers;

			filepath = Paths.Combine (new string[] { Paths.DocumentsPath, "twitter_power_user_" + Paths.RemoveInvalidCharacters(twitterId) + ".json"});
			didSendEmail = false;
			if (File.Exists (filepath))
			{
				try
				{
					var dict = JSON.LoadFromFile (filepath);
					// If the file is unreadable or lacks the key, the exception is logged,
					// didSendEmail stays false and the request is sent again.
					didSendEmail = dict.GetRequiredValue<bool> ("did_send_email");
				}
				catch (System.Exception e)
				{
					Debug.LogException (e); // Shouldn't come here though
				}
			}
			if (!didSendEmail)
			{
				SendEmail ();
			}
		}

		public bool didSendEmail { get; private set; }

		public static bool IsPowerUser(int numFollowers)
		{
			// The bound is inclusive: 2500 followers qualifies, 2499 does not.
			return numFollowers >= 2500;
		}

		private void SendEmail()
		{
			// Cleared before sending so Poll does not resend while this request is pending; the
			// same client is reused across retries until a success clears it.
			requestFailed = false;

			var dict = new Dictionary<string, object> ();
			dict["twitterId"    ] = twitterId;
			dict["twitterHandle"] = twitterHandle;
			dict["numFollowers" ] = numFollowers;

			client = client ?? TurboNet.instance.InstantiateClient();
			client.SendRequest("poweruserconnected", dict, (responseData, success, status) => {
				if (success)
				{
					this.client = null;
					this.SendEmailSuccess();
				}
				else
				{
					this.requestFailed = true;
					this.requestFailedTime = Time.realtimeSinceStartup;	
				}
			});
		}

		private void SendEmailSuccess()
		{
			didSendEmail = true;
			try
			{
				var data = new Dictionary<string, object>();
				data["did_send_email"] = true;
				JSON.SaveToFile (filepath, data);
			}
			catch (System.Exception e)
			{
				Debug.LogException (e);
			}
		}

		public void Poll()
		{
			if (this.client != null)
			{
				this.client.Poll ();
			}
			// If it failed, we retry it, after 20 seconds.
			if (requestFailed && Time.realtimeSinceStartup > requestFailedTime + RetrySeconds)
			{
				SendEmail ();
			}
		}
	}
}
