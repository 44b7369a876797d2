/*
 * Wraps the Java PackageManager. QueryIntentActivities copies the returned Java list into a List,
 * which registers the list and its elements for disposal.
 */
namespace Android
{
	public class PackageManager : Object
	{
		public PackageManager(UnityEngine.AndroidJavaObject raw)
			:base(raw)
		{

		}

		public List<UnityEngine.AndroidJavaObject> QueryIntentActivities(Intent intent, int flags)
		{
			return new List<UnityEngine.AndroidJavaObject>(raw.Call<UnityEngine.AndroidJavaObject>("queryIntentActivities", intent.raw, flags));
		}
	}
}
