/*
 * Plays the push and pop menu transitions on a hierarchy of objects using Unity's legacy Animation
 * component and NGUI's ActiveAnimation. The static PlayAnimations walks each object and its active
 * children, starts every enabled component's clip for the chosen direction, and returns the
 * animation with the longest delay plus clip length so callers can hook a finish callback onto it.
 * Each start is delayed by a coroutine that counts real time. If a component is disabled
 * mid-animation, its pending finish callbacks still run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Animation))]
public class MenuAnimation : MonoBehaviour
{
	public enum Direction
	{
		PushIn,
		PushOut,
		PopIn,
		PopOut
	}

	public AnimationClip pushInAnimation;
	public AnimationClip pushOutAnimation;
	public AnimationClip popInAnimation;
	public AnimationClip popOutAnimation;
	public bool reversePushIn = false;
	public bool reversePushOut = false;
	public bool reversePopIn = false;
	public bool reversePopOut = false;

	/// <summary>
	/// When no pop clip is assigned, popping plays the opposite push clip with its reverse flag
	/// flipped.
	/// </summary>
	public bool popIsReversedPushAnimation = true;
	public bool sameInAndOutDelay = true;

	public float pushInDelay = 0.0f;
	public float pushOutDelay = 0.0f;
	public float popInDelay = 0.0f;
	public float popOutDelay = 0.0f;

	[SerializeField]
	[System.Obsolete("use push/pop delay instead")]
	float delay = 0.0f;

	void Awake()
	{
		animation.playAutomatically = false;
		// Carries the obsolete single delay into all four delays, but only when none of them has
		// been set.
		if (pushInDelay == 0.0f && pushOutDelay == 0.0f && popInDelay == 0.0f && popOutDelay == 0.0f && delay != 0.0f)
		{
			pushInDelay = pushOutDelay = popInDelay = popOutDelay = delay;
		}
		delay = 0.0f;
	}

	public void SetDelays(float pushDelay, float popDelay)
	{
		pushInDelay = pushOutDelay = pushDelay;
		popInDelay = popOutDelay = popDelay;
	}

	public static ActiveAnimation PlayAnimations(GameObject objectToAnimate, Direction dir, float delay, EventDelegate onFinished = null)
	{
		return PlayAnimations(new[] { objectToAnimate }, dir, delay, onFinished);
	}

	public static ActiveAnimation PlayAnimations(GameObject[] objectsToAnimate, Direction dir, float delay, EventDelegate onFinished = null)
	{
		var knownLength = 0.0f;
		var anim = PlayAnimations(objectsToAnimate, dir, delay, out knownLength);
		// With nothing to play, the callback runs at once, so callers waiting on it are never left
		// hanging.
		if (anim == null)
		{
			if (onFinished != null)
			{
				onFinished.Execute();
			}
		}
		else if (onFinished != null)
		{
			anim.onFinished.Add(onFinished);
		}
		return anim;
	}

	public static ActiveAnimation PlayAnimations(GameObject objectToAnimate, Direction dir, float delay, out float longestAnimLength)
	{
		return PlayAnimations(new[] { objectToAnimate }, dir, delay, out longestAnimLength);
	}
	
	public static ActiveAnimation PlayAnimations(GameObject[] objectsToAnimate, Direction dir, float delay, out float longestAnimLength)
	{
		longestAnimLength = 0.0f;

		ActiveAnimation topAnim = null;
		for (int i = 0; i < objectsToAnimate.Length; ++i)
		{
			var obj = objectsToAnimate[i];
			var menuAnimation = obj.GetComponent<MenuAnimation>();
			if (menuAnimation != null && menuAnimation.enabled)
			{
				var ownLength = 0.0f;
				var ownAnim = menuAnimation.Play(dir, delay, out ownLength);
				// The returned animation belongs to whichever object or active descendant has the
				// largest total length, and that length is reported through longestAnimLength.
				if (topAnim == null || ownLength > longestAnimLength)
				{
					longestAnimLength = ownLength;
					topAnim = ownAnim;
				}
			}
			var t = obj.transform;
			for (int childIdx = 0; childIdx < t.childCount; ++childIdx)
			{
				// Inactive children and their subtrees are skipped.
				if (!t.GetChild(childIdx).gameObject.activeSelf)
				{
					continue;
				}
				var len = 0.0f;
				var anim = PlayAnimations(t.GetChild(childIdx).gameObject, dir, delay, out len);
				if (len > longestAnimLength)
				{
					longestAnimLength = len;
					topAnim = anim;
				}
			}
		}
		return topAnim;
	}

	/// <summary>
	/// animLength is the start delay plus the per-direction delay plus the clip length. Example: a
	/// start delay of 0.2, a push-in delay of 0.1 and a 0.5 second clip give 0.8.
	/// </summary>
	public ActiveAnimation Play(Direction dir, float startDelay, out float animLength)
	{
		AnimationClip clip = null;
		bool reverse = false;
		float animDelay = 0.0f;
		switch (dir)
		{
			case Direction.PushIn:
				clip = pushInAnimation;
				reverse = reversePushIn;
				animDelay = pushInDelay;
				break;
			case Direction.PushOut:
				clip = pushOutAnimation;
				reverse = reversePushOut;
				animDelay = pushOutDelay;
				break;
			case Direction.PopIn:
				clip = popInAnimation;
				reverse = reversePopIn;
				animDelay = popInDelay;
				if (clip == null && popIsReversedPushAnimation)
				{
					clip = pushOutAnimation;
					reverse = !reversePushOut;
				}
				break;
			case Direction.PopOut:
				clip = popOutAnimation;
				reverse = reversePopOut;
				animDelay = popOutDelay;
				if (clip == null && popIsReversedPushAnimation)
				{
					clip = pushInAnimation;
					reverse = !reversePushIn;
				}
				break;
		}
		if (clip == null)
		{
			animLength = 0.0f;
			return null;
		}
		AddClip(clip);
		var dirAnim = reverse ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward;
		var delay = startDelay + animDelay;
		// A zero delay is raised to 0.0001, so any non-negative delay goes through PlayLater. A
		// negative delay leaves the animation enabled to play at once.
		if (delay == 0.0f)
		{
			delay = 0.0001f;
		}
		var anim = ActiveAnimation.Play(gameObject.animation, clip.name, dirAnim, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		anim.Reset();
		if (delay >= 0.0f)
		{
			// The animation is held disabled and switched on again once the delay has passed.
			anim.enabled = false;
			StartCoroutine(PlayLater(anim, delay));
		}
		animLength = delay + clip.length;
		return anim;
	}

	IEnumerator PlayLater(ActiveAnimation anim, float animDelay)
	{
		// Counts real time, so Time.timeScale does not stretch the delay.
		var starttime = Time.realtimeSinceStartup;
		var yieldInstruction = new YieldInstruction();
		while (Time.realtimeSinceStartup - starttime < animDelay)
		{
			yield return yieldInstruction;
		}
		anim.enabled = true;
	}

	void AddClip(AnimationClip clip)
	{
		var anim = animation;
		// Adds the clip under its own name only if that name is not registered yet.
		if (clip != null && anim.GetClip(clip.name) == null)
		{
			anim.AddClip(clip, clip.name);
			anim.enabled = true;
		}
	}

	/// <summary>
	/// Calls to this method are removed from builds that are not the Unity editor.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void AnimationsUpdated()
	{
		AddClip(pushInAnimation);
		AddClip(pushOutAnimation);
		AddClip(popInAnimation);
		AddClip(popOutAnimation);
	}

	void OnDisable()
	{
		// Scene loading is skipped, so the callbacks are not forced to run during loading.
		if (SceneLoader.isLoading)
		{
			return;
		}

		var activeAnim = gameObject.GetComponent<ActiveAnimation>();
		if (activeAnim != null && activeAnim.mNotify && activeAnim.onFinished.Count > 0)
		{
			Debug.LogError("MenuAnimation '" + gameObject.name + "' was disabled before it was finished.");
			activeAnim.mNotify = false;
			// The callbacks are copied and the list cleared before running them, so anything they
			// add to onFinished is not run in this pass.
			var fns = new List<EventDelegate>(activeAnim.onFinished);
			activeAnim.onFinished.Clear();
			for (int i = 0; i < fns.Count; ++i)
			{
				fns[i].Execute();
			}
		}
	}

	/// <summary>
	/// Recurses through every descendant, whether active or not.
	/// </summary>
	public static void EnableAnimationsInChildren(Transform transform, bool enable)
	{
		var menuAnimation = transform.GetComponent<MenuAnimation>();
		if (menuAnimation != null)
		{
			menuAnimation.enabled = enable;
		}

		for (int i = 0; i < transform.childCount; ++i)
		{
			var child = transform.GetChild(i);
			EnableAnimationsInChildren(child, enable);
		}
	}
}
