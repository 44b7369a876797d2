// Stand-in for NGUI's UIRoot, UIAnchor and UIStretch: they keep their settings; nothing is laid out, as nothing is drawn.
namespace NGUI
{
	using UnityEngine;

	public class UIRoot : MonoBehaviour
	{
		public int manualHeight = 720;
	}

	public class UIAnchor : MonoBehaviour
	{
		public enum Side { BottomLeft, BottomRight, Center }

		public Camera uiCamera;
		public Side side = Side.Center;
	}

	public class UIStretch : MonoBehaviour
	{
		public Vector2 initialSize = new Vector2(1f, 1f);
	}
}
