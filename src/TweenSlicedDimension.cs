using UnityEngine;

/// <summary>
/// Shows a fill from 0 to 1 on a sliced sprite by its width: the width the sprite has when this
/// component first runs is the full bar, and fill sets the width to that share of it, e.g. fill
/// 0.25 on a 400 wide bar gives 100. The sprite's own minimum width (its borders) still applies.
/// </summary>
public class TweenSlicedDimension : MonoBehaviour
{
	private UISprite sprite;

	private int fullWidth;

	private float m_fill = 1f;

	public float fill
	{
		get
		{
			return this.m_fill;
		}
		set
		{
			this.m_fill = Mathf.Clamp01(value);
			this.Init();
			// Cut to whole pixels like Progressbar: 400 * 0.333 gives 133.
			this.sprite.width = (int)(this.fullWidth * this.m_fill);
		}
	}

	private void Awake()
	{
		this.Init();
	}

	private void Init()
	{
		// Also run from the setter, since a fill can be set before this object was first active.
		if (this.sprite != null)
		{
			return;
		}
		this.sprite = base.GetComponent<UISprite>();
		this.fullWidth = this.sprite.width;
	}
}
