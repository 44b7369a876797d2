/*
 * Recolors a UILabel on hover and press, storing the label's original color and effect color and
 * restoring them when disabled. Init captures the originals and Start marks the component as
 * started. OnPress and OnHover call Start lazily if events arrive before it.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Button Label")]
public class ButtonLabel : MonoBehaviour
{
	public UILabel label;

	public Color hover = new Color(0.6f, 1f, 0.2f, 1f);

	public Color hoverEffect = new Color(0.6f, 1f, 0.2f, 1f);

	public Color pressed = Color.grey;

	public Color pressedEffect = Color.grey;

	protected Color mColor;

	protected Color mEffectColor;

	protected bool mStarted;

	protected bool mHighlighted;

	private void Start()
	{
		if (!this.mStarted)
		{
			this.Init();
			this.mStarted = true;
		}
	}

	protected virtual void OnEnable()
	{
		// Reapplies hover if the label was highlighted when it was last disabled, because
		// OnDisable reset its colors.
		if (this.mStarted && this.mHighlighted)
		{
			this.OnHover(UICamera.IsHighlighted(base.gameObject));
		}
	}

	private void OnDisable()
	{
		if (this.mStarted && this.label != null)
		{
			this.label.color = this.mColor;
			this.label.effectColor = this.mEffectColor;
		}
	}

	protected void Init()
	{
		if (this.label == null)
		{
			this.label = base.GetComponent<UILabel>();
		}
		if (this.label != null)
		{
			this.mColor = this.label.color;
			this.mEffectColor = this.label.effectColor;
		}
		else
		{
			this.mColor = Color.white;
			this.mEffectColor = Color.white;
		}
		// mStarted is still false when Start calls this, so the call does nothing here unless a
		// subclass overrides OnEnable.
		this.OnEnable();
	}

	public virtual void OnPress(bool isPressed)
	{
		if (base.enabled)
		{
			if (!this.mStarted)
			{
				this.Start();
			}
			if (this.label != null)
			{
				// Pressed wins. Otherwise the hover color is used if the object is still
				// highlighted, or the original color if it is not.
				Color color = (!isPressed) ? ((!UICamera.IsHighlighted(base.gameObject)) ? this.mColor : this.hover) : this.pressed;
				Color effectColor = (!isPressed) ? ((!UICamera.IsHighlighted(base.gameObject)) ? this.mEffectColor : this.hoverEffect) : this.pressedEffect;
				this.label.color = color;
				this.label.effectColor = effectColor;
			}
		}
	}

	public virtual void OnHover(bool isOver)
	{
		if (base.enabled)
		{
			if (!this.mStarted)
			{
				this.Start();
			}
			if (this.label != null)
			{
				this.label.color = ((!isOver) ? this.mColor : this.hover);
				this.label.effectColor = ((!isOver) ? this.mEffectColor : this.hoverEffect);
				this.mHighlighted = isOver;
			}
		}
	}
}
