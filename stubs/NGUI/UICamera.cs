// Stand-in for NGUI's UICamera: nothing is rendered, so nothing is hit or hovered; taps reach objects through the host's click and press.
namespace NGUI
{
	using UnityEngine;

	[RequireComponent(typeof(Camera))]
	public class UICamera : MonoBehaviour
	{
		public bool useMouse = true;
		public bool useTouch = true;

		/// <summary>Touch screens have no hover, so nothing is highlighted, as NGUI answers on Android.</summary>
		public static bool IsHighlighted(GameObject go) { return false; }

		/// <summary>No widget is on screen, so a screen position hits nothing.</summary>
		public static bool Raycast(Vector3 inPos, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			return false;
		}
	}
}
