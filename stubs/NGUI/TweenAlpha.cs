// Stand-in for NGUI's TweenAlpha: fades its object's widget or panel alpha from one value to another over its duration, then runs onFinished.
namespace NGUI
{
	using System.Collections.Generic;
	using UnityEngine;

	public class TweenAlpha : MonoBehaviour
	{
		public float from = 1f;
		public float to = 1f;
		public float duration = 1f;
		public bool ignoreTimeScale = true;
		public List<EventDelegate> onFinished = new List<EventDelegate>();
		float mFactor;

		/// <summary>Fades the object's alpha from where it is to alpha, reusing its tween if it has one
		/// (its onFinished kept). A zero duration sets the alpha at once and leaves the tween disabled,
		/// without running onFinished.</summary>
		public static TweenAlpha Begin(GameObject go, float duration, float alpha)
		{
			TweenAlpha comp = go.GetComponent<TweenAlpha>();
			if (comp == null) comp = go.AddComponent<TweenAlpha>();
			comp.duration = duration;
			comp.mFactor = 0f;
			comp.from = comp.value;
			comp.to = alpha;
			comp.enabled = true;
			if (duration <= 0f)
			{
				comp.value = alpha;
				comp.enabled = false;
			}
			return comp;
		}

		/// <summary>The alpha of the object's widget, else of its panel.</summary>
		float value
		{
			get
			{
				UIWidget w = GetComponent<UIWidget>();
				if (w != null) return w.alpha;
				UIPanel p = GetComponent<UIPanel>();
				return p != null ? p.alpha : 1f;
			}
			set
			{
				UIWidget w = GetComponent<UIWidget>();
				UIPanel p = GetComponent<UIPanel>();
				if (w != null) w.alpha = value;
				else if (p != null) p.alpha = value;
			}
		}

		void Update()
		{
			float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
			mFactor = duration > 0f ? mFactor + delta / duration : 1f;
			value = Mathf.Lerp(from, to, mFactor);
			if (mFactor < 1f) return;
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}
}
