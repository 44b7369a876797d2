/*
 * Wraps android.net.Uri. The string and System.Uri constructors go through Uri.parse on the class
 * handle, which the static constructor sets before any constructor runs.
 */
using System;
using UnityEngine;

namespace Android
{
	public class Uri : Object
	{
		private static AndroidJavaClass rawClass;

		public Uri()
			:base(new AndroidJavaObject("android.net.Uri"))
		{

		}

		public Uri(string str)
			:base(rawClass.CallStatic<AndroidJavaObject>("parse", str))
		{
			
		}

		public Uri(System.Uri u)
			:this(u.OriginalString)
		{

		}

		static Uri() {
			rawClass = new AndroidJavaClass("android.net.Uri");
		}
	}
}
