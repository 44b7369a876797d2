/*
 * A 2D line stored as a normal and offset, where Distance gives the signed distance of a point.
 */
using System;
using UnityEngine;

public struct Plane2 {
	public Vector2 normal;
	public float d;

	public void FromPoints(Vector2 left, Vector2 right) {
		Vector2 diff = right - left;
		// Rotates the direction 90° counterclockwise, so (0,0)→(1,0) gives normal (0,1) and points
		// above count positive.
		this.normal.Set(-diff.y, diff.x);
		this.normal.Normalize();
		this.d = -Vector2.Dot(this.normal, left);
	}

	public void FromPointNormal(Vector2 point, Vector2 normal) {
		this.normal = normal;
		this.d = -Vector2.Dot(normal, point);
	}

	public float Distance(Vector2 point) {
		return Vector2.Dot(this.normal, point) + this.d;
	}
}
