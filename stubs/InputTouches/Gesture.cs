// Stands in for the Input.Touches gesture library (Gesture's events, DragInfo, PinchInfo): events fire only when something calls the raisers.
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

	public static void DraggingStart(DragInfo info) { onDraggingStartE?.Invoke(info); }
	public static void Dragging(DragInfo info) { onDraggingE?.Invoke(info); }
	public static void DraggingEnd(DragInfo info) { onDraggingEndE?.Invoke(info); }
	public static void Pinch(PinchInfo info) { onPinchE?.Invoke(info); }
	public static void TouchDown(Vector2 pos) { onTouchDownE?.Invoke(pos); }
	public static void Touch(Vector2 pos) { onTouchE?.Invoke(pos); }
	public static void TouchUp(Vector2 pos) { onTouchUpE?.Invoke(pos); }
}
