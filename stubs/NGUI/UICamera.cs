// Stand-in for NGUI's UICamera: nothing is rendered or hovered; taps reach objects through the host's click, and a press holds a touch on the object until its release.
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

		/// <summary>The objects the host holds pressed, by the screen position of their touch.</summary>
		internal static readonly System.Collections.Generic.Dictionary<Vector2, Collider> held = new System.Collections.Generic.Dictionary<Vector2, Collider>();

		/// <summary>Nothing is drawn: a touch hits the object the host pressed there, while its collider takes taps.</summary>
		public static bool Raycast(Vector3 inPos, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			Collider collider;
			if (!held.TryGetValue(inPos, out collider) || !collider || !collider.enabled || !collider.gameObject.activeInHierarchy) return false;
			hit.collider = collider;
			return true;
		}
	}
}
