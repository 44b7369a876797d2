// Stand-in for NGUI's UIProgressBar: holds its value (0 to 1) and alpha; nothing is drawn.
namespace NGUI
{
	using UnityEngine;

	public class UIProgressBar : MonoBehaviour
	{
		[SerializeField] float mValue = 1f;
		[SerializeField] float mAlpha = 1f;

		public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
		public float alpha { get { return mAlpha; } set { mAlpha = value; } }
	}
}
