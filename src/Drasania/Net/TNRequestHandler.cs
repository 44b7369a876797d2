/*
 * Sends requests to the game server by wrapping caller parameters in one shared envelope. The
 * envelope carries the protocol version, game, game version, platform and optional credentials,
 * and each send puts the caller's parameters under "data". Relative servlet paths are resolved
 * against turbonetUrl. SendRequest posts through the JSON handler, optionally with one file blob,
 * and sends every reply through JSONResponseHandler. That handler syncs server time, turns
 * "result" into a ResponseStatus, logs failures and calls back. SendJSONWWWRequest serializes the
 * envelope itself and hands back the raw HTTP response, and Poll must run regularly to drive both
 * underlying handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using UnityEngine;
using Drasania.Net;

namespace Drasania.Net
{
	public class TNRequestHandler : Pollable
	{
		public delegate void TNResponseDelegate(IDictionary<string, object> responseData, bool success, ResponseStatus status);
		public delegate void TNResponseHTTPDelegate(IWWW www, bool success);
		
		/// <summary>
		/// Form field that carries the JSON-encoded envelope, for both the JSON handler and
		/// SendJSONWWWRequest.
		/// </summary>
		private static readonly string jsonFieldName = "json";
		/// <summary>
		/// Static prefix for relative servlet paths, so a change applies to every instance;
		/// TurboNet.Init replaces it when debug settings give a non-empty URL.
		/// </summary>
		public static string turbonetUrl = "<INSET RELEASE URL HERE>";
		
		private readonly JSONRequestHandler jsonRequestHandler;
		private readonly HTTPRequestHandler httpRequestHandler;
		/// <summary>
		/// One envelope is reused for every request, and each send overwrites its "data" entry
		/// before posting.
		/// </summary>
		private readonly IDictionary<string, object> turbonetInput;
		
		/// <summary>
		/// "userId" and "password" are added only when non-null, so anonymous handlers send neither
		/// key; "data" starts as an empty string until the first send.
		/// </summary>
		public TNRequestHandler (string game, string gameVersion, string platform, string protocolVersion,
			string userId=null, string password=null)
		{
			jsonRequestHandler = new JSONRequestHandler(jsonFieldName);
			httpRequestHandler = new HTTPRequestHandler();
			turbonetInput = new Dictionary<string, object>();
			turbonetInput["version"] = protocolVersion;
			turbonetInput["game"] = game;
			turbonetInput["gameVersion"] = gameVersion;
			turbonetInput["platform"] = platform;
			if (userId != null) { turbonetInput["userId"] = userId; }
			if (password != null) { turbonetInput["password"] = password; }
			turbonetInput["data"] = string.Empty;
		}
		
		public void SendRequest(string servletPath, IDictionary<string, object> parameters, TNResponseDelegate onFinish, string blobName=null, byte[] blobData=null)
		{
			string url;

			// Any path containing a scheme anywhere is used unchanged; otherwise "isconnected"
			// becomes turbonetUrl + "/isconnected".
			if (servletPath.Contains("http://") || servletPath.Contains("https://"))
			{
				url = servletPath;
			}
			else
			{
				if (!servletPath.StartsWith("/"))
				{
					servletPath = "/"+servletPath;
				}
				
				url = turbonetUrl+servletPath;
			}
			
			// A blob is attached only when both name and bytes are given; if either is null the
			// request goes out without a file.
			if (blobName != null && blobData != null)
			{
				var blob = new KeyValuePair<string, byte[]>(blobName, blobData);
				turbonetInput["data"] = parameters;
				
				jsonRequestHandler.SendRequestWithFiles(
					HTTPRequestHandler.Method.POST,
					url,
					turbonetInput,
					(responseData, success) => {
						JSONResponseHandler(onFinish, responseData, success, url);
					},
					blob
				);
			}
			else 
			{
				turbonetInput["data"] = parameters;
				jsonRequestHandler.SendRequest(
					HTTPRequestHandler.Method.POST,
					url,
					turbonetInput,
					(responseData, success) => {
						JSONResponseHandler(onFinish, responseData, success, url);
					}
				);
			}
		}

		/// <summary>
		/// Response status is not parsed and server time is not synced here; the caller gets the
		/// raw IWWW and the transport success flag.
		/// </summary>
		public void SendJSONWWWRequest(string servletPath, IDictionary<string, object> parameters, TNResponseHTTPDelegate onFinish)
		{
			string url;
			
			if (servletPath.Contains("http://") || servletPath.Contains("https://"))
			{
				url = servletPath;
			}
			else
			{
				if (!servletPath.StartsWith("/"))
				{
					servletPath = "/"+servletPath;
				}
				
				url = turbonetUrl+servletPath;
			}

			turbonetInput["data"] = parameters;

			IDictionary<string, object> fields = new Dictionary<string, object>();
			fields[jsonFieldName] = MiniJSON.Json.Serialize(turbonetInput);

			httpRequestHandler.SendRequest(
				HTTPRequestHandler.Method.POST,
				url,
				fields,
				(www, success) => {
					onFinish(www, success);
				},
				false
			);
		}
		
		public void Poll()
		{
			// Both handlers are polled because SendRequest uses the JSON one and
			// SendJSONWWWRequest uses the HTTP one.
			httpRequestHandler.Poll();
			jsonRequestHandler.Poll();
		}

		static void JSONResponseHandler(TNResponseDelegate turbonetHandler, IDictionary<string, object> responseData, bool success, string url)
		{
			// Server time is synced before the status is checked, so even a failed reply that
			// carries "serverTime" updates the clock.
			if (responseData.ContainsKey("serverTime"))
				TimeUtil.SyncServerTime(responseData.GetRequiredValue<long>("serverTime"));

			ResponseStatus status;
			if (!success)
			{
				// On transport failure, "errorMessage" is filled from "error" or a default text,
				// so callbacks can always read "errorMessage".
				status = ResponseStatus.WWW_ERROR;
				responseData["errorMessage"] = responseData.GetValue("error", "MISSING ERROR MESSAGE!");
			}
			else
			{
				try 
				{
					// Parsing ignores case. A missing "result" or a non-string one becomes null
					// through the cast, Enum.Parse throws, and the catch decides between
					// INVALID_RESPONSE and FAILED.
					status = (ResponseStatus)Enum.Parse(typeof(ResponseStatus), responseData["result"] as string, true);
				}
				catch(Exception)
				{
					if (!responseData.ContainsKey("result"))
					{
						Debug.LogError("Missing TurboNet response status");
						status = ResponseStatus.INVALID_RESPONSE;
					}
					else
					{
						Debug.LogWarning("Unkown TurboNet status received: " + responseData["result"]);
						status = ResponseStatus.FAILED;
					}
				}
			}

			// Transport errors are not logged here; only server-reported non-success statuses are.
			if (status != ResponseStatus.SUCCESS && status != ResponseStatus.WWW_ERROR)
			{
				Debug.LogWarning(
					url+": "+status
					+ "\nError message: "+responseData.GetValue("errorMessage", responseData.GetValue("error", "MISSING ERROR MESSAGE!"))
					+"\nResponse Data: "+MiniJSON.Json.Serialize(responseData)
				);
			}

			// The success flag passed on is true only when both the transport worked and the
			// status parsed to SUCCESS.
			turbonetHandler(responseData, success && status == ResponseStatus.SUCCESS, status);
		}
	}
}
