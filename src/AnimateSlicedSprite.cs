/*
 * Copies the size field onto the sibling UISprite's dimensions every frame, truncating fractions
 * to whole pixels.
 */
using UnityEngine;

public class AnimateSlicedSprite : MonoBehaviour
{
	public Vector2 size;

	private UISprite sprite;

	private void Start()
	{
		this.sprite = base.GetComponent<UISprite>();
	}

	private void Update()
	{
		this.sprite.SetDimensions((int)this.size.x, (int)this.size.y);
	}
}
