/*
 * Wraps a Java Window; if getCurrentFocus yields null, the Object base constructor throws.
 */
namespace Android
{
	public class Window : Object
	{
		public Window(UnityEngine.AndroidJavaObject raw)
			:base(raw)
		{

		}

		public View currentFocus
		{
			get
			{
				return new View(raw.Call<UnityEngine.AndroidJavaObject>("getCurrentFocus"));
			}
		}
	}
}
