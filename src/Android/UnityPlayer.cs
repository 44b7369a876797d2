/*
 * Holds the Java UnityPlayer class, created once in the static constructor. currentActivity reads
 * the static field on each access and wraps it in a new Activity, which needs an active
 * DisposePool.
 */
using UnityEngine;

namespace Android
{
	public static class UnityPlayer
	{
		private static AndroidJavaClass unityPlayer;
		
		static UnityPlayer()
		{
			unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		}

		public static AndroidJavaClass raw
		{
			get
			{
				return unityPlayer;
			}
		}

		public static Activity currentActivity
		{
			get
			{
				return new Activity(unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"));
			}
		}
	}
}
