/*
 * Extension methods that build WaitForAnimation waits on a GameObject, one by playback time, one
 * by blend weight.
 */
using UnityEngine;

public static class TaskHelpers {
	public static WaitForAnimation WaitForAnimation(this GameObject go, string name, float time = 1f) {
		return new WaitForAnimation(go, name, time);
	}

	public static WaitForAnimation WaitForAnimationWeight(this GameObject go, string name, float weight = 0f) {
		return new WaitForAnimation(go, name, time:0f, weight:weight);
	}
}
