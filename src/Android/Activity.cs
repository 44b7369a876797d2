/*
 * Wraps a Java Activity. Each property or call asks Java for a fresh object and wraps it, and
 * every wrapper registers its handle with the current DisposePool, so these members need an active
 * pool.
 */
using System;
using UnityEngine;

namespace Android
{
	public class Activity : Object
	{
		public Activity(AndroidJavaObject raw)
			:base(raw)
		{

		}

		public PackageManager packageManager
		{
			get
			{
				return new PackageManager(raw.Call<AndroidJavaObject>("getPackageManager"));
			}
		}

		public Window window
		{
			get
			{
				return new Window(raw.Call<AndroidJavaObject>("getWindow"));
			}
		}

		public SharedPreferences GetSharedPreferences(string name, int mode)
		{
			return new SharedPreferences(raw.Call<AndroidJavaObject>("getSharedPreferences", name, mode));
		}

		public void StartActivity(Intent intent) {
			raw.Call("startActivity", intent.raw);
		}
	}
}
