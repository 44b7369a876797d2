/*
 * Bridges to a Java analytics interface class through Unity's Android JNI helpers. Init looks up
 * the current activity via UnityPlayer and loads the interface class. Pause, Resume, Quit and
 * LogEvent then call the static Java methods of the same name, passing the activity first.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TalkingDataAndroid
{
	private static AndroidJavaClass _flurryAgent;

	private static AndroidJavaObject _plugin;

	public static AndroidJavaClass unityPlayer;

	public static AndroidJavaObject curActivity;

	public static AndroidJavaClass androidInterface;

	static TalkingDataAndroid()
	{
	}

	public static string getAndroidId()
	{
		return "1122222222211";
	}

	/// <summary>
	/// Must run before the other calls; until it does, androidInterface and curActivity are null
	/// and those calls throw.
	/// </summary>
	public static void Init()
	{
		UnityEngine.Debug.Log(" __________________________ Init");
		TalkingDataAndroid.unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		// currentActivity is the static field on Unity's player class that holds the running
		// Activity.
		TalkingDataAndroid.curActivity = TalkingDataAndroid.unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		TalkingDataAndroid.androidInterface = new AndroidJavaClass("org.renbemex.MainActivity.AndroidInterface");
		TalkingDataAndroid.androidInterface.CallStatic("Init", new object[]
		{
			TalkingDataAndroid.curActivity
		});
	}

	public static void Pause()
	{
		UnityEngine.Debug.Log(" __________________________ TalkingDataAndroid.cs Pause");
		TalkingDataAndroid.androidInterface.CallStatic("Pause", new object[]
		{
			TalkingDataAndroid.curActivity
		});
	}

	public static void Resume()
	{
		UnityEngine.Debug.Log(" __________________________ TalkingDataAndroid.cs Resume");
		TalkingDataAndroid.androidInterface.CallStatic("Resume", new object[]
		{
			TalkingDataAndroid.curActivity
		});
	}

	public static void Quit()
	{
		UnityEngine.Debug.Log(" __________________________ TalkingDataAndroid.cs Quit");
		TalkingDataAndroid.androidInterface.CallStatic("Quit", new object[]
		{
			TalkingDataAndroid.curActivity
		});
	}

	/// <summary>
	/// Only logs; it makes no call into Java.
	/// </summary>
	public static void Destroy()
	{
		UnityEngine.Debug.Log(" __________________________ TalkingDataAndroid.cs Destroy");
	}

	public static void onStartSession(string apiKey, bool initializeAds, bool enableTestAdsAndLogging)
	{
	}

	public static void onEndSession()
	{
	}

	public static void LogEvent(string eventName)
	{
		UnityEngine.Debug.Log(" __________________________ TalkingDataAndroid.cs logEvent");
		// The event name follows the activity as the second argument.
		TalkingDataAndroid.androidInterface.CallStatic("LogEvent", new object[]
		{
			TalkingDataAndroid.curActivity,
			eventName
		});
	}

	public static void logEvent(string eventName, bool isTimed)
	{
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters)
	{
		TalkingDataAndroid.logEvent(eventName, parameters, false);
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		// Returns at once when not running on Android.
		if (Application.platform != RuntimePlatform.Android)
		{
			return;
		}
	}
}
