/*
 * Tints the widget each LateUpdate by multiplying the animated color with the color captured in
 * Awake, so white leaves it unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class AnimatedWidgetColor : MonoBehaviour
{
	private Color originalColor;

	private UIWidget widget;

	public Color color = Color.white;

	private void Awake()
	{
		this.widget = base.GetComponent<UIWidget>();
		this.originalColor = this.widget.color;
	}

	private void LateUpdate()
	{
		this.widget.color = this.color * this.originalColor;
	}
}
