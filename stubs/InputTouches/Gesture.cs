// Stands in for the Input.Touches gesture library (Gesture's events, DragInfo, PinchInfo): the host does not gesture, so the events never fire.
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
}
