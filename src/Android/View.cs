/*
 * Wraps a Java View; PlaySoundEffect forwards an Android sound constant.
 */
namespace Android
{
	public class View : Object
	{
		public View(UnityEngine.AndroidJavaObject raw)
			:base(raw)
		{

		}

		public void PlaySoundEffect(int soundConstant) {
			raw.Call("playSoundEffect", soundConstant);
		}
	}
}
