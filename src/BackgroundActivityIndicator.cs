/*
 * Shows or hides its GameObject with optional clip animations. Before Start runs, Show only
 * toggles activation and remembers the request, and Start then replays a pending show with
 * animation. After Start, a change of state activates the object and plays the show or hide clip,
 * reversed if configured. A hide deactivates the object once its clip finishes.
 */
using UnityEngine;

public class BackgroundActivityIndicator : MonoBehaviour
{
	[SerializeField]
	private AnimationClip showAnimation;

	[SerializeField]
	private AnimationClip hideAnimation;

	[SerializeField]
	private bool reverseShowAnimation;

	[SerializeField]
	private bool reverseHideAnimation;

	private bool isShowing;

	private bool started;

	private void Start()
	{
		this.started = true;
		if (this.isShowing)
		{
			this.isShowing = false;
			this.Show(true);
		}
	}

	public void Show(bool show)
	{
		if (!this.started)
		{
			base.gameObject.SetActive(show);
			this.isShowing = show;
		}
		else if (show != this.isShowing)
		{
			this.isShowing = show;
			base.gameObject.SetActive(true);
			AnimationClip clip = (!show) ? this.hideAnimation : this.showAnimation;
			bool flag = (!show) ? this.reverseHideAnimation : this.reverseShowAnimation;
			AnimationOrTween.Direction direction = (!flag) ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse;
			ActiveAnimation activeAnimation = ActiveAnimation.Play(base.gameObject.animation, clip.name, direction, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
			activeAnimation.Reset();
			if (!show)
			{
				// Deactivation waits for the clip's end so that the hide animation stays visible.
				activeAnimation.onFinished.Add(new EventDelegate(new EventDelegate.Callback(this.BecameHidden)));
			}
		}
	}

	public void BecameHidden()
	{
		base.gameObject.SetActive(false);
	}
}
