/*
 * Awake seeds value and inverted from the UISprite, and every LateUpdate writes them back, so
 * animating these fields drives the sprite's fill.
 */
using UnityEngine;

[RequireComponent(typeof(MenuAnimation))]
[RequireComponent(typeof(UISprite))]
public class AnimatedUIFilledSprite : MonoBehaviour
{
	private UISprite sprite;

	public float value;

	public bool inverted;

	private void Awake()
	{
		this.sprite = base.GetComponent<UISprite>();
		this.value = this.sprite.fillAmount;
		this.inverted = this.sprite.invert;
	}

	private void LateUpdate()
	{
		this.sprite.invert = this.inverted;
		this.sprite.fillAmount = this.value;
	}
}
