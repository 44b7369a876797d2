using UnityEngine;

/// <summary>
/// Easing curves over t from 0 to 1, each giving 0 at 0 and 1 at 1.
/// </summary>
public static class Easing
{
	/// <summary>
	/// Slow start and slow end: t*t*(3-2t). t is clamped to 0..1, so a time past the end stays at
	/// 1, e.g. 0.25 gives 0.15625 and 1.5 gives 1.
	/// </summary>
	public static float SmoothStep(float t)
	{
		t = Mathf.Clamp01(t);
		return t * t * (3f - 2f * t);
	}

	/// <summary>
	/// Fast start, slowing to the end: 1-(1-t)^2, i.e. t*(2-t). 0.5 gives 0.75.
	/// </summary>
	public static float QuadOut(float t)
	{
		return t * (2f - t);
	}
}
