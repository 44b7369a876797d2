/*
 * Builds and posts a bug report to the server. Two overloads fold a stack trace or an exception
 * into the message text and forward it to the three-argument SendReport. That method drops the
 * report according to a per-id random sample. Otherwise it fills a dictionary with the message,
 * account fields and device and graphics details, and sends it as a "sendbugreport" request on a
 * newly created network client. ShowDefaultAlert is separate: it shows a generic error dialog
 * whose wording depends on login state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;
using Drasania.Net;

public static class BugReportUtil
{
	public static void SendReport (string id, string message, StackTrace trace, string returnEmail = null)
	{
		// Turns literal two-character escape sequences, such as a backslash followed by n, back
		// into the control characters they name. The exception overload does no such unescaping.
		message = message.Replace("\\n", "\n");
		message = message.Replace("\\r", "\r");
		message = message.Replace("\\t", "\t");
		message = message.Replace("\\\"", "\"");

		// The trace text follows the message after a single newline.
		string _message = message + "\n" + trace.ToString();

		SendReport(id, _message, returnEmail);
	}
	
	
	public static void SendReport (string id, string message, System.Exception exception, string returnEmail = null)
	{
		string _message = message + "\n" + exception.ToString();
		
		SendReport(id, _message, returnEmail);
	}
	
	
	public static void SendReport (string id, string message, string returnEmail = null)
	{
		// Sampling sends the report only when the id's chance is at least a random value in [0,
		// 1]. A chance of 0.25 sends about one report in four. Random.Range with floats never
		// returns more than 1, so a chance of 1 or more always sends.
		if (GameABTests.GetSendBugReportChance(id) < Random.Range(0f, 1f))
		{
			return;
		}
		
		var data = new Dictionary<string, object>();
		data["id"] = id;
		data["message"] = message;
		data["returnEmail"] = returnEmail;

		string config = "release";
		data["config"] = config;
		
		// Account fields are added only for an authenticated user; otherwise the report carries no
		// userId, username or name.
		if (TurboNet.instance.IsAuthenticated())
		{
			data["userId"] = TurboNet.instance.user.userId;
			data["username"] = TurboNet.instance.user.username;
			data["name"] = TurboNet.instance.user.name;
		}

		data["version"] = Game.version;
		data["androidVersionCode"] = Game.androidVersionCode;

		data["deviceModel"] = SystemInfo.deviceModel;
		data["operatingSystem"] = SystemInfo.operatingSystem;
		// Produces a value like "1080x1920 (420 dpi)".
		data["screen"] = Screen.width + "x" + Screen.height + " (" + Platform.dpi + " dpi)";
     
              // The current quality level index picks the matching entry from the quality names;
              // most device values below are stored as strings through ToString.
              data["qualityLevel"] = QualitySettings.names[QualitySettings.GetQualityLevel()];
	      data["graphicsShaderLevel"] = SystemInfo.graphicsShaderLevel.ToString();
              data["graphicsDeviceName"] = SystemInfo.graphicsDeviceName;
              data["graphicsDeviceID"] = SystemInfo.graphicsDeviceID.ToString();
	      data["graphicsDeviceVendor"] = SystemInfo.graphicsDeviceVendor;
              data["graphicsDeviceVendorID"] = SystemInfo.graphicsDeviceVendorID.ToString();
              data["graphicsDeviceVersion"] = SystemInfo.graphicsDeviceVersion;
              data["graphicsMemorySize"] = SystemInfo.graphicsMemorySize.ToString();
              data["graphicsPixelFillrate"] = SystemInfo.graphicsPixelFillrate.ToString();
              data["maxTextureSize"] = SystemInfo.maxTextureSize.ToString();
              data["npotSupport"] = SystemInfo.npotSupport.ToString();
              data["processorCount"] = SystemInfo.processorCount.ToString();
              data["processorType"] = SystemInfo.processorType;
              data["supportedRenderTargetCount"] = SystemInfo.supportedRenderTargetCount.ToString();
              data["supportsAccelerometer"] = SystemInfo.supportsAccelerometer.ToString();
              data["supportsComputeShaders"] = SystemInfo.supportsComputeShaders.ToString();
              data["supportsGyroscope"] = SystemInfo.supportsGyroscope.ToString();
              data["supportsImageEffects"] = SystemInfo.supportsImageEffects.ToString();
              data["supportsInstancing"] = SystemInfo.supportsInstancing.ToString();
              data["supportsLocationService"] = SystemInfo.supportsLocationService.ToString();
              data["supportsRenderTextures"] = SystemInfo.supportsRenderTextures.ToString();
              data["supportsRenderToCubemap"] = SystemInfo.supportsRenderToCubemap.ToString();
              data["supportsShadows"] = SystemInfo.supportsShadows.ToString();
              data["supportsSparseTextures"] = SystemInfo.supportsSparseTextures.ToString();
              data["supportsStencil"] = SystemInfo.supportsStencil.ToString();
              data["supportsVertexPrograms"] = SystemInfo.supportsVertexPrograms.ToString();
              data["supportsVibration"] = SystemInfo.supportsVibration.ToString();
              data["systemMemorySize"] = SystemInfo.systemMemorySize.ToString();
		
		Client client = TurboNet.instance.InstantiateClient();
		// The response data is ignored. The callback only stops polling this client, whether or
		// not the request succeeded.
		client.SendRequest("sendbugreport", data, (responseData, success, status) => {
			TurboNet.instance.StopPollingClient(client);
		});
		// Polling starts after the request is queued and is ended by the callback above.
		TurboNet.instance.PollClient(client);
	}
	
	
	
	
	public static void ShowDefaultAlert ()
	{
		string content = string.Empty;
		content += "Please close and restart the game. If the problem persists we recommend that you reinstall the game.\n\n";
		// hasInstance is checked before instance is read, so the login test is skipped when no
		// network instance exists.
		if (TurboNet.hasInstance && TurboNet.instance.IsAuthenticated())
		{
			content += "All your progress is saved online and will be restored when logging in to the same account again.\n";
		}
		else
		{
			content += "All your progress will be saved online if you log in to our Multiplayer section. Please log in before reinstalling the game if you don't want to lose your progress.";
		}
		Alert.Show("Oops! Something went wrong.", content, Alert.Type.Ok);
	}
}
