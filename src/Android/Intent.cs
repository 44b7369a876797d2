/*
 * Builds an android.content.Intent and sets its action, data and package through JNI calls. The
 * Java object each setter returns is discarded.
 */
using UnityEngine;

namespace Android
{
	public class Intent : Object
	{
		public Intent()
			:base(new AndroidJavaObject("android.content.Intent"))
		{

		}

		/// <summary>
		/// Chains to the parameterless constructor so the Java Intent exists before the setters run
		/// on it.
		/// </summary>
		public Intent(string action, Uri data) 
			:this()
		{
			SetAction(action);
			SetData(data);
		}

		public void SetAction(string action) {
			raw.Call<AndroidJavaObject>("setAction", action);
		}

		public void SetData(Uri data) {
			raw.Call<AndroidJavaObject>("setData", data.raw);
		}

		public void SetPackage(string package) {
			raw.Call<AndroidJavaObject>("setPackage", package);
		}
	}
}
