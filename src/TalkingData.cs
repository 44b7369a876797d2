/*
 * Static facade passing each analytics call straight to TalkingDataAndroid, keeping callers free
 * of the Android bridge details. LogEvent and logEvent do the same thing.
 */
using UnityEngine;

public static class TalkingData
{
	public static void LogEvent(string eventName)
	{
		TalkingDataAndroid.LogEvent(eventName);
	}

	public static void Init()
	{
		TalkingDataAndroid.Init();
	}

	public static void Pause()
	{
		TalkingDataAndroid.Pause();
	}

	public static void Resume()
	{
		TalkingDataAndroid.Resume();
	}

	public static void Quit()
	{
		TalkingDataAndroid.Quit();
	}

	public static void Destroy()
	{
		TalkingDataAndroid.Destroy();
	}

	public static void logEvent(string eventName)
	{
		TalkingDataAndroid.LogEvent(eventName);
	}
}
