// Stands in for the Input.Touches gesture library (Gesture's events, DragInfo, PinchInfo): the host's
// drag, pinch and tap commands hand it a finger's moves, and it raises its events as the library would.
using System;
using UnityEngine;

public class DragInfo
{
	public Vector2 pos;
	public Vector2 delta;
	public bool isFlick;
}

public class PinchInfo
{
	public float magnitude;
}

public static class Gesture
{
	public static event Action<DragInfo> onDraggingStartE;
	public static event Action<DragInfo> onDraggingE;
	public static event Action<DragInfo> onDraggingEndE;
	public static event Action<PinchInfo> onPinchE;
	public static event Action<Vector2> onTouchDownE;
	public static event Action<Vector2> onTouchE;
	public static event Action<Vector2> onTouchUpE;

	/// <summary>A finger down (or held) at POS: the touch events of that frame.</summary>
	internal static void Touch(Vector2 pos, bool down)
	{
		if (down && onTouchDownE != null) onTouchDownE(pos);
		if (onTouchE != null) onTouchE(pos);
	}

	internal static void TouchUp(Vector2 pos) { if (onTouchUpE != null) onTouchUpE(pos); }

	/// <summary>The finger held at FROM moved to TO: a drag starts and moves.</summary>
	internal static void Drag(Vector2 from, Vector2 to)
	{
		if (onDraggingStartE != null) onDraggingStartE(new DragInfo { pos = from });
		if (onDraggingE != null) onDraggingE(new DragInfo { pos = to, delta = to - from });
	}

	internal static void DragEnd(Vector2 pos) { if (onDraggingEndE != null) onDraggingEndE(new DragInfo { pos = pos }); }

	internal static void Pinch(float magnitude) { if (onPinchE != null) onPinchE(new PinchInfo { magnitude = magnitude }); }
}
