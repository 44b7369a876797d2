/*
 * Relays the press and click messages its game object receives to the assigned callbacks, passing
 * itself; callbacks left unset are skipped.
 */
using System;
using UnityEngine;

public class AnnotationSign : MonoBehaviour
{
	public Action<AnnotationSign> onPress;

	public Action<AnnotationSign> onClick;

	private void OnPress()
	{
		if (this.onPress != null)
		{
			this.onPress(this);
		}
	}

	private void OnClick()
	{
		if (this.onClick != null)
		{
			this.onClick(this);
		}
	}
}
