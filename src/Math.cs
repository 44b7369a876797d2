/*
 * Pure helpers for 2D rotation, smoothstep easing and symmetric spacing, with angles in radians.
 */
using UnityEngine;
using System;

public static class Math {
	public static Quaternion ToRotation(this Vector2 direction) {
		float r = Mathf.Atan2(direction.y,direction.x);
		// Rotation by angle r about z, built from half-angle terms; direction (0,1) gives 90
		// degrees.
		var q = new Quaternion(0,0,Mathf.Sin(r/2),Mathf.Cos(r/2));
		return q;
	}

	public static Vector2 Rotate(Vector2 v, float angle)
	{
		float c = Mathf.Cos(angle);
		float s = Mathf.Sin(angle);
		return new Vector2(c * v.x - s * v.y, s * v.x + c * v.y);
	}

	public static float Smoothstep(float t)
	{
		return t * t * (3f - 2f * t);
	}

	/// <summary>
	/// Rises from 0 to 1 over the first half, then falls back to 0 at t = 1.
	/// </summary>
	public static float SmoothInOut(float t)
	{
		if (t < 0.5f)
		{
			t *= 2f;
			return t * t * (3f - 2f * t);
		}
		else
		{
			t = (2f * (1f - t));
			return t * t * (3f - 2f * t);
		}
	}

	// Places objects symmetrically around center
	public static float CenteredList(int index, int count, float spacing)
	{
		return spacing * ((float)index - ((float)count - 1f) * 0.5f );
	}

}
