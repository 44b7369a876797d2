// Stand-in for NGUI's ActiveAnimation: plays an Animation clip for the clip's length in real time, then runs onFinished and, if asked, deactivates the object.
namespace NGUI
{
	using System.Collections.Generic;
	using AnimationOrTween;
	using UnityEngine;

	public class ActiveAnimation : MonoBehaviour
	{
		public List<EventDelegate> onFinished = new List<EventDelegate>();

		/// <summary>True from Play until onFinished runs; MenuAnimation reads and clears it when it runs
		/// the delegates itself.</summary>
		internal bool mNotify;

		Direction mLastDirection;
		Direction mDisableDirection;
		float mLength;
		float mTime;

		/// <summary>Null when the object is inactive and the condition is not EnableThenPlay. Otherwise the
		/// object's ActiveAnimation (added if missing), its onFinished cleared, playing the clip; a clip the
		/// Animation does not know has no length and finishes on the next update.</summary>
		public static ActiveAnimation Play(Animation anim, string clipName, Direction playDirection, EnableCondition enableBeforePlay, DisableCondition disableCondition)
		{
			if (!anim.gameObject.activeInHierarchy)
			{
				if (enableBeforePlay != EnableCondition.EnableThenPlay) return null;
				anim.gameObject.SetActive(true);
			}
			ActiveAnimation aa = anim.GetComponent<ActiveAnimation>();
			if (aa == null) aa = anim.gameObject.AddComponent<ActiveAnimation>();
			aa.mDisableDirection = (Direction)(int)disableCondition;
			aa.onFinished.Clear();
			if (playDirection == Direction.Toggle) playDirection = aa.mLastDirection != Direction.Forward ? Direction.Forward : Direction.Reverse;
			AnimationClip clip = string.IsNullOrEmpty(clipName) ? null : anim.GetClip(clipName);
			aa.mLength = clip != null ? clip.length : 0f;
			aa.mTime = 0f;
			aa.mLastDirection = playDirection;
			aa.mNotify = true;
			aa.enabled = true;
			return aa;
		}

		/// <summary>Rewinds the clip to its start.</summary>
		public void Reset() { mTime = 0f; }

		void Update()
		{
			mTime += RealTime.deltaTime;
			if (mTime < mLength) return;
			enabled = false;
			if (!mNotify) return;
			mNotify = false;
			EventDelegate.Execute(onFinished);
			if (mDisableDirection != Direction.Toggle && mLastDirection == mDisableDirection) gameObject.SetActive(false);
		}
	}
}
